using System.Collections.Generic;
using System.Text.Json.Serialization;
using Avalonia.Media;
using OxyPlot.Series;

namespace TouchstonePro.Models
{
    /// <summary>
    /// One channel of the Monitored Frequencies table. Saved as JSON: the colour and the history
    /// are live display state and are not written.
    /// </summary>
    public class MonitoredFrequency
    {
        public bool IsSelected { get; set; } = true;
        public double FrequencyMhz { get; set; }
        public double AmplitudeDbm { get; set; }
        public string Description { get; set; } = "";

        [JsonIgnore] public IBrush ProgressColor { get; set; }
        [JsonIgnore] public List<ScatterPoint> Series_AmplitudeGreen { get; set; } = new();
        [JsonIgnore] public List<ScatterPoint> Series_AmplitudeRed { get; set; } = new();
        [JsonIgnore] public List<ScatterPoint> Series_AmplitudeBlank { get; set; } = new();
    }

    public class DefaultMonitoredFrequency
    {
        public DefaultMonitoredFrequency(double freqMhz, string description)
        {
            FrequencyMhz = freqMhz;
            Description = description;
        }

        public double FrequencyMhz { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Working copy of a row while a pass is matched against the trace.
        /// </summary>
        public class MonitoredFrequency_ForComputations
        {
            public double FrequencyMhz { get; set; }
            public bool IsSelected { get; set; }
            public string Description { get; set; }
            public double AmplitudeDbm { get; set; }
            public int idxCenter { get; set; }
            public int idxStart { get; set; }
            public int idxStop { get; set; }
            public bool FoundIt { get; set; }
        }
    }
}
