/*
 * Drives the monitored-channel and monitored-band updates with made-up passes and checks what each
 * row ends up showing. The Trace helper fills the static last-trace lists and the subscan
 * accumulator with a flat -100 dBm floor plus chosen peaks. A test then raises
 * Subscan.Subscans_Have_Completed and awaits UpdateCharts.MonitoredFrequencies or MonitoredBands.
 * The assertions read each row's level, progress colour, green and red dot sizes and fifty-dot
 * history, the reset done by PrepCharts.PrepAll, and the save and load round trip through a picked
 * file. All of this state is static, so each test sets the mode, threshold, tables and trace it
 * needs before updating.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;
using Xunit;

namespace TouchstonePro.Tests
{
    public class MonitoredTests
    {
        // A pass's trace: n bins from startMhz, -100 dBm but at the given peaks; also drawn as the accumulated subscans.
        static void Trace(double startMhz, double stepMhz, int n, params (int bin, double dbm)[] peaks)
        {
            // For startMhz 470, step 0.025 and n 5201, bin i sits at 470 + i × 0.025 MHz, so the
            // last bin is 600 MHz and bin 1488 is 507.2 MHz.
            Chart.TraceFrequenciesMHz = Enumerable.Range(0, n).Select(i => startMhz + i * stepMhz).ToList();
            Chart.TraceAmplitudesDBM = Enumerable.Repeat(-100.0, n).ToList();
            // A peak's bin must be below n or the index throws, and a later peak at the same bin
            // overwrites an earlier one.
            foreach (var p in peaks) Chart.TraceAmplitudesDBM[p.bin] = p.dbm;
            // List.CopyTo writes into the accumulator arrays from index 0, so they must hold at
            // least n entries; entries past n are left untouched, and Count_Accumulator marks how
            // many count.
            Chart.TraceFrequenciesMHz.CopyTo(Subscan.AccumulatorX);
            Chart.TraceAmplitudesDBM.CopyTo(Subscan.AccumulatorY);
            Subscan.Count_Accumulator = n;
        }

        /// <summary>
        /// The cast throws if the row's brush is not a solid colour brush, so such a brush fails
        /// the test instead of comparing.
        /// </summary>
        static Color Colour(IBrush brush) => ((ISolidColorBrush)brush).Color;

        [AvaloniaFact]
        public async Task MonitoredFrequencies_PassGivesEachChannelItsPeakColourAndDot()
        {
            // With a -80 dBm threshold, a -50 dBm peak lies above it (red) and the -100 dBm floor
            // below it (green).
            Settings.CurrentScanMode = ScanMode.MonitoredFreqs;
            Settings.CurrentThresholdDBM = -80;
            new MonitoredFrequenciesView();
            var rows = MonitoredFrequenciesViewModel.MonitoredFrequencies;
            Assert.Equal(40, rows.Count);
            // Although this deselected row sits on the -40 dBm carrier at bin 0, it is expected to
            // stay at -130 dBm with both dots sized 0.
            rows[0].IsSelected = false;                                 // 470 MHz, on a carrier too
            Trace(470, 0.025, 5201, (0, -40), (1488, -50.7));          // bin 1488 = 507.2 MHz
            Subscan.Subscans_Have_Completed = true;

            await UpdateCharts.MonitoredFrequencies();

            var off = rows[0];
            var onCarrier = rows.Single(r => r.FrequencyMhz == 507.2);
            var quiet = rows.Single(r => r.FrequencyMhz == 480.8);
            // After one pass each series holds one dot: size 4 on the side that matches the peak
            // against the threshold, size 0 on the other, and 0 on both for a deselected row.
            Assert.Equal((-130, Colors.Green, 0, 0), (off.AmplitudeDbm, Colour(off.ProgressColor), off.Series_AmplitudeGreen.Single().Size, off.Series_AmplitudeRed.Single().Size));
            // The -50.7 dBm peak is expected as -50, not -50.7, and it lies above the -80
            // threshold, hence red.
            Assert.Equal((-50, Colors.Red, 0, 4), (onCarrier.AmplitudeDbm, Colour(onCarrier.ProgressColor), onCarrier.Series_AmplitudeGreen.Single().Size, onCarrier.Series_AmplitudeRed.Single().Size));
            // 480.8 MHz is bin (480.8 - 470) / 0.025 = 432, which carries only the -100 floor,
            // below threshold, hence green.
            Assert.Equal((-100, Colors.Green, 4, 0), (quiet.AmplitudeDbm, Colour(quiet.ProgressColor), quiet.Series_AmplitudeGreen.Single().Size, quiet.Series_AmplitudeRed.Single().Size));
            // The accumulated subscan chart's first line series gets one point per counted
            // accumulator entry, 5201 here.
            Assert.Equal(5201, ((LineSeries<ObservablePoint>)MonitoredFrequenciesView.OurAccumulatedSubscanTrace.Series.First()).Values.Count());
        }

        [AvaloniaFact]
        public async Task MonitoredBands_PassGivesEachBandItsPeakColourAndDot()
        {
            Settings.CurrentScanMode = ScanMode.MonitoredBands;
            Settings.CurrentThresholdDBM = -80;
            new MonitoredBandsView();
            var rows = MonitoredBandsViewModel.MonitoredBands;
            Assert.Equal(21, rows.Count);
            rows[0].IsSelected = false;                                 // 470-476 MHz, a carrier at 471
            Trace(470, 0.025, 5201, (40, -40), (1488, -50.7));         // 507.2 MHz lies in 506-512
            Subscan.Subscans_Have_Completed = true;

            await UpdateCharts.MonitoredBands();

            var off = rows[0];
            var onCarrier = rows.Single(r => r.StartFrequencyMhz == 506);
            // rows[1] is expected at the -100 floor, so neither peak falls inside its range.
            var quiet = rows[1];
            Assert.Equal((-130, Colors.Green, 0, 0), (off.AmplitudeDbm, Colour(off.ProgressColor), off.Series_AmplitudeGreen.Single().Size, off.Series_AmplitudeRed.Single().Size));
            Assert.Equal((-50, Colors.Red, 0, 4), (onCarrier.AmplitudeDbm, Colour(onCarrier.ProgressColor), onCarrier.Series_AmplitudeGreen.Single().Size, onCarrier.Series_AmplitudeRed.Single().Size));
            Assert.Equal((-100, Colors.Green, 4, 0), (quiet.AmplitudeDbm, Colour(quiet.ProgressColor), quiet.Series_AmplitudeGreen.Single().Size, quiet.Series_AmplitudeRed.Single().Size));
        }

        // One channel at 450.5 MHz (matched bin 50, window 47 to 53) and one band 450-460 MHz on a
        // 1 MHz trace from 400 MHz with a single -50 dBm peak.
        [AvaloniaTheory]
        [InlineData(47, -50, -100)]   // lowest bin of the channel's window, below the band
        [InlineData(53, -50, -50)]    // top of the window, inside the band
        [InlineData(59, -100, -50)]   // the band's stop bin (matched bin 59)
        [InlineData(46, -100, -100)]  // below the window
        [InlineData(54, -100, -50)]   // above the window, inside the band
        [InlineData(62, -100, -100)]  // above the band
        public async Task PeakIsTakenInTheChannelWindowAndBetweenTheBandEdges(int peakBin, int channelDbm, int bandDbm)
        {
            new MonitoredFrequenciesView();
            new MonitoredBandsView();
            // The views are constructed first and their static tables are then replaced by one row
            // each, so only these rows are updated.
            MonitoredFrequenciesViewModel.MonitoredFrequencies.Clear();
            MonitoredFrequenciesViewModel.MonitoredFrequencies.Add(new MonitoredFrequency { FrequencyMhz = 450.5 });
            MonitoredBandsViewModel.MonitoredBands.Clear();
            // The band row is given empty dot series explicitly, while the channel row keeps what
            // its constructor gives.
            MonitoredBandsViewModel.MonitoredBands.Add(new MonitoredBand { StartFrequencyMhz = 450, StopFrequencyMhz = 460, Series_AmplitudeGreen = new(), Series_AmplitudeRed = new() });
            // With a 1 MHz step from 400 MHz, bin b is at 400 + b MHz: peak bin 53 is 453 MHz,
            // inside both the window and the 450-460 band, while bin 47 (447 MHz) is inside only
            // the window.
            Trace(400, 1, 100, (peakBin, -50));

            // The flag is raised again before each update rather than once for both.
            Subscan.Subscans_Have_Completed = true;
            await UpdateCharts.MonitoredFrequencies();
            Subscan.Subscans_Have_Completed = true;
            await UpdateCharts.MonitoredBands();

            // A peak outside the window or the band leaves only the -100 floor, so that row
            // reports -100.
            Assert.Equal(channelDbm, MonitoredFrequenciesViewModel.MonitoredFrequencies[0].AmplitudeDbm);
            Assert.Equal(bandDbm, MonitoredBandsViewModel.MonitoredBands[0].AmplitudeDbm);
        }

        [AvaloniaFact]
        public async Task EmptyTables_PassOpensNoErrorBox()
        {
            // A shown main window is needed so that any error box would open as one of its owned
            // windows and appear in OwnedWindows.
            var main = new MainWindow { DataContext = new MainViewModel() };
            AppData.m_MainWindow = main;
            main.Show();
            MonitoredFrequenciesViewModel.MonitoredFrequencies.Clear();
            MonitoredBandsViewModel.MonitoredBands.Clear();
            // A carrier is present, so the updates get data even though no row exists to take it.
            Trace(400, 1, 100, (50, -50));

            Subscan.Subscans_Have_Completed = true;
            await UpdateCharts.MonitoredFrequencies();
            Subscan.Subscans_Have_Completed = true;
            await UpdateCharts.MonitoredBands();

            // Runs queued dispatcher work so that any box posted by the updates is open before the
            // check.
            Dispatcher.UIThread.RunJobs();
            Assert.Empty(main.OwnedWindows);
            main.Close();
        }

        [AvaloniaFact]
        public void PrepAllForEveryMode_ResetsBothMonitoredHistories()
        {
            // The views are built in MonitoredFreqs mode, and the mode is switched to
            // SpectrumAnalysis before PrepAll, so the reset is checked from a mode that uses
            // neither list.
            Settings.CurrentScanMode = ScanMode.MonitoredFreqs;
            new SpectrumAnalysisView();
            new MonitoredFrequenciesView();
            new MonitoredBandsView();
            // f and b are given -50 dBm and one OxyPlot scatter point (x 0, y 10, size 4), so that
            // a reset can be seen.
            var f = MonitoredFrequenciesViewModel.MonitoredFrequencies[0];
            var b = MonitoredBandsViewModel.MonitoredBands[0];
            (f.AmplitudeDbm, f.Series_AmplitudeGreen) = (-50, new() { new OxyPlot.Series.ScatterPoint(0, 10, 4, 0) });
            (b.AmplitudeDbm, b.Series_AmplitudeGreen) = (-50, new() { new OxyPlot.Series.ScatterPoint(0, 10, 4, 0) });

            Settings.CurrentScanMode = ScanMode.SpectrumAnalysis;
            PrepCharts.PrepAll(true);

            // PrepAll(true) is expected to return both rows to -130 dBm with no dots, even though
            // the mode is no longer a monitored one.
            Assert.Equal((-130, 0), (f.AmplitudeDbm, f.Series_AmplitudeGreen.Count));
            Assert.Equal((-130, 0), (b.AmplitudeDbm, b.Series_AmplitudeGreen.Count));
        }

        [AvaloniaFact]
        public async Task FullHistoryShiftsLeftAndDropsTheOldestDot()
        {
            new MonitoredFrequenciesView();
            new MonitoredBandsView();
            MonitoredFrequenciesViewModel.MonitoredFrequencies.Clear();
            MonitoredFrequenciesViewModel.MonitoredFrequencies.Add(new MonitoredFrequency { FrequencyMhz = 450.5 });
            MonitoredBandsViewModel.MonitoredBands.Clear();
            MonitoredBandsViewModel.MonitoredBands.Add(new MonitoredBand { StartFrequencyMhz = 450, StopFrequencyMhz = 460, Series_AmplitudeGreen = new(), Series_AmplitudeRed = new() });
            // The -50 dBm peak at bin 50 (450 MHz) falls in both the channel window and the band.
            Trace(400, 1, 100, (50, -50));

            // Pass 1 and pass 51 above the threshold (red dot), passes 2 to 50 below it (green dot).
            for (int pass = 1; pass <= 51; pass++)
            {
                // A -80 threshold puts the -50 peak above it (red dot), and a -40 threshold puts
                // it below (green dot).
                Settings.CurrentThresholdDBM = pass == 1 || pass == 51 ? -80 : -40;
                Subscan.Subscans_Have_Completed = true;
                await UpdateCharts.MonitoredFrequencies();
                Subscan.Subscans_Have_Completed = true;
                await UpdateCharts.MonitoredBands();
            }

            // After 51 passes the history keeps 50 dots at x 0 to 49: the red dot of pass 1 has
            // been dropped, and the red dot of pass 51 is last, at x 49.
            var x = Enumerable.Range(0, 50).Select(i => (double)i);
            var red = Enumerable.Repeat(0.0, 49).Append(4);
            var green = Enumerable.Repeat(4.0, 49).Append(0);
            var f = MonitoredFrequenciesViewModel.MonitoredFrequencies[0];
            var b = MonitoredBandsViewModel.MonitoredBands[0];
            // The channel history and the band history are checked the same way.
            foreach (var (g, r) in new[] { (f.Series_AmplitudeGreen, f.Series_AmplitudeRed), (b.Series_AmplitudeGreen, b.Series_AmplitudeRed) })
            {
                Assert.Equal(x, g.Select(p => p.X));
                Assert.Equal(x, r.Select(p => p.X));
                Assert.Equal(green, g.Select(p => p.Size));
                Assert.Equal(red, r.Select(p => p.Size));
            }
        }

        [AvaloniaFact]
        public async Task SaveWritesTheListAndResetsHistory_LoadReadsItBack_InvalidFileKeepsTheList()
        {
            AppData.RegistrationStatus = 1;
            AppData.OurOperatingSystemType = OSPlatform.OSX;
            // Sets the device environment variable to a test device file before the module is
            // loaded.
            Environment.SetEnvironmentVariable("RFEXPLORER_DEVICE", TestApp.DeviceFile("device-112.txt"));
            await Support.OnLoadRfeModule();
            var window = new MainWindow { DataContext = new MainViewModel() };
            AppData.m_MainWindow = MainViewModel._ourMainWindow = window;
            window.Show();
            var rows = MonitoredFrequenciesViewModel.MonitoredFrequencies;
            // Row 1 gets its own selection, description, level and dot, so both what is saved and
            // the reset after saving can be told apart from defaults.
            rows[1].IsSelected = false;
            rows[1].Description = "Spare";
            rows[1].AmplitudeDbm = -70;
            rows[1].Series_AmplitudeGreen = new() { new OxyPlot.Series.ScatterPoint(0, 10, 4, 0) };
            TestApp.FilePicker.PickedPath = Path.Combine(Path.GetTempPath(), "monitored-test.json");

            await MonitoredFrequenciesViewModel.SaveMonitoredFrequencies();
            // Saving is expected to reset the row to -130 dBm with no dots, as well as write the
            // file.
            Assert.Equal((-130, 0), (rows[1].AmplitudeDbm, rows[1].Series_AmplitudeGreen.Count));

            // Clearing first shows that the 40 rows come from the file and not from memory.
            rows.Clear();
            await MonitoredFrequenciesViewModel.LoadMonitoredFrequencies();
            Assert.Equal(40, rows.Count);
            Assert.Equal((470.0, true), (rows[0].FrequencyMhz, rows[0].IsSelected));
            // The 480.8 MHz row keeps the deselection and description that were written for row 1.
            Assert.Equal((480.8, false, "Spare"), (rows[1].FrequencyMhz, rows[1].IsSelected, rows[1].Description));

            // Overwrites the saved file with plain text that is not valid JSON.
            File.WriteAllText(TestApp.FilePicker.PickedPath, "470, Alice Mix");
            await MonitoredFrequenciesViewModel.LoadMonitoredFrequencies();
            // The failed load leaves the 40 loaded rows in place and opens an error box instead.
            Assert.Equal(40, rows.Count);
            Assert.Contains(window.OwnedWindows, w => w.Title == "INVALID MONITORED FREQUENCIES");
            // ToList copies the owned windows first, because closing a window removes it from that
            // list.
            foreach (var w in window.OwnedWindows.ToList()) w.Close();
            window.Close();
        }
    }
}
