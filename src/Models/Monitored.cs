using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LiveChartsCore.SkiaSharpView;
using TouchstonePro.Controls;

namespace TouchstonePro.Models
{
    /// <summary>
    /// One row of the monitored table; the static lists hold the frequency set by tier, and
    /// TableData the placeholder rows from which the list box creates its MonitoredItem controls.
    /// </summary>
    public class Monitored
    {
        public string MonitoredFreqMHz { get; set; } = "";
        public double MonitoredAmplitudeDBM { get; set; }
        public string StrMonitoredAmplitudeDBM { get; set; } = "";

        public ObservableCollection<Monitored> MonitoredItems => TableData;

        public const int MAX_MONITORED_ITEMS = 100;

        /// <summary>
        /// MonitoredFreqsMHz is the strictest, moderate and lenient lists appended in that order.
        /// </summary>
        public static List<double> MonitoredFreqsMHz = new List<double>();
        public static List<double> StrictestFreqsMHz = new List<double>();
        public static List<double> ModerateFreqsMHz = new List<double>();
        public static List<double> LenientFreqsMHz = new List<double>();

        public static ObservableCollection<Monitored> TableData = new ObservableCollection<Monitored>(Enumerable.Range(0, MAX_MONITORED_ITEMS).Select(_ => new Monitored()));
        public static List<MonitoredItem> OurTableItems = new List<MonitoredItem>();
        public static bool IsInitialized_TableItems = false;
        public static RectangularSection[] section_Blank = new RectangularSection[0];

        /// <summary>
        /// One row per frequency of the checked tiers, with the peak of the last trace within +-3
        /// bins of it (as UpdateCharts finds it), or -130 dBm when the trace does not cover it.
        /// </summary>
        public static ObservableCollection<Monitored> CreateTableData(bool bIsStrictestChecked, bool bIsModerateChecked, bool bIsLenientChecked)
        {
            var x = Chart.TraceFrequenciesMHz;
            var y = Chart.TraceAmplitudesDBM;
            var rows = new ObservableCollection<Monitored>();
            var freqs = (bIsStrictestChecked ? StrictestFreqsMHz : new List<double>())
                .Concat(bIsModerateChecked ? ModerateFreqsMHz : new List<double>())
                .Concat(bIsLenientChecked ? LenientFreqsMHz : new List<double>());
            foreach (double f in freqs)
            {
                int i = Enumerable.Range(1, Math.Max(x.Count - 2, 0)).FirstOrDefault(k => f >= x[k - 1] && f <= x[k + 1]);
                int idxStart = Math.Max(i - 3, 0);
                double dAmplitude = (i == 0) ? -130 : Enumerable.Range(idxStart, Math.Min(i + 3, x.Count - 1) - idxStart).Max(k => y[k]);
                rows.Add(new Monitored { MonitoredFreqMHz = f.ToString(), MonitoredAmplitudeDBM = dAmplitude, StrMonitoredAmplitudeDBM = dAmplitude.ToString("F0") });
            }
            return rows;
        }
    }
}
