/*
 * Drives the main window headlessly through a spectrum-analysis scan and checks how scan results,
 * edited settings and tier checkboxes reach the trace, the monitored-frequency table and the
 * spectrum chart. OpenMainWindow sets the shared static state (AppData, Settings, Monitored,
 * Subscan). It loads the simulated device named by RFEXPLORER_DEVICE, stores a licence for that
 * device's serial and shows a MainWindow. The window tests start from it and use Until to wait for
 * results that arrive asynchronously. Tests that change static settings set them back at their
 * end, because the tests run one after another on the same statics. The facts and theories at the
 * end call Support and Monitored directly with hand-built passes and traces, and they open no
 * window.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using TouchstonePro.Controls;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;
using Xunit;
using Chart = TouchstonePro.Models.Chart;

namespace TouchstonePro.Tests
{
    public class SpectrumScanTests
    {
        // The main window as App builds it, registered, with the simulated device and a three-tier set.
        internal static async Task<MainWindow> OpenMainWindow()
        {
            AppData.OurOperatingSystemType = OSPlatform.OSX;
            AppData.RegistrationStatus = 1;
            // START checks the files a registration stores: store them, for the simulated device, in a temp folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            // This is composed after XDG_DATA_HOME is set, so the licence file paths fall inside
            // the new temp folder and not the real data folder.
            MyLicensing.ComposePersistedLicenseKeyFolderAndFiles(AppData.WhichApp, ref AppData.LicenseKeyFolder, ref AppData.Filename_LIC, ref AppData.Filename_INFO, ref AppData.Filename_DEBUG, ref AppData.Filename_LOG, ref AppData.Filename_SERIALS);
            // No scan is permitted until the Start button is clicked. The first test checks that
            // Stop sets this back to false.
            AppData.IsPermittedToScan = false;
            // OnLoadRfeModule reads the device from this file. StartTests shows that it yields the
            // serial, a 240 to 960 MHz range and a 470 to 600 MHz start and stop.
            Environment.SetEnvironmentVariable("RFEXPLORER_DEVICE", TestApp.DeviceFile("device-112.txt"));
            await Support.OnLoadRfeModule();
            // This runs only after the device is loaded, because the licence is tied to
            // Device.SerialNumber, which OnLoadRfeModule fills.
            MyLicensing.CreateAndStore(AppData.WhichApp, "ABCDEF123456", Device.SerialNumber);
            (Settings.CurrentThresholdDBM, Settings.CurrentScanMode, Subscan.ApplyAutoscaling) = (-80, ScanMode.SpectrumAnalysis, true);
            Settings.IsStrictestChecked = Settings.IsModerateChecked = Settings.IsLenientChecked = true;
            // There is one frequency per tier, so the first three table rows are expected as 507.2
            // (strictest), 488.0 (moderate) and 591.3 (lenient).
            Monitored.StrictestFreqsMHz = new List<double> { 507.2 };
            Monitored.ModerateFreqsMHz = new List<double> { 488.0 };
            Monitored.LenientFreqsMHz = new List<double> { 591.3 };
            var win = new MainWindow { DataContext = new MainViewModel() };
            // The same window is published through both statics. Tests later reach it through
            // AppData.m_MainWindow and MainViewModel._ourControlPanel.
            MainViewModel._ourMainWindow = AppData.m_MainWindow = win;
            win.Show();
            return win;
        }

        internal static async Task Until(Func<bool> done)
        {
            // Polls every 50 ms for at most 600 tries, about 30 seconds. On time-out it returns
            // without error, so the assertions that follow report the failure.
            for (int i = 0; i < 600 && !done(); i++) await Task.Delay(50);
        }

        /// <summary>
        /// Raises Button.ClickEvent directly without pointer input, so it also works on a CheckBox.
        /// It does not toggle IsChecked, which is why the tests set IsChecked themselves first.
        /// </summary>
        static void Click(Control c) => c.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        static void Type(NumericUpDown box, string text)
        {
            box.Text = text;
            // The typed text is committed only on lost focus. Without this event, Settings and the
            // box's Value would keep their old values.
            box.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
        }

        [AvaloniaFact]
        public async Task Start_ScansAPassIntoTraceAndTable_StopRestoresInputs()
        {
            await OpenMainWindow();
            var cp = (ControlPanel0)MainViewModel._ourControlPanel;
            Assert.Equal("SIM0112A7F3K9", cp.Find<Label>("lblSerialNumber").Content);
            Assert.Equal("WSUB1G+", cp.Find<Label>("lblRadioModule").Content);
            Assert.Equal((240d, 960d), ((double)cp.Find<Label>("lblMinFreq").Content, (double)cp.Find<Label>("lblMaxFreq").Content));
            Assert.Equal((470m, 600m, -80m), (cp.Find<NumericUpDown>("NumStartFreq").Value, cp.Find<NumericUpDown>("NumStopFreq").Value, cp.Find<NumericUpDown>("NumThreshold").Value));

            // This calls the click handler directly with the Start button as sender. While
            // scanning, the frequency boxes and the menu bar are expected to be disabled.
            cp.btn_OnClick(cp.Find<Button>("btnStart"), new RoutedEventArgs());
            Assert.False(cp.Find<NumericUpDown>("NumStartFreq").IsEnabled);
            Assert.False(AppData.m_MainWindow.Find<NativeMenuBar>("mnuBar").IsHitTestVisible);
            var row0 = Monitored.OurTableItems[0];
            // The wait ends once the first row shows an amplitude, which means a pass's results
            // have reached the table.
            await Until(() => (row0.Find<Label>("LblStrMonitoredAmplitudeDBM").Content as string) is { Length: > 0 });

            // The trace is expected to begin within 0.1 MHz of the 470 MHz start and to reach at
            // least the 600 MHz stop.
            Assert.InRange(Chart.TraceFrequenciesMHz.First(), 470, 470.1);
            Assert.True(Chart.TraceFrequenciesMHz.Last() >= 600);
            // The frequency at the strongest amplitude is expected at the strictest tier's 507.2
            // MHz.
            double peakMHz = Chart.TraceFrequenciesMHz[Chart.TraceAmplitudesDBM.IndexOf(Chart.TraceAmplitudesDBM.Max())];
            Assert.InRange(peakMHz, 507.1, 507.3);
            // After a single pass, the max-hold trace equals the trace itself.
            Assert.Equal(Chart.TraceAmplitudesDBM, Chart.MaxholdTraceAmplitudesDBM);
            var labels = Monitored.OurTableItems.Take(3).Select(r => r.Find<Label>("LblMonitoredFreqMHz")).ToList();
            Assert.Equal(new object[] { "507.200", "488.000", "591.300" }, labels.Select(l => l.Content));
            // Each row's frequency is shown to three decimals in its tier's colour: strictest
            // orange, moderate dodger blue, lenient light green.
            Assert.Equal(new[] { Brushes.Orange, Brushes.DodgerBlue, Brushes.LightGreen }, labels.Select(l => l.Foreground));
            // The label's first word is expected to be a whole number of dBM between -55 and -45.
            Assert.InRange(int.Parse(((string)row0.Find<Label>("LblStrMonitoredAmplitudeDBM").Content).Split(' ')[0]), -55, -45);
            Assert.Single(row0.Find<CartesianChart>("LvChart2").Series.Single().Values);
            var spectrum = SpectrumAnalysisView.OurSpectrumChart.Series.ToList();
            // The threshold is drawn as a two-point line at -80 dBM, and the monitored frequencies
            // appear as weighted scatter dots.
            Assert.Contains(spectrum, s => s is LineSeries<ObservablePoint> l && l.Values?.Count() == 2 && l.Values.All(p => p.Y == -80));
            Assert.Contains(spectrum, s => s is ScatterSeries<WeightedPoint> d && d.Values.Any(p => p.X == 507.2));

            cp.btn_OnClick(cp.Find<Button>("btnStop"), new RoutedEventArgs());
            Assert.False(AppData.IsPermittedToScan);
            Assert.True(cp.Find<NumericUpDown>("NumStartFreq").IsEnabled);
            Assert.True(cp.Find<Button>("btnStart").IsVisible);
        }

        /// <summary>
        /// Worked cases: with stop at 600, typing 598 leaves a 2 MHz span, so stop moves to 598 + 4
        /// = 602. Typing 240 gives a 360 MHz span, so stop moves to 240 + 300 = 540. Typing 958
        /// would need a stop of 962, which is beyond the device's 960 MHz, so the edit is refused.
        /// </summary>
        [AvaloniaTheory]
        [InlineData("NumStartFreq", "598", 598, 602)]   // span below 4 MHz: stop follows start
        [InlineData("NumStopFreq", "472", 468, 472)]    // span below 4 MHz: start follows stop
        [InlineData("NumStartFreq", "958", 470, 600)]   // span below 4 MHz, start + 4 past the device: refused
        [InlineData("NumStopFreq", "242", 470, 600)]    // span below 4 MHz, stop - 4 past the device: refused
        [InlineData("NumStartFreq", "240", 240, 540)]   // span above 300 MHz: stop follows start
        [InlineData("NumStopFreq", "900", 600, 900)]    // span above 300 MHz: start follows stop
        [InlineData("NumStartFreq", "100", 470, 600)]   // outside the device: refused, old values kept
        [InlineData("NumStopFreq", "", 470, 600)]       // emptied: the last accepted values come back
        public async Task StartStop_SpanIsCorrected(string box, string typed, double start, double stop)
        {
            await OpenMainWindow();
            var cp = (ControlPanel0)MainViewModel._ourControlPanel;
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz) = (470, 600);
            // Pushes the reset values into the boxes, because earlier tests share Settings.
            cp.UpdateControlPanelUI();

            Type(cp.Find<NumericUpDown>(box), typed);

            // Both Settings and the two boxes must agree after the correction.
            Assert.Equal((start, stop), (Settings.CurrentStartFreqMHz.Value, Settings.CurrentStopFreqMHz.Value));
            Assert.Equal(((decimal)start, (decimal)stop), (cp.Find<NumericUpDown>("NumStartFreq").Value, cp.Find<NumericUpDown>("NumStopFreq").Value));
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz) = (470, 600);
        }

        [AvaloniaFact]
        public async Task TableRows_NotScanningWithoutClearing_EmptyTheirCharts()
        {
            var win = await OpenMainWindow();
            AppData.IsPermittedToScan = true;
            // The same arguments are used with scanning permitted and then forbidden, so only
            // IsPermittedToScan decides whether the row charts keep their series.
            MonitoredItem.PopulateRows(true, true, true, false);
            var row = Monitored.OurTableItems[0];
            Assert.NotEmpty(row.Find<CartesianChart>("LvChart2").Series);

            AppData.IsPermittedToScan = false;
            MonitoredItem.PopulateRows(true, true, true, false);
            MonitoredItem.PopulateFreqsOnly(true, true, true, false);

            Assert.Empty(row.Find<CartesianChart>("LvChart1").Series);
            Assert.Empty(row.Find<CartesianChart>("LvChart2").Series);
            // Neither call is expected to open a message box or any other owned window.
            Assert.Empty(win.OwnedWindows);
        }

        [AvaloniaFact]
        public async Task Threshold_OnlyInRangeIsTaken_AndRedrawsTheLine()
        {
            await OpenMainWindow();
            var box = ((ControlPanel0)MainViewModel._ourControlPanel).Find<NumericUpDown>("NumThreshold");

            // -130 and -40 are both refused, so the threshold stays at its starting -80.
            Type(box, "-130");
            Type(box, "-40");
            Assert.Equal(-80, Settings.CurrentThresholdDBM);

            Type(box, "-90");
            Assert.Equal(-90, Settings.CurrentThresholdDBM);
            // Accepting a value also redraws the two-point threshold line at the new level.
            Assert.Contains(SpectrumAnalysisView.OurSpectrumChart.Series, s => s is LineSeries<ObservablePoint> l && l.Values?.Count() == 2 && l.Values.All(p => p.Y == -90));
            Type(box, "");
            Assert.Equal((-90, -90m), (Settings.CurrentThresholdDBM, box.Value));   // emptied: the last accepted value comes back
            Settings.CurrentThresholdDBM = -80;
        }

        [AvaloniaFact]
        public async Task StringencyCheckboxes_FilterDotsAndRows_AutoscaleSwitchesAxis()
        {
            await OpenMainWindow();
            var cp = (ControlPanel0)MainViewModel._ourControlPanel;
            // A known autoscale maximum makes the Y axis limit checkable while autoscaling is on.
            Subscan.Autoscale_MaxY = -30;

            cp.Find<CheckBox>("chkModerate").IsChecked = false;
            // Unticking Moderate removes 488 from the dots, and the remaining rows close up,
            // leaving the third row empty.
            Click(cp.Find<CheckBox>("chkModerate"));
            Assert.False(Settings.IsModerateChecked);
            var dots = SpectrumAnalysisView.OurSpectrumChart.Series.OfType<ScatterSeries<WeightedPoint>>().SelectMany(s => s.Values).Select(p => p.X);
            Assert.Equal(new double?[] { 507.2, 591.3 }, dots.OrderBy(x => x));
            Assert.Equal(new object[] { "507.200", "591.300", "" }, Monitored.OurTableItems.Take(3).Select(r => r.Find<Label>("LblMonitoredFreqMHz").Content));
            Assert.Equal(-30, SpectrumAnalysisView.OurSpectrumChart.YAxes.Single().MaxLimit);

            cp.Find<CheckBox>("chkAutoscale").IsChecked = false;
            Click(cp.Find<CheckBox>("chkAutoscale"));
            // After autoscaling is turned off, a further Moderate click redraws the chart before
            // the axis is checked against Defaultscale_MaxY.
            Click(cp.Find<CheckBox>("chkModerate"));
            Assert.False(Subscan.ApplyAutoscaling);
            Assert.Equal(Subscan.Defaultscale_MaxY, SpectrumAnalysisView.OurSpectrumChart.YAxes.Single().MaxLimit);
            // Restores the statics that later tests expect.
            Settings.IsModerateChecked = Subscan.ApplyAutoscaling = true;
        }

        [Fact]
        public void EndOfPass_AveragesAndMaxholdsOverPasses_KeepingNTraceIterations()
        {
            // The ring of earlier passes is static, so it is emptied to start counting from this
            // test's first pass.
            Chart.PrevTraces_AmplitudesDBM.Clear();
            // Worked numbers with a ring of 2: pass one averages to -80 and -70. Pass two averages
            // to (-80 - 90)/2 = -85 and (-70 - 60)/2 = -65. Pass three drops pass one, giving (-90
            // - 70)/2 = -80 and (-60 - 100)/2 = -80. Max-hold keeps -70 and -60.
            Chart.NTraceIterations = 2;
            double[][] passes = { new[] { -80d, -70 }, new[] { -90d, -60 }, new[] { -70d, -100 } };
            var averages = new List<List<double>>();
            foreach (var amps in passes)
            {
                Scan.Subscans = new List<Subscan> { new Subscan { FrequenciesMHz = { 500, 500.1 }, AmplitudesDBM = amps.ToList() } };
                Support.EndOfPass();
                // The average is read right after each EndOfPass, before the next pass replaces
                // Scan.Subscans.
                averages.Add(Chart.AveragedTraceAmplitudesDBM);
            }
            Chart.NTraceIterations = 16;

            Assert.Equal(new[] { -80d, -70 }, averages[0]);
            Assert.Equal(new[] { -85d, -65 }, averages[1]);
            Assert.Equal(new[] { -80d, -80 }, averages[2]);   // the first pass has left the ring
            Assert.Equal(new[] { -70d, -60 }, Chart.MaxholdTraceAmplitudesDBM);
            Assert.Equal(new[] { 500, 500.1 }, Chart.MaxholdFrequenciesMHz);
        }

        [Theory]
        [InlineData(true, true, true, new[] { 507.2, 505, 520 })]
        [InlineData(false, true, false, new[] { 505d })]
        [InlineData(true, false, true, new[] { 507.2, 520 })]
        public void CreateTableData_RowsOfCheckedTiers_WithPeakNearEach(bool s, bool m, bool l, double[] freqs)
        {
            // 101 points from 500.0 to 510.0 MHz with a -50 dBM peak only at 507.2. All other
            // points are at -100, and 520 MHz lies outside the trace.
            Chart.TraceFrequenciesMHz = Enumerable.Range(0, 101).Select(i => 500 + i / 10d).ToList();
            Chart.TraceAmplitudesDBM = Chart.TraceFrequenciesMHz.Select(f => Math.Abs(f - 507.2) < 0.01 ? -50d : -100).ToList();
            (Monitored.StrictestFreqsMHz, Monitored.ModerateFreqsMHz, Monitored.LenientFreqsMHz) = (new() { 507.2 }, new() { 505 }, new() { 520 });
            var peaks = new Dictionary<double, double> { [507.2] = -50, [505] = -100, [520] = -130 };   // 520 is outside the trace

            var rows = Monitored.CreateTableData(s, m, l);

            // Rows come only from ticked tiers, in strictest, moderate, lenient order. For
            // example, with Moderate unticked only 507.2 and 520 remain.
            Assert.Equal(freqs, rows.Select(r => double.Parse(r.MonitoredFreqMHz)));
            // Each row's amplitude is expected from the trace at its frequency, and the
            // out-of-trace 520 MHz is expected as -130.
            Assert.All(rows, r => Assert.Equal(peaks[double.Parse(r.MonitoredFreqMHz)], r.MonitoredAmplitudeDBM));
        }

        [Theory]
        [InlineData("507.2", Stringency.Strictest)]
        [InlineData("505", Stringency.Moderate)]
        [InlineData("520", Stringency.Lenient)]
        [InlineData("470", Stringency.Strictest)]   // in two tiers: the stricter wins
        [InlineData("600", Stringency.Unknown)]
        public void GetStringency_FindsTheTierOfAFrequency(string freq, Stringency expected)
        {
            (Monitored.StrictestFreqsMHz, Monitored.ModerateFreqsMHz, Monitored.LenientFreqsMHz) = (new() { 507.2, 470 }, new() { 505 }, new() { 520, 470 });
            // 600 belongs to no tier and yields Unknown.
            Assert.Equal(expected, Support.GetStringency(freq));
        }
    }
}
