using System.Collections.Generic;

namespace TouchstonePro.Models
{
    /// <summary>
    /// One 2.8 MHz slice of a scan; the static accumulator holds the slices of the current pass
    /// back to back.
    /// </summary>
    public class Subscan
    {
        public List<double> FrequenciesMHz = new List<double>();
        public List<double> AmplitudesDBM = new List<double>();
        public ulong ulStartFreqHz;
        public ulong ulStopFreqHz;
        public int idxStart;
        public int idxStop;

        /// <summary>
        /// Room for the widest span: one 112-point slice per 2.8 MHz, plus a spare slice.
        /// </summary>
        public static double[] AccumulatorX = new double[(int)(Device.MaxSpanMHz_HiRes / 2.8 + 2) * 112];
        public static double[] AccumulatorY = new double[AccumulatorX.Length];
        public static int idxAccumulator = 0;
        public static int Count_Accumulator = 0;

        public static double Defaultscale_MinY = -120;
        public static double Defaultscale_MaxY = -40;
        public static double Autoscale_MinY = Defaultscale_MinY;
        public static double Autoscale_MaxY = Defaultscale_MaxY;
        public static bool ApplyAutoscaling = true;   // as the autoscale checkbox starts

        public static int UI_DELAY_MSEC = 5;          // short yield so the UI stays responsive while scanning
        public static bool Subscans_Have_Completed = false;
    }
}
