/*
 * Checks for the Silicon Labs USB serial driver. One method asks Support whether the driver is
 * installed and names it; the other looks for its port among the system's serial ports.
 */
using System.IO.Ports;
using System.Linq;

namespace TouchstonePro.Utilities
{
    public class USBSerialDriver
    {
        public static bool CheckInstalledSerialDrivers(ref string strDriverName)
        {
            bool bInstalled = Support.CheckDriverInstalled_Silabs();
            if (bInstalled)
            {
                // When the driver is not installed, strDriverName keeps the value the caller
                // passed in.
                strDriverName = "Silicon Labs CP210x";
            }
            return bInstalled;
        }

        /// <summary>
        /// The serial port that the Silicon Labs driver exposes ("tty.SLAB_USB..."), or "".
        /// </summary>
        public static bool CheckLoadedSerialDrivers(ref string strPortName)
        {
            strPortName = SerialPort.GetPortNames().FirstOrDefault(p => p.Contains("tty.SLAB_USB")) ?? "";
            return strPortName != "";
        }
    }
}
