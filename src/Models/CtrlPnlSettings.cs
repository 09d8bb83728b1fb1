using System.Runtime.CompilerServices;

namespace TouchstonePro.Models
{
    /// <summary>
    /// Copies current Settings and Device values once, when constructed; later changes there are
    /// not seen by an existing instance.
    /// </summary>
    public class CtrlPnlSettings
    {
        public CtrlPnlSettings() { }

        /// <summary>
        /// A null setting turns into an empty string here.
        /// </summary>
        public string StartFreqMHzUi { get; set; } = Settings.CurrentStartFreqMHz.ToString();
        public string StopFreqMHzUi { get; set; } = Settings.CurrentStopFreqMHz.ToString();
        public string ThresholdDbmUi { get; set; } = Settings.CurrentThresholdDBM.ToString();
        public string SerialNumberUi { get; set; } = Device.SerialNumber;
        public string RadioModuleUi { get; set; } = Device.RadioModule;

        /// <summary>
        /// Zero until a device reports limits, giving a 0 to 0 allowed range.
        /// </summary>
        public double MinStartFreqMHzUi { get; set; } = Device.MinFrequencyMHz;       // From 'device'  Limits on the FREQUENCY text boxes and on the MINFREQ/MAXFREQ of VIEW range
        public double MaxStartFreqMHzUi { get; set; } = Device.MaxFrequencyMHz;
        public double MinStopFreqMHzUi { get; set; } = Device.MinFrequencyMHz;        // From 'device'
        public double MaxStopFreqMHzUi { get; set; } = Device.MaxFrequencyMHz;
        /// <summary>
        /// With the default -120 this gives -119, keeping the threshold span off the degenerate
        /// edge; the cast throws if the setting is null.
        /// </summary>
        public int MinThresholdDbmUi { get; set; } = (int)Settings.MinThresholdDBM + 1;   // From 'settings'  The data threshold range for scan, not view range, so must be min +1 value to avoid degenerate span=1 during open
        public int MaxThresholdDbmUi { get; set; } = (int)Settings.MaxThresholdDBM;

        /// <summary>
        /// Display labels start at zero counts and are replaced as lists fill.
        /// </summary>
        public string CountFrequencySet { get; set; } = "Frequency Set: 0";
        public string CountReserved { get; set; } = "Reserved Freqs: 0";
        public string CountChannelBands { get; set; } = "Channel Bands: 0";
        public string CountLockoutBands { get; set; } = "Lockout Bands: 0";
    }
}
