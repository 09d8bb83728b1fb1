/*
 * Drives spectrum analysis through the main window and through the chart helpers. ClickToggle
 * presses the middle panel's start and stop toggle through its automation peer. The scanning tests
 * then wait with the SpectrumScanTests helpers and check the scanning flags, read-only grids,
 * traces and waterfall. Other tests check which range a start uses, that an invalid range or
 * missing registration starts nothing, and which span each tab scans. The chart tests fill the
 * static Chart trace lists with a flat floor and one carrier, call a helper on a bare
 * CartesianChart and inspect the series it draws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;
using Xunit;
using Chart = TouchstonePro.Models.Chart;

namespace TouchstonePro.Tests
{
    public class SpectrumAnalysisTests
    {
        // Clicks the toggle as a person would (its automation peer clicks it, so it toggles and runs its command).
        static void ClickToggle(Window win)
        {
            // Single throws unless the window holds exactly one ControlPanel, and Find looks the
            // toggle up by name inside it.
            var tb = win.GetLogicalDescendants().OfType<ControlPanel>().Single().Find<ToggleButton>("StartStopToggleButton");
            ((IToggleProvider)ControlAutomationPeer.CreatePeerForElement(tb)).Toggle();
        }

        [AvaloniaFact]
        public async Task Toggle_ScansPasses_AverageMaxholdAndWaterfallRowAtTop()
        {
            var win = await SpectrumScanTests.OpenMainWindow();
            var vm = ControlPanelViewModel._viewModel;
            // Max hold is turned on so that a max-hold series can be checked, and it is turned off
            // again after the scan.
            vm.ShowMaxHold = true;

            ClickToggle(win);
            Assert.True(vm.IsScanning);
            // While scanning, frequencies cannot be edited and every DataGrid in the window is
            // read-only.
            Assert.False(vm.IsFrequencyEditable);
            Assert.All(win.GetLogicalDescendants().OfType<DataGrid>(), g => Assert.True(g.IsReadOnly));   // monitored lists too
            // The waterfall is the chart's one heat series, and its cells are read again on each
            // call, so the wait below sees new passes.
            Func<WeightedPoint[]> cells = () => ((HeatSeries<WeightedPoint>)SpectrumAnalysisView.OurWaterfallChart.Series.Single()).Values.ToArray();
            // Waits until there are at least two earlier traces and row 198, just below the newest
            // row 199, holds a cell above -70 dBm.
            await SpectrumScanTests.Until(() => Chart.PrevTraces_AmplitudesDBM.Count >= 2 && cells().Where(c => c.Y == 198).Max(c => c.Weight) > -70);

            // The averaged trace keeps one value per bin of the last trace.
            Assert.Equal(Chart.TraceAmplitudesDBM.Count, Chart.AveragedTraceAmplitudesDBM.Count);
            // At every bin, max hold is at least the last trace and at least the average.
            Assert.All(Chart.TraceAmplitudesDBM.Zip(Chart.MaxholdTraceAmplitudesDBM), t => Assert.True(t.Second >= t.First));
            Assert.All(Chart.AveragedTraceAmplitudesDBM.Zip(Chart.MaxholdTraceAmplitudesDBM), t => Assert.True(t.Second >= t.First));
            var spectrum = SpectrumAnalysisView.OurSpectrumChart.Series.OfType<LineSeries<ObservablePoint>>();
            // One spectrum line series must match the max-hold trace in point count and peak
            // level.
            Assert.Contains(spectrum, s => s.Values?.Count() == Chart.MaxholdTraceAmplitudesDBM.Count && s.Values.Max(p => p.Y) == Chart.MaxholdTraceAmplitudesDBM.Max());
            Assert.True(cells().Where(c => c.Y == 199).Max(c => c.Weight) > -70);   // newest rows, at the top, hold the carriers
            // The waterfall spans rows 0 to 199, and after the few passes waited for, row 0 still
            // holds -100 dBm.
            Assert.Equal(-100, cells().Where(c => c.Y == 0).Max(c => c.Weight));     // the bottom row is still the empty start

            ClickToggle(win);
            // Stopping is awaited through IsScanning; afterwards scanning is no longer permitted
            // and the grids are editable again.
            await SpectrumScanTests.Until(() => !vm.IsScanning);
            Assert.False(vm.IsScanning);
            Assert.False(AppData.IsPermittedToScan);
            Assert.All(win.GetLogicalDescendants().OfType<DataGrid>(), g => Assert.False(g.IsReadOnly));
            vm.ShowMaxHold = false;

            var resolution = win.GetLogicalDescendants().OfType<ControlPanel>().Single().Find<ComboBox>("CboResolution");
            // Resolution box index 1 maps to HiRes and index 0 to LoRes in Settings.
            resolution.SelectedIndex = 1;
            Assert.Equal(ResolutionMode.HiRes, Settings.CurrentResolutionMode);
            resolution.SelectedIndex = 0;
            Assert.Equal(ResolutionMode.LoRes, Settings.CurrentResolutionMode);
        }

        [AvaloniaFact]
        public async Task Toggle_EmptiedBoxKeepsTheLastValue_RangeItCannotScanStartsNothing()
        {
            var win = await SpectrumScanTests.OpenMainWindow();
            var panel = win.GetLogicalDescendants().OfType<ControlPanel>().Single();
            var (start, stop) = (panel.Find<NumericUpDown>("NumStartFreq"), panel.Find<NumericUpDown>("NumStopFreq"));
            // Clearing Subscans lets the test tell whether a refused start added any.
            Scan.Subscans.Clear();

            // An emptied start box leaves Settings at its last value, 470 MHz.
            start.Text = "";
            Assert.Equal(470, Settings.CurrentStartFreqMHz);
            (start.Text, stop.Text) = ("560", "500");
            // A start above the stop, 560 over 500 MHz, is refused with an error box, the toggle
            // stays off and no subscan is made.
            ClickToggle(win);
            Dispatcher.UIThread.RunJobs();

            Assert.Equal("INVALID Start/Stop Inputs", win.OwnedWindows.Single().Title);
            Assert.False(panel.Find<ToggleButton>("StartStopToggleButton").IsChecked);
            Assert.False(ControlPanelViewModel._viewModel.IsScanning);
            Assert.Empty(Scan.Subscans);
            win.OwnedWindows.Single().Close();
            // The left START scans the last pair the middle panel could scan, which its boxes show.
            var cp = (Controls.ControlPanel0)MainViewModel._ourControlPanel;
            // Here that pair is the 560 MHz start with the earlier 600 MHz stop, not the refused
            // 500.
            Assert.Equal((560m, 600m), (cp.Find<NumericUpDown>("NumStartFreq").Value, cp.Find<NumericUpDown>("NumStopFreq").Value));
            // btn_OnClick is called directly with the button as sender; the scan runs until the
            // trace reaches 600 MHz and the stop button then ends it.
            cp.btn_OnClick(cp.Find<Button>("btnStart"), new RoutedEventArgs());
            await SpectrumScanTests.Until(() => Chart.TraceFrequenciesMHz.LastOrDefault() >= 600);
            cp.btn_OnClick(cp.Find<Button>("btnStop"), new RoutedEventArgs());
            // The first trace point lies less than 100 kHz above 560 MHz.
            Assert.InRange(Chart.TraceFrequenciesMHz.First(), 560, 560.1);
            Scan.Subscans.Clear();

            // With the stop at 600 the middle range is valid, so the toggle now scans, and the
            // device is configured to start within 560-600 MHz.
            stop.Text = "600";
            ClickToggle(win);
            await SpectrumScanTests.Until(() => Scan.Subscans.Count > 0);
            ClickToggle(win);
            Assert.InRange(Support.OurRfExplorer.Config.Start.MHzDouble, 560, 600);
            await SpectrumScanTests.Until(() => !ControlPanelViewModel._viewModel.IsScanning);
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz) = (470, 600);
        }

        [AvaloniaFact]
        public async Task Toggle_StartsNothingUnlessRegistered()
        {
            var win = await SpectrumScanTests.OpenMainWindow();
            // Registration is withdrawn after the window opens, just before the toggle.
            AppData.RegistrationStatus = 0;
            Scan.Subscans.Clear();

            ClickToggle(win);
            // A fixed 200 ms gives a start the chance to happen before the checks.
            await Task.Delay(200);

            Assert.False(ControlPanelViewModel._viewModel.IsScanning);
            Assert.False(AppData.IsPermittedToScan);
            Assert.Empty(Scan.Subscans);
            // The toggle is pressed again to flip the button back.
            ClickToggle(win);
        }

        [AvaloniaTheory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public async Task Toggle_ScansTheRangeOfTheSelectedTab(int tab)
        {
            var win = await SpectrumScanTests.OpenMainWindow();
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz) = (500, 560);
            // Tab 0 scans the settings range of 500-560 MHz, while tabs 1 and 2 scan the range
            // their monitored view model gives from ModeStartStopMhz.
            win.GetLogicalDescendants().OfType<TabControl>().Single().SelectedIndex = tab;
            Tuple<double, double> range = tab switch
            {
                1 => ((MonitoredFrequenciesViewModel)MonitoredFrequenciesView.OurAccumulatedSubscanTrace.DataContext).ModeStartStopMhz(),
                2 => ((MonitoredBandsViewModel)MonitoredBandsView.OurAccumulatedSubscanTrace.DataContext).ModeStartStopMhz(),
                _ => new(500, 560)
            };
            var sa = SpectrumAnalysisViewModel._ourSpectrumAnalysisViewModel;

            ClickToggle(win);
            // Waits until the spectrum view model's range equals the expected one; Tuple equality
            // compares both values.
            await SpectrumScanTests.Until(() => sa.ModeStartStopMhz().Equals(range));
            ClickToggle(win);

            Assert.Equal(range, sa.ModeStartStopMhz());
            // The device start is expected inside the range, up to 2.8 MHz above the stop.
            Assert.InRange(Support.OurRfExplorer.Config.Start.MHzDouble, range.Item1, range.Item2 + 2.8);
            if (tab > 0)
                Assert.Equal(range, new Tuple<double, double>(Settings.MonitoredStartFreqMHz.Value, Settings.MonitoredStopFreqMHz.Value));
            // Tab 0 and the 470-600 MHz range are restored for the other tests.
            win.GetLogicalDescendants().OfType<TabControl>().Single().SelectedIndex = 0;
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz) = (470, 600);
        }

        [AvaloniaFact]
        public async Task SpectrumChartUpdate_DrawsTheTracesItsFlagsName()
        {
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz, Settings.CurrentThresholdDBM, Settings.CurrentScanMode) = (470, 600, -80, ScanMode.SpectrumAnalysis);
            // 224 points run from 470 to 600 MHz in steps of 130/223, about 0.583 MHz.
            var freqs = Enumerable.Range(0, 224).Select(i => 470 + i * 130 / 223d).ToList();
            (Chart.TraceFrequenciesMHz, Chart.TraceAmplitudesDBM) = (freqs, freqs.Select(f => -100d).ToList());
            (Chart.AveragedFrequenciesMHz, Chart.AveragedTraceAmplitudesDBM) = (freqs, freqs.Select(f => -90d).ToList());
            (Chart.MaxholdFrequenciesMHz, Chart.MaxholdTraceAmplitudesDBM) = (freqs, freqs.Select(f => -60d).ToList());
            // Count_Accumulator is zeroed, so no accumulator entries count.
            Subscan.Count_Accumulator = 0;
            var chart = new CartesianChart();
            // The level of each drawn trace (last -100, average -90, max-hold -60), in series order.
            double?[] Levels() => chart.Series.OfType<LineSeries<ObservablePoint>>().Where(s => s.Values?.Count() == 224).Select(s => s.Values.First().Y).ToArray();

            // From the levels drawn, the second flag shows the last trace, the third the average
            // and the fourth max hold, in that series order; the first flag's effect is not
            // visible in these checks.
            await SpectrumChart.Update(chart, true, true, true);
            Assert.Equal(new double?[] { -100, -90 }, Levels());
            await SpectrumChart.Update(chart, false, false, false, true);
            Assert.Equal(new double?[] { -60 }, Levels());
            await SpectrumChart.Update(chart, false, true, false, true);
            Assert.Equal(new double?[] { -100, -60 }, Levels());
        }

        [AvaloniaFact]
        public void DensityChartTrace_ThinsAnUnevenAverageTo112PointsOverTheWholeSpan()
        {
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz, Settings.CurrentThresholdDBM, Settings.CurrentScanMode) = (470, 600, -80, ScanMode.SpectrumAnalysis);
            // 300 evenly spaced points run from 470 to 600 MHz; only point 297, at 470 + 297 ×
            // 130/299 ≈ 599.13 MHz, lies within 0.1 MHz of 599.1 and gets -60 dBm.
            var freqs = Enumerable.Range(0, 300).Select(i => 470 + i * 130 / 299d).ToList();
            (Chart.AveragedFrequenciesMHz, Chart.AveragedTraceAmplitudesDBM) = (freqs, freqs.Select(f => Math.Abs(f - 599.1) < 0.1 ? -60d : -100).ToList());
            var chart = new CartesianChart();

            DensityChart.PrepSpectrumTrace(chart);
            DensityChart.UpdateSpectrumTrace(chart);

            var trace = ((LineSeries<ObservablePoint>)chart.Series.First()).Values.ToList();
            // Thinning to 112 points must keep the last X near the top of the span and keep the
            // lone -60 carrier.
            Assert.Equal(112, trace.Count);
            Assert.InRange(trace.Last().X.Value, 598, 600);
            Assert.Equal(-60, trace.Max(p => p.Y));   // a carrier near the top end is kept
        }

        [AvaloniaTheory]
        [InlineData("AveragedTrace")]
        [InlineData("DensityChart")]
        [InlineData("DensityChart.Trace")]
        [InlineData("DeltaTrace")]
        [InlineData("ThresholdChart")]
        [InlineData("ThresholdHeatmap")]
        public void ChartUtilities_DrawTheTraceOfChart(string utility)
        {
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz, Settings.CurrentThresholdDBM, Settings.CurrentScanMode) = (470, 600, -80, ScanMode.SpectrumAnalysis);
            // Points 63 and 64, at about 506.73 and 507.31 MHz, are the only ones within 0.6 MHz
            // of 507.2, so they carry -60 dBm.
            var freqs = Enumerable.Range(0, 224).Select(i => 470 + i * 130 / 223d).ToList();
            var amps = freqs.Select(f => Math.Abs(f - 507.2) < 0.6 ? -60d : -100).ToList();
            (Chart.TraceFrequenciesMHz, Chart.TraceAmplitudesDBM) = (freqs, amps);
            (Chart.AveragedFrequenciesMHz, Chart.AveragedTraceAmplitudesDBM) = (freqs, amps);
            (Chart.ReferenceFrequenciesMHz, Chart.ReferenceTraceAmplitudesDBM) = (freqs, amps.Select(a => a - 5).ToList());
            // The reference trace set above lies 5 dB below both traces at every point.
            var chart = new CartesianChart();

            switch (utility)
            {
                case "AveragedTrace": AveragedTrace.Update(chart); break;
                case "DensityChart":
                    // After the map is prepared, ShowDensityMap must report that it drew.
                    DensityChart.PrepDensityMap(chart); Assert.True(DensityChart.ShowDensityMap(chart));
                    Assert.Equal(8, ((HeatSeries<WeightedPoint>)chart.Series.Single()).Values.Where(p => p.Y == 52).Max(p => p.Weight));   // a hit's band, once
                    // A shown main window lets any error box from the redraw appear among its
                    // owned windows.
                    var main = new MainWindow { DataContext = new MainViewModel() };
                    AppData.m_MainWindow = main;
                    main.Show();
                    (Chart.AveragedTraceAmplitudesDBM, Settings.CurrentThresholdDBM) = (amps.Select(a => a > -80 ? -110d : -120).ToList(), -120);   // a hit at -110 dBm, the rest below the map
                    // With the threshold lowered to -120 dBm the map is drawn again, and no box
                    // may be open once queued jobs have run.
                    Assert.True(DensityChart.ShowDensityMap(chart));
                    Dispatcher.UIThread.RunJobs();
                    Assert.Empty(main.OwnedWindows);
                    Assert.Equal(8, ((HeatSeries<WeightedPoint>)chart.Series.Single()).Values.Where(p => p.Y == 1).Max(p => p.Weight));   // its band's rows inside the map, redrawn
                    (Chart.AveragedTraceAmplitudesDBM, Settings.CurrentThresholdDBM) = (amps, -80);
                    break;
                case "DensityChart.Trace": DensityChart.PrepSpectrumTrace(chart); DensityChart.UpdateSpectrumTrace(chart); break;
                case "DeltaTrace": DeltaTrace.PrepSpectrumTrace(chart); DeltaTrace.Update(chart); break;
                case "ThresholdChart": ThresholdChart.PrepSpectrumTrace(chart); ThresholdChart.UpdateTraces(chart); break;
                case "ThresholdHeatmap": ThresholdHeatmap.PrepHeatmap(chart); Assert.True(ThresholdHeatmap.ShowHeatmap(chart)); break;
            }

            // Gathers the values of every series, treating a null value list as empty.
            var values = chart.Series.SelectMany(s => s.Values?.Cast<object>() ?? []).ToList();
            Assert.NotEmpty(values);
            // Heatmaps must hold the -60 carrier in row 199, the density map must hold a positive
            // weight, and the line charts must hold a point between 506 and 508.5 MHz above -100
            // dBm, or above 20 for the delta trace.
            if (utility.Contains("Heatmap"))
                Assert.Contains(values, v => v is WeightedPoint { Y: 199, Weight: -60 });   // newest row at the top
            else if (utility == "DensityChart")
                Assert.Contains(values, v => v is WeightedPoint { Weight: > 0 });
            else
                Assert.Contains(values, v => v is ObservablePoint { X: > 506 and < 508.5 } p && p.Y > -100 + (utility == "DeltaTrace" ? 120 : 0));
        }
    }
}
