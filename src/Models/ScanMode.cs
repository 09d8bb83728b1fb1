namespace TouchstonePro.Models
{
    /// <summary>
    /// The full-span spectrum mode goes by several names; all of them are one value.
    /// </summary>
    public enum ScanMode
    {
        SpectrumAnalysis,
        Spectrum_Analysis = SpectrumAnalysis,
        PerformSpectrumAnalysis = SpectrumAnalysis,
        BroadBand = SpectrumAnalysis,
        FullRange = SpectrumAnalysis,
        SpecificFreqSpan = SpectrumAnalysis,
        MonitoredFreqs,
        MonitoredBands
    }

    public enum AppState { IsRunning, IsStopped }

    public enum Stringency { Strictest, Moderate, Lenient, Unknown }
}
