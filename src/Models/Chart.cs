using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TouchstonePro.Models
{
    /// <summary>
    /// Static holder for trace data; every list is shared process-wide, so the constructor creates
    /// nothing and instances carry no state.
    /// </summary>
    public class Chart
    {
        public Chart() { }

        /// <summary>
        /// Frequencies and amplitudes are parallel lists: index i in one pairs with index i in the
        /// other, so both must stay the same length.
        /// </summary>
        public static List<double> TraceFrequenciesMHz = new List<double>();  // Each trace has these
        public static List<double> TraceAmplitudesDBM = new List<double>();

        public static List<double> AveragedFrequenciesMHz = new List<double>();  // AVERAGE trace has these (only 1 averaged trace)
        public static List<double> AveragedTraceAmplitudesDBM = new List<double>();

        public static List<double> MaxholdFrequenciesMHz = new List<double>();  // MAXHOLD (max amplitude over all scans) has these  (only 1 maxhold trace)
        public static List<double> MaxholdTraceAmplitudesDBM = new List<double>();

        public static List<double> ReferenceFrequenciesMHz = new List<double>();  // The REFERENCE trace has these (only 1 static always displayed trace)
        public static List<double> ReferenceTraceAmplitudesDBM = new List<double>();

        /// <summary>
        /// Sets how many entries of PrevTraces_AmplitudesDBM feed one averaged trace, e.g. 16 scans
        /// per average.
        /// </summary>
        public static int NTraceIterations = 16;  // This number of traces will be averaged for a final 'averaged' trace

        /// <summary>
        /// Each array is one past sweep's amplitudes; arrays are expected to match the current
        /// trace length for point-by-point averaging.
        /// </summary>
        public static List<double[]> PrevTraces_AmplitudesDBM = new List<double []>();  // Saves the previous sets of traces for averaging purposes
    }
}
