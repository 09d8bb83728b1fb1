/*
 * Drives the file import, export and remove commands end to end in a headless Avalonia window.
 * Each test checks the static lists, the count labels and the text of the message boxes the
 * commands raise. Start prepares a simulated device, a temporary file that the test file picker
 * returns, and a shown MainWindow; Box and Answered read the boxes that window owns, and Label
 * reads a count label. The lists in Intermod, Monitored and Chart are static, so values from
 * earlier tests may still be present, and each test sets or measures what it relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using TouchstonePro.ViewModels;
using Xunit;

namespace TouchstonePro.Tests
{
    public class ImportsTests
    {
        static async Task<MainWindow> Start(string fileName = "x.csv", string lines = "")
        {
            AppData.RegistrationStatus = 1;
            AppData.OurOperatingSystemType = OSPlatform.OSX;
            // Set before OnLoadRfeModule, because the simulated device is read from the file this
            // variable names when the module connects.
            Environment.SetEnvironmentVariable("RFEXPLORER_DEVICE", TestApp.DeviceFile("device-112.txt"));
            await Support.OnLoadRfeModule();
            // A fresh temporary folder per call keeps tests from reading each other's files; every
            // later open or save dialog in the test gets this same path.
            TestApp.FilePicker.PickedPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, fileName);
            // Each '|' becomes a line break, so "470|600|" is a two-line file.
            File.WriteAllText(TestApp.FilePicker.PickedPath, lines.Replace('|', '\n'));
            // Built only after the module has loaded, because the MainWindow constructor updates
            // the control panel from the device.
            var w = new MainWindow { DataContext = new MainViewModel() };
            // The imports own their boxes to this window, which is how Box finds them in
            // w.OwnedWindows.
            AppData.m_MainWindow = MainViewModel._ourMainWindow = w;
            w.Show();
            return w;
        }

        /// <summary>
        /// Joins, with " // ", the title and message of each open box; MsBoxStandardWindow holds
        /// its message in a SelectableTextBlock. The result is "" when no box is open.
        /// </summary>
        static string Box(Window w) => string.Join(" // ", w.OwnedWindows.Select(b => b.Title + ": " + b.GetLogicalDescendants().OfType<SelectableTextBlock>().First().Text));
        // Waits for the job's first box (the frequency set import waits for its Yes/No box), closes it (not Yes) and returns what was shown.
        static async Task<string> Answered(Window w, Task job)
        {
            while (!w.OwnedWindows.Any() && !job.IsCompleted) await Task.Delay(10);
            // Read before closing; if the job finished without raising a box, this is "" and the
            // next line closes nothing.
            var box = Box(w);
            // Closing the window rather than pressing a button gives a result other than Yes.
            w.OwnedWindows.LastOrDefault()?.Close();
            await job;
            return box;
        }
        /// <summary>
        /// Throws if no Label has that name.
        /// </summary>
        static string Label(Window w, string name) => (string)w.GetLogicalDescendants().OfType<Label>().First(l => l.Name == name).Content;

        [AvaloniaFact]
        public async Task ImportReservedFrequencies_ReadsOneValuePerLineAndListsThemFrom1()
        {
            // The lines are "470.5", ";note", "512.25<tab>x", an empty line and "600"; only 470.5
            // and 600 are expected to be kept.
            var w = await Start("reserved.csv", "470.5|;note|512.25\tx||600|");
            await Imports.ImportReservedFrequencies();

            Assert.Equal(new[] { 470.5, 600 }, Intermod.ReservedFrequenciesList_FrequenciesMHz);
            Assert.Equal("Reserved Freqs: 2", Label(w, "lblCountReservedFreqs"));
            Assert.Contains("Reserved Frequencies: ", Box(w));
            // The box text is normalised to '\n' so the check holds whatever Environment.NewLine
            // is.
            Assert.Contains("[1] 470.500 MHz\n[2] 600.000 MHz", Box(w).Replace(Environment.NewLine, "\n"));
        }

        [AvaloniaTheory]
        [InlineData("Channel", "lblCountChannelBands", "Channel Bands: 2")]
        [InlineData("Lockout", "lblCountLockoutBands", "Lockout Bands: 2")]
        public async Task ImportBands_ReadsLowerUpperPairs(string kind, string label, string count)
        {
            // "470-480" and "500.5-510.25" are kept; the line ";470-900" is a comment and adds no
            // band.
            var w = await Start("bands.csv", "470-480|;470-900|500.5-510.25|");
            await (kind == "Channel" ? Imports.ImportChannelBands() : Imports.ImportLockoutBands());

            var lower = kind == "Channel" ? Intermod.ChannelBandsList_LowerFreqMHz : Intermod.LockoutBandsList_LowerFreqMHz;
            var upper = kind == "Channel" ? Intermod.ChannelBandsList_UpperFreqMHz : Intermod.LockoutBandsList_UpperFreqMHz;
            Assert.Equal(new[] { 470, 500.5 }, lower);
            Assert.Equal(new[] { 480, 510.25 }, upper);
            Assert.Equal(count, Label(w, label));
            Assert.Contains(kind + " Bands: ", Box(w));
            // The pair 500.5-510.25 is expected as [1] in three-decimal form.
            Assert.Contains("[1] 500.500-510.250 MHz", Box(w));
        }

        [AvaloniaFact]
        public async Task ImportFrequencySet_FillsTheTiersLocksTheSetAndShowsIt()
        {
            // Cleared first, so the check below shows that the import itself sets it.
            Settings.IsGenLockChecked = false;
            // Tier headers work with or without a leading ';', and ";x" adds nothing. The file
            // therefore gives Strictest 470.1 and 480.2, Moderate 490.3 and Lenient 500.4.
            var w = await Start("set.csv", ";[Smart_Frequency_Set]|[Strictest_Stringency]|470.1|480.2|;[Moderate_Stringency]|490.3|[Lenient_Stringency]|;x|500.4|");
            // The set is still imported when its Yes/No box is closed without Yes.
            Assert.StartsWith("Smart Frequency Set: ", await Answered(w, Imports.ImportFrequencySet()));

            Assert.Equal(new[] { 470.1, 480.2 }, Monitored.StrictestFreqsMHz);
            Assert.Equal(new[] { 490.3 }, Monitored.ModerateFreqsMHz);
            Assert.Equal(new[] { 500.4 }, Monitored.LenientFreqsMHz);
            // The monitored list is the three tiers joined in order: Strictest, Moderate, then
            // Lenient.
            Assert.Equal(new[] { 470.1, 480.2, 490.3, 500.4 }, Monitored.MonitoredFreqsMHz);
            Assert.True(Settings.IsGenLockChecked);
            Assert.Equal("Frequency Set: 4", Label(w, "lblCountFrequencySet"));
        }

        [AvaloniaFact]
        public async Task ExportFrequencySet_ThenImport_GivesTheSameTiers()
        {
            var w = await Start("export.csv");
            Monitored.StrictestFreqsMHz = new List<double> { 470.125, 0.5 };
            Monitored.ModerateFreqsMHz = new List<double>();
            Monitored.LenientFreqsMHz = new List<double> { 512 };
            await Imports.ExportFrequencySet();
            // The empty Moderate tier writes no header at all, headers are written behind ';', and
            // values get three decimals, so 0.5 becomes "0.500" and 512 becomes "512.000".
            Assert.Equal(";[Smart_Frequency_Set]|;[Strictest_Stringency]|470.125|0.500|;[Lenient_Stringency]|512.000|",
                         File.ReadAllText(TestApp.FilePicker.PickedPath).Replace(Environment.NewLine, "|"));

            // A different value is set first, so the check below shows that the import replaces
            // the Strictest tier with the file's values.
            Monitored.StrictestFreqsMHz = new List<double> { 600 };
            await Answered(w, Imports.ImportFrequencySet());
            Assert.Equal(new[] { 470.125, 0.5 }, Monitored.StrictestFreqsMHz);
            Assert.Empty(Monitored.ModerateFreqsMHz);
            Assert.Equal(new[] { 512.0 }, Monitored.LenientFreqsMHz);
        }

        [AvaloniaFact]
        public async Task ExportSpectrumTrace_WritesTheLastOrTheMaxholdTrace_OnlyAfterAPass()
        {
            var w = await Start("trace.csv");
            // An empty trace must raise an error box and leave the file as Start wrote it, empty.
            Chart.TraceFrequenciesMHz = new List<double>();
            await Imports.ExportSpectrumTrace(false);
            Assert.StartsWith("ERROR: INVALID SPECTRUM TRACE: ", Box(w));
            Assert.Equal("", File.ReadAllText(TestApp.FilePicker.PickedPath));

            // 112 points from 470 MHz in 0.025 MHz steps, so the last point is 470 + 111 × 0.025 =
            // 472.775.
            Chart.TraceFrequenciesMHz = Enumerable.Range(0, 112).Select(i => 470 + i * 0.025).ToList();
            Chart.TraceAmplitudesDBM = Enumerable.Range(0, 112).Select(i => -100.7).ToList();
            Chart.MaxholdFrequenciesMHz = Chart.TraceFrequenciesMHz;
            Chart.MaxholdTraceAmplitudesDBM = Enumerable.Range(0, 112).Select(i => -60.0).ToList();
            await Imports.ExportSpectrumTrace(false);
            var lines = File.ReadAllLines(TestApp.FilePicker.PickedPath);
            Assert.Equal(112, lines.Length);
            // Frequencies are written without trailing zeros, and -100.7 is written as -100, so
            // the fraction is dropped toward zero rather than rounded to -101.
            Assert.Equal(new[] { "470,-100", "470.025,-100" }, lines[..2]);
            Assert.Equal("472.775,-100", lines[111]);

            // true selects MaxholdTraceAmplitudesDBM over the same frequencies, so the second line
            // reads -60.
            await Imports.ExportSpectrumTrace(true);
            Assert.Equal("470.025,-60", File.ReadAllLines(TestApp.FilePicker.PickedPath)[1]);
        }

        /// <summary>
        /// The cases are as follows. A 21-character value is refused. So is a single value followed
        /// by 200000 comment lines. A .txt extension is refused. "abc" counts as an internal error
        /// rather than an invalid file. Bands with three parts or with one part are refused. A set
        /// whose header is not the first line is refused, and so is a 42-character comment line in
        /// a set. Finally, 91 values are too many for one tier.
        /// </summary>
        [AvaloniaTheory]
        [InlineData("Reserved", "r.csv", "470|470.12345678901234567|", 0, "INVALID CSV FILE: ", "not a valid Reserved Frequencies file")]
        [InlineData("Reserved", "r.csv", "470|", 200000, "INVALID CSV FILE: ", "not a valid Reserved Frequencies file")]
        [InlineData("Reserved", "r.txt", "470|", 0, "INVALID CSV FILE: ", "not a valid *.csv file")]
        [InlineData("Reserved", "r.csv", "470|abc|", 0, "INTERNAL ERROR: ", "")]
        [InlineData("Channel", "b.csv", "470-480|490-500-510|", 0, "INVALID CSV FILE: ", "not a valid Channel Bands file")]
        [InlineData("Lockout", "b.csv", "470-480|490|", 0, "INVALID CSV FILE: ", "not a valid Lockout Bands file")]
        [InlineData("Set", "s.csv", "470|[Smart_Frequency_Set]|", 0, "INVALID SMART FREQUENCY SET: ", "not a valid Smart Frequency Set file")]
        [InlineData("Set", "s.csv", "[Smart_Frequency_Set]|[Strictest_Stringency]|;12345678901234567890123456789012345678901|", 0, "INVALID CSV FILE: ", "not a valid Frequency Set file")]
        [InlineData("Set", "s.csv", "[Smart_Frequency_Set]|[Lenient_Stringency]|", 91, "INVALID SMART FREQUENCY SET: ", "too large")]
        public async Task Imports_RefuseWhatTheirRulesReject(string kind, string name, string lines, int appendedLines, string title, string message)
        {
            // Counts above 1000 append ';' comment lines, smaller ones append "470" value lines;
            // so 200000 gives a 200001-line file, while 91 adds 91 frequencies.
            lines += string.Concat(Enumerable.Repeat(appendedLines > 1000 ? ";|" : "470|", appendedLines));
            var w = await Start(name, lines);
            var box = await Answered(w, kind switch
            {
                "Reserved" => Imports.ImportReservedFrequencies(),
                "Channel" => Imports.ImportChannelBands(),
                "Lockout" => Imports.ImportLockoutBands(),
                _ => Imports.ImportFrequencySet()
            });
            // In the INTERNAL ERROR case the message is "", which any text contains, so only the
            // title is checked there.
            Assert.StartsWith(title, box);
            Assert.Contains(message, box);
        }

        /// <summary>
        /// Ensures every list is non-empty before the test, whatever earlier tests left.
        /// </summary>
        static void AddOneOfEachList()
        {
            Intermod.ReservedFrequenciesList_FrequenciesMHz.Add(470);
            Intermod.ChannelBandsList_LowerFreqMHz.Add(470);
            Intermod.ChannelBandsList_UpperFreqMHz.Add(480);
            Intermod.LockoutBandsList_LowerFreqMHz.Add(490);
            Intermod.LockoutBandsList_UpperFreqMHz.Add(500);
        }

        [AvaloniaFact]
        public async Task Imports_CancelledDialogKeepsTheListsAndLabels()
        {
            AddOneOfEachList();
            var w = await Start();
            var lists = new[] { Intermod.ReservedFrequenciesList_FrequenciesMHz, Intermod.ChannelBandsList_LowerFreqMHz, Intermod.ChannelBandsList_UpperFreqMHz, Intermod.LockoutBandsList_LowerFreqMHz, Intermod.LockoutBandsList_UpperFreqMHz };
            // Copies taken now, because lists holds the live list objects that the imports would
            // change.
            var before = lists.Select(l => l.ToList()).ToList();

            // With no path, the picker returns as if the user had cancelled.
            TestApp.FilePicker.PickedPath = null;
            await Imports.ImportReservedFrequencies();
            await Imports.ImportChannelBands();
            await Imports.ImportLockoutBands();

            Assert.Equal(before, lists);
            // Compared with the snapshot's count rather than 1, because the static list may still
            // hold values from earlier tests.
            Assert.Equal($"Reserved Freqs: {before[0].Count}", Label(w, "lblCountReservedFreqs"));
            // A cancelled import raises no box.
            Assert.Empty(w.OwnedWindows);
        }

        [AvaloniaFact]
        public async Task Removes_FromTheMenu_EmptyTheirListsAndLabels()
        {
            AddOneOfEachList();
            var w = await Start();
            Assert.NotEqual("Reserved Freqs: 0", Label(w, "lblCountReservedFreqs"));
            // The first item of the window's native menu is taken as the File menu, and its Remove
            // items are the ones clicked.
            var file = NativeMenu.GetMenu(w).Items.OfType<NativeMenuItem>().First().Menu.Items.OfType<NativeMenuItem>().ToList();
            // mnu_OnClick is async void and cannot be awaited, so the checks below run once each
            // call has returned, that is, at its first await that does not complete at once.
            foreach (var item in file.Where(i => i.Header.StartsWith("Remove")))
                w.mnu_OnClick(item, EventArgs.Empty);

            Assert.Empty(Intermod.ReservedFrequenciesList_FrequenciesMHz);
            Assert.Empty(Intermod.ChannelBandsList_LowerFreqMHz.Concat(Intermod.ChannelBandsList_UpperFreqMHz));
            Assert.Empty(Intermod.LockoutBandsList_LowerFreqMHz.Concat(Intermod.LockoutBandsList_UpperFreqMHz));
            Assert.Equal("Reserved Freqs: 0", Label(w, "lblCountReservedFreqs"));
            Assert.Equal("Channel Bands: 0", Label(w, "lblCountChannelBands"));
            Assert.Equal("Lockout Bands: 0", Label(w, "lblCountLockoutBands"));
        }
    }
}
