/*
 * Prepares the charts for the current scan mode, or for all three modes when the flag is set.
 * Spectrum analysis looks up its three charts by control name and blanks or readies them, while
 * each monitored mode clears its view model's history and restyles its accumulated-trace chart.
 */
using System;
using Avalonia.Controls;
using TouchstonePro.Models;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;

namespace TouchstonePro.Utilities;
public class PrepCharts
{
    /// <summary>
    /// There is no await inside, so the body runs synchronously, and any exception is reported here
    /// rather than reaching the caller.
    /// </summary>
    public static async void PrepAll(bool bApplyToAllScanModes = false)
    {
        try
        {   // Unlike the old setup, each time we switch how data is being gathered, the charts need preparation
            if (Settings.CurrentScanMode is ScanMode.PerformSpectrumAnalysis || bApplyToAllScanModes)
            {
                // The lookups depend on the control names LvChart1, LvChart2 and LvChart8 in the
                // view, and the results are stored in static fields for other code to use.
                var view = SpectrumAnalysisView._ourSpectrumAnalysisView;
                // Get references to the charts for easier access.
                SpectrumAnalysisView.OurSpectrumChart = view.Find<LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart>("LvChart1");
                
                SpectrumChart.ShowEmpty(SpectrumAnalysisView.OurSpectrumChart, true);


                SpectrumAnalysisView.OurWaterfallChart = view.Find<LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart>("LvChart2");
                Waterfall.Prep(SpectrumAnalysisView.OurWaterfallChart);


                SpectrumAnalysisView.OurAveragedTrace = view.Find<LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart>("LvChart8");
                SpectrumChart.ShowEmpty(SpectrumAnalysisView.OurAveragedTrace, true);
            }
            if (ScanMode.MonitoredFreqs == Settings.CurrentScanMode || bApplyToAllScanModes)
            {
                // The history is cleared at the same time as the axes are rebuilt, so the restyled
                // chart and its history both start fresh.
                MonitoredFrequenciesViewModel.ResetHistory();
                MonitoredTrace.PrepSpectrumTrace(MonitoredFrequenciesView.OurAccumulatedSubscanTrace);
            }
            if (ScanMode.MonitoredBands == Settings.CurrentScanMode || bApplyToAllScanModes)
            {
                MonitoredBandsViewModel.ResetHistory();
                MonitoredTrace.PrepSpectrumTrace(MonitoredBandsView.OurAccumulatedSubscanTrace);
            }
        }
        catch (System.Exception e)
        {
            Support.MyException(e.Message);
        }
    }
}
