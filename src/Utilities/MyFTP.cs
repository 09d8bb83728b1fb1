using System;
using System.Threading.Tasks;
using FluentFTP;
using FluentFTP.Exceptions;

namespace TouchstonePro.Utilities
{
    public class MyFTP
    {
        public static string MY_FTP_HOSTNAME = "";

        /// <summary>
        /// True when an FTP server answers at the host within a few seconds, even if it refuses
        /// the anonymous login.
        /// </summary>
        public static async Task<bool> IsValidHostname(string strHostname)
        {
            if (string.IsNullOrEmpty(strHostname))
            {
                return false;
            }
            try
            {
                using var client = new AsyncFtpClient(strHostname, config: new FtpConfig { ConnectTimeout = 3000, ReadTimeout = 3000 });
                await client.Connect();
                return true;
            }
            catch (FtpAuthenticationException)
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
