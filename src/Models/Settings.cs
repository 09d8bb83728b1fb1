using System.Linq;
using System.Runtime.CompilerServices;

namespace TouchstonePro.Models
{
    /// <summary>
    /// Static scan settings; nullable values allow a field to be unset, so readers must handle
    /// null.
    /// </summary>
    public class Settings
    {
        public Settings() { }

        // Used in the firmware command that performs a sweep
        public static double? CurrentStartFreqMHz { get; set; } = 470;
        /// <summary>
        /// Defaults give a 470 to 600 MHz sweep, a 130 MHz span inside Device span limits.
        /// </summary>
        public static double? CurrentStopFreqMHz { get; set; } = 600;
        /// <summary>
        /// The default of -80 dBm lies within the -120 to -50 threshold range below.
        /// </summary>
        public static double? CurrentThresholdDBM { get; set; } = -80;

        public static string CurrentRadioModule { get; set; } = "WSUB1G+";    // WBAND for 1 - 8GHz model, WSUB1G+ for sub-1GHz model

        /// <summary>
        /// Bounds for the scan threshold; CtrlPnlSettings reads these once when it is constructed.
        /// </summary>
        public static double? MinThresholdDBM { get; set; } = -120;
        public static double? MaxThresholdDBM { get; set; } = -50;

        public static ResolutionMode CurrentResolutionMode { get; set; } = ResolutionMode.LoRes;    // HiRes or LoRes sweep  (if too slow, switch to low-res)
        public static ScanMode CurrentScanMode { get; set; } = ScanMode.SpectrumAnalysis;  // Spectrum-analysis or WirelessMic scan

        public static bool IsGenLockChecked = false;
        public static bool IsStrictestChecked = true;
        public static bool IsModerateChecked = true;
        public static bool IsLenientChecked = true;

        /// <summary>
        /// Monitored range defaults equal the sweep range, so by default no frequencies are
        /// excluded.
        /// </summary>
        public static double? MonitoredStartFreqMHz { get; set; } = 470;  // Only use frequencies within this range, from bottom of large range
        public static double? MonitoredStopFreqMHz { get; set; } = 600;    // Only use frequencies within this range, from bottom of large range
    }
}
