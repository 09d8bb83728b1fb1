using System.Linq;
using System.Runtime.CompilerServices;

namespace TouchstonePro.Models
{
    /// <summary>
    /// Static scanner limits, filled from hardware; zero frequency limits mean no device has
    /// reported yet.
    /// </summary>
    public class Device
    {
        public Device() { }

        public static string SerialNumber { get; set; } = "S/N";
        public static string RadioModule { get; set; } = "UNKNOWN";
        public static double MinFrequencyMHz { get; set; } = 0;
        public static double MaxFrequencyMHz { get; set; } = 0;
        /// <summary>
        /// A double although it counts points; compare or cast with care.
        /// </summary>
        public static double SweepPoints { get; set; } = 0;   // Dynamic number of amplitude frequency point resolution (from hardware)
        public static string Mode { get; set; } = "UNKNOWN";  // 'Main' or 'Sub' for dual antennas

        /// <summary>
        /// Span limits bound stop minus start, e.g. 470 to 600 MHz is a 130 MHz span, within 4 to
        /// 300.
        /// </summary>
        public static double MinSpanMHz { get; set; } = 4;         // Narrowest allowed scan range
        public static double MaxSpanMHz_HiRes { get; set; } = 300;         // For FULL resolution step size, this is max scan range that TS supports
        public static double MaxSpanMHz_LoRes { get; set; } = 300;         // For LOW resolution step size, this is max scan range that TS supports
    }
}
