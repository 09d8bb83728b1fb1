/*
 * Models for the Monitored Bands table. MonitoredBand is one displayed row: its selection,
 * frequency range, amplitude, colour and three scatter series. DefaultMonitoredBand is only a
 * start, stop and description, and MonitoredBandsViewModel builds its default rows from it. Its
 * nested class is the working copy of a row used while a pass is matched against the trace.
 */
using System.Collections.Generic;
using Avalonia.Media;
using OxyPlot.Series;

namespace TouchstonePro.Models
{
    /// <summary>
    /// One band of the Monitored Bands table.
    /// </summary>
    public class MonitoredBand
    {
        public bool IsSelected { get; set; } = true;
        public double StartFrequencyMhz { get; set; }
        public double StopFrequencyMhz { get; set; }
        /// <summary>
        /// MonitoredBandsViewModel sets this to -130 when it builds the rows and again in
        /// ResetHistory.
        /// </summary>
        public int AmplitudeDbm { get; set; }
        public string Description { get; set; } = "";
        public IBrush ProgressColor { get; set; }
        public List<ScatterPoint> Series_AmplitudeGreen { get; set; }
        public List<ScatterPoint> Series_AmplitudeRed { get; set; }
        /// <summary>
        /// Filled from the view model's points_Blank: COLS_AMPLITUDES points at x 0, 1, 2 and so
        /// on, each at y 10.
        /// </summary>
        public List<ScatterPoint> Series_AmplitudeBlank { get; set; }
    }

    public class DefaultMonitoredBand
    {
        /// <summary>
        /// MonitoredBandsViewModel builds its defaults through here; for example, channel 14 gives
        /// a band from 470 to 476 MHz.
        /// </summary>
        public DefaultMonitoredBand(double startMhz, double stopMhz, string description)
        {
            StartFrequencyMhz = startMhz;
            StopFrequencyMhz = stopMhz;
            Description = description;
        }

        public double StartFrequencyMhz { get; set; }
        public double StopFrequencyMhz { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Working copy of a row while a pass is matched against the trace.
        /// </summary>
        public class MonitoredBand_ForComputations
        {
            public double StartMhz { get; set; }
            public double StopMhz { get; set; }
            public bool IsSelected { get; set; }
            public string Description { get; set; }
            public double AmplitudeDbm { get; set; }
            public int idxStart { get; set; }
            public int idxStop { get; set; }
            public bool FoundIt { get; set; }
        }
    }
}
