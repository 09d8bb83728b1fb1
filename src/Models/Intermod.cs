using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TouchstonePro.Models
{
    /// <summary>
    /// Static band lists used for intermodulation planning; shared by all callers.
    /// </summary>
    public class Intermod
    {
        public Intermod() { }

        /// <summary>
        /// Lower and upper lists are parallel: index i of each forms one channel band, so add and
        /// remove in pairs.
        /// </summary>
        public static List<double> ChannelBandsList_LowerFreqMHz = new List<double>();  // Scan intermod channel band A and B order 2 and order 3, for each channel band (assuming there is at least one)
        public static List<double> ChannelBandsList_UpperFreqMHz = new List<double>();

        /// <summary>
        /// Lockout bands pair lower and upper bounds by index, as channel bands do.
        /// </summary>
        public static List<double> LockoutBandsList_LowerFreqMHz = new List<double>();  // 'Lockout' band frequency sets (assuming there is at least one)
        public static List<double> LockoutBandsList_UpperFreqMHz = new List<double>();

        public static List<double> ReservedFrequenciesList_FrequenciesMHz = new List<double>();  // 'Reserved' frequency (assuming there is at least one)
    }
}
