using System;
using System.IO;
using System.Threading.Tasks;
using TouchstonePro.Models;

namespace TouchstonePro.Utilities
{
    public class ScanData
    {
        /// <summary>
        /// The settings file holds one hostname per line; they fill AppData.Hostnames in order.
        /// A missing file changes nothing.
        /// </summary>
        public static async Task ReadSettings(string strFilename)
        {
            if (!File.Exists(strFilename))
            {
                return;
            }
            string[] lines = await File.ReadAllLinesAsync(strFilename);
            for (int i = 0; i < Math.Min(lines.Length, AppData.Hostnames.Length); i++)
            {
                AppData.Hostnames[i] = lines[i].Trim();
            }
        }
    }
}
