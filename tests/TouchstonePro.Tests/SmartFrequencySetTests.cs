/*
 * Exercises the Smart Frequency Set on the real main window: generating, showing and copying it,
 * locking it, importing one and reporting list conflicts. Start loads the device module, clears
 * the static trace, lock and intermod lists through Reset, and shows a fresh main window whose
 * left control panel the tests click. Generated tiers are checked by Free, which recomputes
 * spacing and intermodulation products in whole hertz and fails a set when any product lands near
 * one of its members. Because the lists and settings are static, tests that fill them call Reset
 * when they finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using TouchstonePro.Controls;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using TouchstonePro.ViewModels;
using Xunit;

namespace TouchstonePro.Tests
{
    public class SmartFrequencySetTests
    {
        // The real main window behind the licence check, 470-600 MHz, no trace, no imported lists.
        static async Task<ControlPanel0> Start()
        {
            // Device, module and registration come first and Reset follows, so the new window is
            // built against an unlocked state with empty lists and no trace.
            AppData.OurOperatingSystemType = OSPlatform.OSX;
            Environment.SetEnvironmentVariable("RFEXPLORER_DEVICE", TestApp.DeviceFile("device-112.txt"));
            await Support.OnLoadRfeModule();
            AppData.RegistrationStatus = 1;
            Reset();
            var win = new MainWindow { DataContext = new MainViewModel() };
            // The window is stored in both static references; BoxText looks for boxes among the
            // windows owned by AppData.m_MainWindow.
            MainViewModel._ourMainWindow = win; AppData.m_MainWindow = win;
            win.Show();
            // The control panel is read back from MainViewModel after the window is shown, and the
            // cast throws if it is not a ControlPanel0.
            return (ControlPanel0)MainViewModel._ourControlPanel;
        }

        // Unlocked, no trace, no imported lists (also left so for the other tests).
        static void Reset()
        {
            Settings.IsGenLockChecked = false;
            Chart.TraceFrequenciesMHz.Clear(); Chart.TraceAmplitudesDBM.Clear();
            // Empties in place the reserved frequencies and the lower and upper edges of the
            // channel and lockout bands.
            foreach (var l in new[] { Intermod.ReservedFrequenciesList_FrequenciesMHz, Intermod.ChannelBandsList_LowerFreqMHz, Intermod.ChannelBandsList_UpperFreqMHz, Intermod.LockoutBandsList_LowerFreqMHz, Intermod.LockoutBandsList_UpperFreqMHz }) l.Clear();
        }

        /// <summary>
        /// Only the Click event is raised, so a checkbox is not toggled by it and callers set
        /// IsChecked first. Running dispatcher jobs lets any box the handler posts open before the
        /// caller looks for it.
        /// </summary>
        static void Click(Control c) { c.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); Dispatcher.UIThread.RunJobs(); }

        // Text of the last box with this title that the main window owns.
        static string BoxText(string title, out Window box)
        {
            // Last throws when no owned window has this title, so a missing box fails the test at
            // this call.
            box = AppData.m_MainWindow.OwnedWindows.Last(w => w.Title == title);
            // TextBlock texts are joined with no separator, so a match across blocks relies on
            // line breaks inside the texts themselves.
            return string.Concat(box.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text));
        }

        [AvaloniaFact]
        public async Task Recompute_ShowsThreeTiersAndCopiesOnYes_ShowRepeatsIt()
        {
            var panel = await Start();

            Click(panel.FindControl<Button>("btn_Generate"));

            // The moderate tier may be empty; only the strictest and lenient tiers must have
            // entries.
            Assert.NotEmpty(Monitored.StrictestFreqsMHz);
            Assert.NotEmpty(Monitored.LenientFreqsMHz);
            // The monitored set is the three tiers joined in order: strictest, then moderate, then
            // lenient.
            Assert.Equal(Monitored.StrictestFreqsMHz.Concat(Monitored.ModerateFreqsMHz).Concat(Monitored.LenientFreqsMHz), Monitored.MonitoredFreqsMHz);
            Assert.Equal($"Frequency Set: {Monitored.MonitoredFreqsMHz.Count}", panel.FindControl<Label>("lblCountFrequencySet").Content);
            Assert.All(Monitored.MonitoredFreqsMHz, f => Assert.InRange(f, 470, 600));
            string text = BoxText("Smart Frequency Set", out Window box);
            // The first strictest entry is the 470 MHz start, printed with three decimals after a
            // "[1]" index.
            Assert.Contains("Strictest Stringency" + Environment.NewLine + "[1] 470.000 MHz", text);
            Assert.Contains($"Lenient Stringency{Environment.NewLine}[1] {Monitored.LenientFreqsMHz[0]:#.000} MHz", text);

            // Answering Yes is expected to put the set on the clipboard beneath a title line and
            // blank lines.
            Click(box.GetLogicalDescendants().OfType<Button>().Single(b => (string)b.Content == "Yes"));
            string copied = await AppData.m_MainWindow.Clipboard.GetTextAsync();
            Assert.StartsWith("Smart Frequency Set" + Environment.NewLine + Environment.NewLine + Environment.NewLine + "Strictest Stringency", copied);

            Click(panel.FindControl<Button>("btnShowFrequencySet"));
            // The show button opens a new box with the same text rather than bringing back the
            // first one.
            Assert.Equal(text, BoxText("Smart Frequency Set", out Window again));
            Assert.NotSame(box, again);
        }

        [AvaloniaFact]
        public async Task Lock_KeepsSetThroughRecomputeAndStartChange_UnlockRecomputesAndShows()
        {
            var panel = await Start();
            panel.OnGenerateFrequencySet();
            var before = Monitored.MonitoredFreqsMHz.ToList();
            var chk = panel.FindControl<CheckBox>("chkGenLock");

            // IsChecked is set before Click because Click raises only the event, and the handler
            // then finds the box checked.
            chk.IsChecked = true; Click(chk);
            Click(panel.FindControl<Button>("btn_Generate"));
            var start = panel.FindControl<NumericUpDown>("NumStartFreq");
            // Losing focus commits the typed 500 MHz start to Settings, and while locked the set
            // must stay as it was.
            start.Value = 500; start.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            Assert.Equal(500, Settings.CurrentStartFreqMHz);
            Assert.Equal(before, Monitored.MonitoredFreqsMHz);

            // Unlocking recomputes from the new 500 MHz start and opens the set box, whose first
            // strictest entry is then 500.000 MHz.
            chk.IsChecked = false; Click(chk);
            Assert.False(Settings.IsGenLockChecked);
            Assert.Equal(500, Monitored.StrictestFreqsMHz[0]);
            Assert.Contains("[1] 500.000 MHz", BoxText("Smart Frequency Set", out _));
        }

        [AvaloniaFact]
        public async Task Unlock_WithAConflictBeforeAnySet_ShowsTheErrorAndTheSetOnScreen()
        {
            var panel = await Start();
            // 700 MHz lies outside the 470-600 MHz channel band, which is the conflict this test
            // relies on.
            Intermod.ReservedFrequenciesList_FrequenciesMHz.Add(700);
            Intermod.ChannelBandsList_LowerFreqMHz.Add(470); Intermod.ChannelBandsList_UpperFreqMHz.Add(600);
            var chk = panel.FindControl<CheckBox>("chkGenLock");

            // Unlocking before any set has been generated is expected to open both the error box
            // and the set box.
            chk.IsChecked = false; Click(chk);

            Assert.Contains("Conflict between Reserved Frequencies and Channel Bands", BoxText("INTERMOD ERROR", out _));
            Assert.Contains("Strictest Stringency", BoxText("Smart Frequency Set", out _));
            Reset();
        }

        [AvaloniaFact]
        public async Task ImportedSet_IsWhatShowAndALockedRecomputeList()
        {
            var panel = await Start();
            panel.OnGenerateFrequencySet();
            TestApp.FilePicker.PickedPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "set.csv");
            File.WriteAllText(TestApp.FilePicker.PickedPath, ";[Smart_Frequency_Set]\n[Strictest_Stringency]\n470.1\n480.2\n[Moderate_Stringency]\n490.3\n[Lenient_Stringency]\n500.4\n");
            // The import is started but not awaited yet; the loop polls every 10 ms until the
            // import completes or a box opens, and that box is closed before the import is
            // awaited.
            var import = Imports.ImportFrequencySet();
            while (!import.IsCompleted && !AppData.m_MainWindow.OwnedWindows.Any()) await Task.Delay(10);
            AppData.m_MainWindow.OwnedWindows.Last().Close();
            await import;
            // File values are printed with three decimals and the tiers are parted by a blank
            // line, so 470.1 appears as 470.100 MHz.
            string set = string.Join(Environment.NewLine, "Strictest Stringency", "[1] 470.100 MHz", "[2] 480.200 MHz", "", "Moderate Stringency", "[1] 490.300 MHz");

            Click(panel.FindControl<Button>("btnShowFrequencySet"));
            Assert.Contains(set, BoxText("Smart Frequency Set", out _));
            Click(panel.FindControl<Button>("btn_Generate"));   // the import locked the set
            Assert.Contains(set, BoxText("Smart Frequency Set", out _));
            Reset();
        }

        [AvaloniaFact]
        public async Task Recompute_HoldsTheReservedFrequencies_TheRestChosenFreeOfThem()
        {
            var panel = await Start();
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz) = (470, 600);
            // 610.5 MHz lies outside the 470-600 MHz span, yet it is still expected in the
            // strictest tier with the others.
            var reserved = new[] { 502.125, 545.0, 550.5, 610.5 };
            Intermod.ReservedFrequenciesList_FrequenciesMHz.AddRange(reserved);

            Click(panel.FindControl<Button>("btn_Generate"));

            Assert.All(reserved, r => Assert.Contains(r, Monitored.StrictestFreqsMHz));
            var moderate = Monitored.StrictestFreqsMHz.Concat(Monitored.ModerateFreqsMHz).ToList();
            // The strictest tier is checked with fifth-order and three-transmitter products,
            // strictest plus moderate with three-transmitter products only, and the whole set with
            // spacing and third-order products alone.
            Assert.True(Free(Monitored.StrictestFreqsMHz, true, true));
            Assert.True(Free(moderate, false, true));
            Assert.True(Free(Monitored.MonitoredFreqsMHz, false, false));
            Reset();
        }

        // No product of a tier's set lands within that tier's near-hit distance; transmitters are 299 kHz apart.
        static bool Free(IEnumerable<double> mhz, bool fifth, bool threeTx)
        {
            // Frequencies become whole hertz so that products are exact in long arithmetic, e.g.
            // 502.125 MHz is 502125000; the sort is what Near's binary search needs.
            var s = mhz.Select(f => (long)Math.Round(f * 1e6)).OrderBy(f => f).ToArray();
            // Near is true when some member lies within d hertz of p: BinarySearch returns the
            // index of p - d or, when p - d is absent, its complement, the index of the first
            // larger member, and that member must not pass p + d.
            bool Near(long p, long d) { int i = Array.BinarySearch(s, p - d); i = i < 0 ? ~i : i; return i < s.Length && s[i] <= p + d; }
            // b runs over every other value, so each pair is tried in both orders and both 2a - b
            // and 2b - a are checked.
            foreach (long a in s) foreach (long b in s.Where(b => b != a))
                {
                    // E.g. a = 500.000 and b = 500.400 MHz give 2a - b = 499.600 MHz, so a member
                    // at 499.650 MHz, 50 kHz away, fails the set. Because spacing is checked
                    // first, no product can be within range of a or b themselves.
                    if (Math.Abs(a - b) < 299000 || Near(2 * a - b, 99000) || (fifth && Near(3 * a - 2 * b, 89000))) return false;
                    // a < b takes each unordered pair once, and a + b - c is tried against every
                    // third member c.
                    if (threeTx && a < b && s.Any(c => c != a && c != b && Near(a + b - c, 49000))) return false;
                }
            return true;
        }

        [AvaloniaFact]
        public async Task Recompute_EachTierKeepsItsRules_QuickOnTheWidestSpan()
        {
            var panel = await Start();
            // Start 240 and stop 540 MHz give a 300 MHz span, and generation must finish within
            // 2000 ms.
            Settings.CurrentStartFreqMHz = 240; Settings.CurrentStopFreqMHz = 540;

            var watch = Stopwatch.StartNew();
            panel.OnGenerateFrequencySet();
            Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);

            var strictest = Monitored.StrictestFreqsMHz;
            var moderate = strictest.Concat(Monitored.ModerateFreqsMHz).ToList();
            Assert.True(Free(strictest, true, true));
            Assert.True(Free(moderate, false, true));
            Assert.True(Free(Monitored.MonitoredFreqsMHz, false, false));
            // Each tier's additions are ones the stricter rules refuse.
            Assert.All(Monitored.ModerateFreqsMHz, f => Assert.False(Free(strictest.Append(f), true, true)));
            Assert.All(Monitored.LenientFreqsMHz, f => Assert.False(Free(moderate.Append(f), false, true)));
        }

        /// <summary>
        /// Each row sets up one conflict: 700 MHz reserved outside the 470-600 channel band, 520
        /// MHz reserved inside the 510-530 lockout band, or a lockout band inside the channel band.
        /// </summary>
        [AvaloniaTheory]
        [InlineData(new[] { 700.0 }, new[] { 470.0, 600.0 }, new double[0], "Conflict between Reserved Frequencies and Channel Bands")]
        [InlineData(new[] { 520.0 }, new double[0], new[] { 510.0, 530.0 }, "Conflict between Reserved Frequencies and Lockout Bands")]
        [InlineData(new double[0], new[] { 470.0, 600.0 }, new[] { 510.0, 530.0 }, "Conflict between Channel Bands and Lockout Bands")]
        public async Task Recompute_Conflict_ShowsIntermodErrorAndKeepsPreviousSet(double[] reserved, double[] channel, double[] lockout, string message)
        {
            var panel = await Start();
            panel.OnGenerateFrequencySet();
            var before = Monitored.MonitoredFreqsMHz.ToList();
            Intermod.ReservedFrequenciesList_FrequenciesMHz.AddRange(reserved);
            // Take(1) and Skip(1) split a two-value array into a lower and an upper edge, and an
            // empty array adds to neither list.
            Intermod.ChannelBandsList_LowerFreqMHz.AddRange(channel.Take(1)); Intermod.ChannelBandsList_UpperFreqMHz.AddRange(channel.Skip(1));
            Intermod.LockoutBandsList_LowerFreqMHz.AddRange(lockout.Take(1)); Intermod.LockoutBandsList_UpperFreqMHz.AddRange(lockout.Skip(1));

            Click(panel.FindControl<Button>("btn_Generate"));

            Assert.Contains(message, BoxText("INTERMOD ERROR", out _));
            // The failed recompute leaves the earlier set in place.
            Assert.Equal(before, Monitored.MonitoredFreqsMHz);
            Reset();
        }

        [AvaloniaFact]
        public async Task Recompute_WithTrace_AvoidsPointsAboveThreshold()
        {
            var panel = await Start();
            var loud = new[] { 472.0, 475.5, 475.525 };
            // 401 points run from 470 to 480 MHz in 25 kHz steps.
            for (int i = 0; i <= 400; i++)
            {
                double f = 470 + i * 0.025;
                Chart.TraceFrequenciesMHz.Add(f);
                // Loud points are matched within 1e-9 because 470 + i × 0.025 is not exact in
                // floating point; they get -60 dBm, above the -80 threshold set next.
                Chart.TraceAmplitudesDBM.Add(loud.Any(l => Math.Abs(l - f) < 1e-9) ? -60 : -100);
            }
            Settings.CurrentThresholdDBM = -80;

            Click(panel.FindControl<Button>("btn_Generate"));

            Assert.NotEmpty(Monitored.MonitoredFreqsMHz);
            // The set is expected to stay inside the 470-480 MHz that the trace covers.
            Assert.All(Monitored.MonitoredFreqsMHz, f => Assert.InRange(f, 470, 480));
            // Every chosen frequency must stay more than 0.2 MHz from each loud point, with 1e-6
            // allowed for rounding.
            Assert.All(Monitored.MonitoredFreqsMHz, f => Assert.All(loud, l => Assert.True(Math.Abs(f - l) > 0.2 - 1e-6, $"{f} near {l}")));
            Reset();
        }
    }
}
