/*
 * Loads frequency lists from small line-per-value CSV files into the static collections held by
 * Intermod and Monitored, writes the Monitored set and a spectrum trace back out, and shows loaded
 * lists in message boxes. Each of the four import methods opens a single-file dialog on the main
 * window, checks the picked path and its size, reads lines with the invariant culture and
 * refreshes the control panel labels before it builds a text list to display. A refused file or a
 * caught exception returns before that display step. Errors inside a try are reported through
 * Support.MyException and are not rethrown. ExportFrequencySet writes ';'-prefixed section markers
 * that ImportFrequencySet reads back, and the export code sets the calling thread's decimal
 * separator to '.' before it formats numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using Avalonia.Media;

using MessageBox.Avalonia;
using MessageBox.Avalonia.DTO;
using MessageBox.Avalonia.Views;
using MessageBox.Avalonia.Enums;

using TouchstonePro.Models;
using TouchstonePro.Views;
using TouchstonePro.ViewModels;
using TouchstonePro.Controls;

namespace TouchstonePro.Utilities
{
    /// <summary>
    /// Holds only static members, so every method works on the shared lists of Intermod and
    /// Monitored and on the single control panel reached through MainViewModel._ourControlPanel.
    /// </summary>
    public class Imports
    {
        /// <summary>
        /// Upper bound on the picked file's length in bytes, compared with FileInfo.Length before
        /// any line is read. A file of exactly 400000 bytes still passes because the test is
        /// strictly greater-than. Being public, static and not readonly, it can be changed by other
        /// code at run time.
        /// </summary>
        public static long MaxAllowedFileSizeBytes = 400000;
        /// <summary>
        /// Longest accepted data line is 20 characters for single frequencies and bands, so a band
        /// such as 470.000-480.000 (15 characters) fits. ImportFrequencySet doubles it to 40 and
        /// applies that to every line, section markers included.
        /// </summary>
        private static int MaxLineLength           =   20;

        /// <summary>
        /// Empties the reserved list and refreshes the panel labels so the displayed count follows.
        /// The body has no await, so all of it runs before the returned task is handed back to the
        /// caller.
        /// </summary>
        public static async Task RemoveReservedFrequencies()
        {
            try
            {
                Intermod.ReservedFrequenciesList_FrequenciesMHz.Clear();
                ((ControlPanel0) MainViewModel._ourControlPanel).UpdateControlPanelLabels();
            }
            catch(Exception e)
            {
                // A failure is passed to Support.MyException along with the file and line helpers
                // and the exception text, and the method then ends without rethrowing.
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
            }
        }

        /// <summary>
        /// Clears the lower and upper band lists together so their indexes stay paired, then
        /// refreshes the labels. Like the other remove methods, it completes without awaiting.
        /// </summary>
        public static async Task RemoveChannelBands()
        {
            try
            {
                Intermod.ChannelBandsList_LowerFreqMHz.Clear();
                Intermod.ChannelBandsList_UpperFreqMHz.Clear();

                ((ControlPanel0) MainViewModel._ourControlPanel).UpdateControlPanelLabels();
            }
            catch(Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
            }
        }

        /// <summary>
        /// Same steps as RemoveChannelBands, applied to the lockout band pair.
        /// </summary>
        public static async Task RemoveLockoutBands()
        {
            try
            {
                Intermod.LockoutBandsList_LowerFreqMHz.Clear();
                Intermod.LockoutBandsList_UpperFreqMHz.Clear();

                ((ControlPanel0) MainViewModel._ourControlPanel).UpdateControlPanelLabels();
            }
            catch(Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
            }
        }

        /// <summary>
        /// Shows a read-only list in a modal OK box owned by the main window. It is declared async
        /// void, so callers cannot await it. The import methods that call it return while the box
        /// is still open, and any error inside is caught here instead of reaching them.
        /// </summary>
        public static async void DisplayImportedCsvFile(string strTitle, string strMessage)
        {
            try
            {
                int iMaxWindowWidth  = 800;
                int iMaxWindowHeight = 800;

                // Window size is capped at 800 wide and 800 / 2 = 400 high, and a line of spaces
                // is placed above the list text as the first line of the content.
                var box = MessageBoxManager.GetMessageBoxStandardWindow(new MessageBoxStandardParams
                {
                    ButtonDefinitions = ButtonEnum.Ok,
                    ContentTitle      = strTitle,
                    ContentMessage    = "                                                               " + Environment.NewLine + strMessage,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    CanResize = false,
                    MaxWidth  = iMaxWindowWidth,
                    MaxHeight = iMaxWindowHeight / 2,
                    ShowInCenter = true,
                    Topmost = true
                });

                // The clicked button is discarded because only OK is offered.
                _ = await box.ShowDialog(AppData.m_MainWindow);
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
            }
        }

        /// <summary>
        /// Replaces the reserved frequency list with one value per line from a picked CSV file,
        /// then lists the result. Lines that are empty or contain a semicolon or tab are skipped,
        /// so a file can carry ';' comment lines. A line that does not parse as a number throws, is
        /// reported, and ends the import with the values read so far.
        /// </summary>
        public static async Task ImportReservedFrequencies()
        {
            try
            {
                var filters = new List<FileDialogFilter>()
                {
                    new FileDialogFilter() 
                    {
                        Name       = "Reserved Frequencies file", 
                        Extensions = new List<string>() { "csv" }
                    }
                };

                // Only one file can be picked. The dialog starts in the user's Documents folder
                // and filters for the csv extension.
                var dialog = new OpenFileDialog
                {
                    Title = "Import Reserved Frequencies (*.csv)",
                    Directory = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), 
                    AllowMultiple = false, 
                    Filters       = filters
                };

                var result = await dialog.ShowAsync(AppData.m_MainWindow);
                // A null or empty result means the dialog was cancelled, and returning here leaves
                // the existing list as it was.
                if (result is null || !result.Any())
                {
                    return;
                }

                // The list is cleared once a file is picked, so cancelling keeps it. A rejected file
                // or a parse failure leaves it empty or partly filled.
                Intermod.ReservedFrequenciesList_FrequenciesMHz.Clear();

                FileInfo fileInfo = null;
                string strFilePathname = result.First();
                // If the picked path does not exist, nothing is read. The method then falls
                // through to the label refresh and shows an empty list, because the list was
                // already cleared above.
                if (File.Exists(strFilePathname))
                {
                    fileInfo = new FileInfo(strFilePathname);

                    // Paths that do not contain .csv are refused with a message box. Returning
                    // here skips both the label refresh and the list dialog.
                    if (!strFilePathname.Contains(".csv"))
                    {
                        string strMessage = string.Format("{0} is not a valid *.csv file...",strFilePathname);
                        Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                        return;
                    }

                    // Files larger than MaxAllowedFileSizeBytes are refused before any line is
                    // read, which bounds how many values the loop can add.
                    if (fileInfo.Length > MaxAllowedFileSizeBytes)
                    {
                        string strMessage = string.Format("{0} is not a valid Reserved Frequencies file...",strFilePathname);
                        Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                        return;
                    }

                    using (var reader = new StreamReader(strFilePathname))
                    {
                        int iCounter_LineId = 0;

                        string strItem;
                        // ReadLineAsync returns null at end of file, which ends the loop. Each
                        // returned line comes without its line ending.
                        while ((strItem = await reader.ReadLineAsync()) != null)
                        {
                            // Only lines that are non-empty and free of semicolons and tabs count
                            // as data. The length limit below applies only to these lines, so long
                            // comment lines are accepted.
                            if (!strItem.Contains(";") && !strItem.Contains("\t") && strItem.Length >= 1)
                            {
                                if(strItem.Length > MaxLineLength)
                                {
                                    string strMessage = string.Format("{0} is not a valid Reserved Frequencies file...",strFilePathname);
                                    Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                                    return;
                                }

                                iCounter_LineId = iCounter_LineId + 1;

                                // InvariantCulture fixes '.' as the decimal separator whatever the
                                // user's region, so 470.125 reads as 470.125 MHz on every machine.
                                // A value that cannot be parsed throws and lands in the catch.
                                Intermod.ReservedFrequenciesList_FrequenciesMHz.Add(double.Parse(strItem, CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }

                ((ControlPanel0) MainViewModel._ourControlPanel).UpdateControlPanelLabels();
            }
            catch (Exception e)
            {
                // Returning here skips the list dialog below. A failed parse therefore shows only
                // the error report, and the list keeps the values read before the bad line.
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
                return;
            }

            // Numbering starts at 1 here, unlike the band lists, which start at 0.
            var iCounter = 1;
            var strListMessage = "";
            foreach (var dFreq in Intermod.ReservedFrequenciesList_FrequenciesMHz)
            {
                // Format #.000 always gives three decimals but drops a leading zero, so 0.5 shows
                // as .500 and 470.1 as 470.100. The separator comes from the thread's current
                // culture.
                var strLine = string.Format("[{0}] {1} MHz", iCounter++, dFreq.ToString("#.000"));
                strListMessage += strLine + Environment.NewLine;
            }

            // Called without await, so this method finishes while the dialog is still showing.
            DisplayImportedCsvFile("Reserved Frequencies", strListMessage);
        }

        /// <summary>
        /// Loads a Smart Frequency Set. Section markers in the file switch which stringency list
        /// receives the values that follow, and every value also goes into MonitoredFreqsMHz. A
        /// [Smart_Frequency_Set] marker must come before any value and resets the current section.
        /// After a full read it refreshes the panel, calls SpectrumChart.ShowEmpty and
        /// MonitoredItem.PopulateRows, and shows the set with an option to copy it to the
        /// clipboard.
        /// </summary>
        public static async Task ImportFrequencySet()
        {
            try
            {
                var filters = new List<FileDialogFilter>()
                {
                    new FileDialogFilter() 
                    {
                        Name       = "Frequency Set file", 
                        Extensions = new List<string>() { "csv" }
                    }
                };

                var dialog = new OpenFileDialog
                {
                    Title = "Import Frequency Set (*.csv)",
                    Directory = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), 
                    AllowMultiple = false, 
                    Filters       = filters
                };

                var result = await dialog.ShowAsync(AppData.m_MainWindow);
                if (result is null || !result.Any())
                {
                    return;
                }

                FileInfo fileInfo = null;
                string  strFilePathname = result.First();
                // Unlike the other imports, the Monitored lists are cleared only after the name
                // and size checks pass, so a refused name or size leaves the current set
                // untouched. If the path is missing, nothing is cleared or read, yet the panel,
                // chart and row steps after the try still run.
                if (File.Exists(strFilePathname))
                {
                    fileInfo = new FileInfo(strFilePathname);

                    if (!strFilePathname.Contains(".csv"))
                    {
                        string strMessage = string.Format("{0} is not a valid *.csv file...",strFilePathname);
                        Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                        return;
                    }

                    if (fileInfo.Length > MaxAllowedFileSizeBytes)
                    {
                        string strMessage = string.Format("{0} is not a valid Frequency Set file...",strFilePathname);
                        Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                        return;
                    }

                    // Clearing all four together keeps MonitoredFreqsMHz holding exactly the
                    // values of the three stringency lists, because the loop adds each value to it
                    // and to one of them.
                    Monitored.MonitoredFreqsMHz.Clear();
                    Monitored.StrictestFreqsMHz.Clear();
                    Monitored.ModerateFreqsMHz.Clear();
                    Monitored.LenientFreqsMHz.Clear();

                    using (var reader = new StreamReader(strFilePathname))
                    {
                        bool bFoundHeader       = false;
                        bool bSectionStrictest  = false;
                        bool bSectionModerate   = false;
                        bool bSectionLenient    = false;
                        int iCounter_LineId = 0;

                        string strItem;
                        while ((strItem = await reader.ReadLineAsync()) != null)
                        {
                            // The 40-character limit is tested before any other check, so it
                            // applies to marker and comment lines as well as values. For example,
                            // ';[Strictest_Stringency]' has 23 characters and fits.
                            if(strItem.Length > MaxLineLength * 2)
                            {
                                string strMessage = string.Format("{0} is not a valid Frequency Set file...",strFilePathname);
                                Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                                return;
                            }

                            iCounter_LineId = iCounter_LineId + 1;

                            // Markers are found with Contains before the semicolon filter runs.
                            // The ';'-prefixed markers written by ExportFrequencySet are therefore
                            // still recognised, while other ';' lines are skipped.
                            if(strItem.Contains("[Smart_Frequency_Set]"))
                            {
                                bFoundHeader = true;
                                bSectionStrictest = false;
                                bSectionModerate  = false;
                                bSectionLenient   = false;
                            }
                            else if(strItem.Contains("[Strictest_Stringency]"))
                            {
                                bSectionStrictest = true;
                                bSectionModerate  = false;
                                bSectionLenient   = false;
                            }
                            else if(strItem.Contains("[Moderate_Stringency]"))
                            {
                                bSectionStrictest = false;
                                bSectionModerate  = true;
                                bSectionLenient   = false;
                            }
                            else if(strItem.Contains("[Lenient_Stringency]"))
                            {
                                bSectionStrictest = false;
                                bSectionModerate  = false;
                                bSectionLenient   = true;
                            }
                            else if (!strItem.Contains(";") && !strItem.Contains("\t") && strItem.Length >= 1)
                            {
                                if( bFoundHeader && bSectionStrictest != false)
                                {
                                    var StrFreq = strItem;

                                    // The same text is parsed twice, once for each list. If the
                                    // first parse throws, neither list gets the value, so within
                                    // this import the combined list never holds a value that is
                                    // missing from its section list.
                                    Monitored.MonitoredFreqsMHz.Add(double.Parse(StrFreq, CultureInfo.InvariantCulture));
                                    Monitored.StrictestFreqsMHz.Add(double.Parse(StrFreq, CultureInfo.InvariantCulture));
                                }
                                else if( bFoundHeader && bSectionModerate  != false)
                                {
                                    var StrFreq = strItem;

                                    Monitored.MonitoredFreqsMHz.Add(double.Parse(StrFreq, CultureInfo.InvariantCulture));
                                    Monitored.ModerateFreqsMHz.Add(double.Parse(StrFreq, CultureInfo.InvariantCulture));
                                }
                                else if( bFoundHeader && bSectionLenient   != false)
                                {
                                    var StrFreq = strItem;

                                    Monitored.MonitoredFreqsMHz.Add(double.Parse(StrFreq, CultureInfo.InvariantCulture));
                                    Monitored.LenientFreqsMHz.Add(double.Parse(StrFreq, CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    // A value before the header, or after the header but before
                                    // any section marker, is refused. The lists keep whatever was
                                    // added before it, and the panel, chart and rows are not
                                    // updated.
                                    string strMessage = string.Format("{0} is not a valid Smart Frequency Set file...",strFilePathname);
                                    Support.MyMessageBox("INVALID SMART FREQUENCY SET", strMessage, 500, 800);
                                    return;
                                }

                                // Checked after each add, so the import stops once the combined
                                // count goes past MAX_MONITORED_ITEMS - 10, with that one extra
                                // value already in the lists. Duplicates count toward the limit
                                // because none are removed.
                                if(Monitored.MonitoredFreqsMHz.Count > Monitored.MAX_MONITORED_ITEMS - 10)
                                {
                                    string strMessage = "The imported Smart Frequency Set is too large...               ";
                                    Support.MyMessageBox("INVALID SMART FREQUENCY SET", strMessage, 500, 800);
                                    return;
                                }
                            }
                        }
                    }
                }

                // Reached after a full read, or when the picked path did not exist. Every refusal
                // above returns before this point.
                ControlPanel0 controlPanel = (ControlPanel0) MainViewModel._ourControlPanel;
                controlPanel.UpdateControlPanelLabels();
                // SetGenLock(true) runs only on this path, after the labels are refreshed.
                controlPanel.SetGenLock(true);
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
                return;
            }

            // These steps sit outside the try, so an exception from the chart, row or dialog steps
            // is not reported by this method's catch and instead faults the returned task.
            SpectrumChart.ShowEmpty(SpectrumAnalysisView.OurSpectrumChart, true);
            // PopulateRows receives the three stringency flags from Settings and runs after the
            // lists have been refilled.
            MonitoredItem.PopulateRows(Settings.IsStrictestChecked, Settings.IsModerateChecked, Settings.IsLenientChecked, true);

            var strListMessage = "";
            // The message starts empty and ComposeFrequencySetMessage appends all three sections.
            // Unlike the other imports, this dialog is awaited.
            ComposeFrequencySetMessage(ref strListMessage);
            await DisplaySmartFrequencySet(strListMessage);
        }

        /// <summary>
        /// Replaces the channel band pairs with one lower-upper pair per line, written as two
        /// numbers joined by a hyphen. Filtering and the size and length limits match
        /// ImportReservedFrequencies. A line that does not split into exactly two parts stops the
        /// import and keeps the pairs read so far.
        /// </summary>
        public static async Task ImportChannelBands()
        {
            try
            {
                var filters = new List<FileDialogFilter>()
                {
                    new FileDialogFilter() 
                    {
                        Name       = "Channel Bands file", 
                        Extensions = new List<string>() { "csv" }
                    }
                };

                var dialog = new OpenFileDialog
                {
                    Title = "Import Channel Bands (*.csv)",
                    Directory = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), 
                    AllowMultiple = false, 
                    Filters       = filters
                };

                var result = await dialog.ShowAsync(AppData.m_MainWindow);
                if (result is null || !result.Any())
                {
                    return;
                }

                // Both lists are cleared together and appended in pairs, so index i of the lower
                // list always matches index i of the upper list. Cancelling the dialog keeps them.
                Intermod.ChannelBandsList_LowerFreqMHz.Clear();
                Intermod.ChannelBandsList_UpperFreqMHz.Clear();

                FileInfo fileInfo = null;
                string strFilePathname = result.First();
                if (File.Exists(strFilePathname))
                {
                    fileInfo = new FileInfo(strFilePathname);

                    if (!strFilePathname.Contains(".csv"))
                    {
                        string strMessage = string.Format("{0} is not a valid *.csv file...",strFilePathname);
                        Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                        return;
                    }

                    if (fileInfo.Length > MaxAllowedFileSizeBytes)
                    {
                        string strMessage = string.Format("{0} is not a valid Channel Bands file...",strFilePathname);
                        Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                        return;
                    }

                    using (var reader = new StreamReader(strFilePathname))
                    {
                        int iCounter_LineId = 0;

                        string strItem;
                        while ((strItem = await reader.ReadLineAsync()) != null)
                        {
                            // Semicolon, tab and empty lines are skipped before the 20-character
                            // limit is applied, so only data lines are measured.
                            if (!strItem.Contains(";") && !strItem.Contains("\t") && strItem.Length >= 1)
                            {
                                if(strItem.Length > MaxLineLength)
                                {
                                    string strMessage = string.Format("{0} is not a valid Channel Bands file...",strFilePathname);
                                    Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                                    return;
                                }

                                iCounter_LineId = iCounter_LineId + 1;

                                // Splitting on '-' gives two parts for 470.000-480.000 but three
                                // for a line with a minus sign on a value, such as -1-5, which is
                                // then refused. The lower and upper values are not compared, so a
                                // reversed pair is stored as given.
                                var Arrays = strItem.Split('-');
                                if(2 == Arrays.Count())
                                {
                                    // Both values are parsed before either is added, so a value that
                                    // does not parse leaves the two lists the same length.
                                    double dLower = double.Parse(Arrays[0], CultureInfo.InvariantCulture);
                                    double dUpper = double.Parse(Arrays[1], CultureInfo.InvariantCulture);
                                    Intermod.ChannelBandsList_LowerFreqMHz.Add(dLower);
                                    Intermod.ChannelBandsList_UpperFreqMHz.Add(dUpper);
                                }
                                else
                                {
                                    string strMessage = string.Format("{0} is not a valid Channel Bands file...",strFilePathname);
                                    Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                                    return;
                                }
                            }
                        }
                    }
                }

                ((ControlPanel0) MainViewModel._ourControlPanel).UpdateControlPanelLabels();
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
                return;
            }
          
            // This second try covers building and showing the list, so a failure there is reported
            // separately from a failure while reading.
            try
            {
                var strMessage = "";
                int iNItems = Intermod.ChannelBandsList_LowerFreqMHz.Count;
                for(int i = 0; i < iNItems; ++ i)
                {
                    // Numbering starts at 0 here, so the first pair shows as [0] 470.000-480.000
                    // MHz. The index i reads both lists, which relies on their equal length.
                    var strLine = string.Format("[{0}] {1}-{2} MHz", i, Intermod.ChannelBandsList_LowerFreqMHz[i].ToString("#.000"), Intermod.ChannelBandsList_UpperFreqMHz[i].ToString("#.000"));
                    strMessage += strLine + Environment.NewLine;
                }

                DisplayImportedCsvFile("Channel Bands", strMessage);
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
            }
        }

        /// <summary>
        /// Same steps as ImportChannelBands, applied to the lockout band lists. Its final list
        /// building is outside any try, so an error there is not reported by this method's catch.
        /// </summary>
        public static async Task ImportLockoutBands()
        {
            try
            {
                var filters = new List<FileDialogFilter>()
                {
                    new FileDialogFilter() 
                    {
                        Name       = "Lockout Bands file", 
                        Extensions = new List<string>() { "csv" }
                    }
                };

                var dialog = new OpenFileDialog
                {
                    Title = "Import Lockout Bands (*.csv)",
                    Directory = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), 
                    AllowMultiple = false, 
                    Filters       = filters
                };

                var result = await dialog.ShowAsync(AppData.m_MainWindow);
                if (result is null || !result.Any())
                {
                    return;
                }

                // Both lists are cleared together and appended in pairs, so index i of the lower
                // list always matches index i of the upper list. Cancelling the dialog keeps them.
                Intermod.LockoutBandsList_LowerFreqMHz.Clear();
                Intermod.LockoutBandsList_UpperFreqMHz.Clear();

                FileInfo fileInfo = null;
                string strFilePathname = result.First();
                if (File.Exists(strFilePathname))
                {
                    fileInfo = new FileInfo(strFilePathname);

                    if (!strFilePathname.Contains(".csv"))
                    {
                        string strMessage = string.Format("{0} is not a valid *.csv file...",strFilePathname);
                        Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                        return;
                    }

                    if (fileInfo.Length > MaxAllowedFileSizeBytes)
                    {
                        string strMessage = string.Format("{0} is not a valid Lockout Bands file...",strFilePathname);
                        Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                        return;
                    }

                    using (var reader = new StreamReader(strFilePathname))
                    {
                        int iCounter_LineId = 0;

                        string strItem;
                        while ((strItem = await reader.ReadLineAsync()) != null)
                        {
                            if (!strItem.Contains(";") && !strItem.Contains("\t") && strItem.Length >= 1)
                            {
                                if(strItem.Length > MaxLineLength)
                                {
                                    string strMessage = string.Format("{0} is not a valid Lockout Bands file...",strFilePathname);
                                    Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                                    return;
                                }

                                iCounter_LineId = iCounter_LineId + 1;

                                // Exactly two parts are required. For example, 606.000-614.000
                                // gives a lower value of 606 MHz and an upper value of 614 MHz.
                                var Arrays = strItem.Split('-');
                                if(2 == Arrays.Count())
                                {
                                    // Both values are parsed before either is added, so a value that
                                    // does not parse leaves the two lists the same length.
                                    double dLower = double.Parse(Arrays[0], CultureInfo.InvariantCulture);
                                    double dUpper = double.Parse(Arrays[1], CultureInfo.InvariantCulture);
                                    Intermod.LockoutBandsList_LowerFreqMHz.Add(dLower);
                                    Intermod.LockoutBandsList_UpperFreqMHz.Add(dUpper);
                                }
                                else
                                {
                                    string strMessage = string.Format("{0} is not a valid Lockout Bands file...",strFilePathname);
                                    Support.MyMessageBox("INVALID CSV FILE", strMessage, 500, 800);
                                    return;
                                }
                            }
                        }
                    }
                }

                ((ControlPanel0) MainViewModel._ourControlPanel).UpdateControlPanelLabels();
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
                return;
            }

            // Numbered from 0 like the channel bands and shown with the same #.000 format.
            var strListMessage = "";
            int iNItems = Intermod.LockoutBandsList_LowerFreqMHz.Count;
            for(int i = 0; i < iNItems; ++ i)
            {
                var strLine = string.Format("[{0}] {1}-{2} MHz", i, Intermod.LockoutBandsList_LowerFreqMHz[i].ToString("#.000"), Intermod.LockoutBandsList_UpperFreqMHz[i].ToString("#.000"));
                strListMessage += strLine + Environment.NewLine;
            }

            DisplayImportedCsvFile("Lockout Bands", strListMessage);
        }

        /// <summary>
        /// Writes the current Smart Frequency Set in the layout ImportFrequencySet reads: a header
        /// marker, then, for each non-empty stringency list, a marker followed by one value per
        /// line. Markers carry a leading ';', so a reader that skips ';' lines sees only values,
        /// while ImportFrequencySet still matches them with Contains.
        /// </summary>
        public static async Task ExportFrequencySet()
        {
            try
            {
                var filters = new List<FileDialogFilter>()
                {
                    new FileDialogFilter() 
                    {
                        Name       = "Smart Frequency Set file", 
                        Extensions = new List<string>() { "csv" }
                    }
                };

                var dialog = new SaveFileDialog
                {
                    Title = "Export Smart Frequency Set (*.csv)",
                    Directory = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), 
                    Filters   = filters
                };

                var result = await dialog.ShowAsync(AppData.m_MainWindow);
                // SaveFileDialog returns a single path, or null when cancelled, in which case
                // nothing is written.
                if (result is null)
                {
                    return;
                }

                // The thread's culture is replaced by a copy whose decimal separator is '.', so
                // the values below are written with dots in any region. The change stays on the
                // thread after the method returns, so later formatting on it also uses '.'.
                CultureInfo standardCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();  // u can also change any culture
                standardCulture.NumberFormat.NumberDecimalSeparator = ".";
                Thread.CurrentThread.CurrentCulture = standardCulture;

                var strNumberSeparator = standardCulture.NumberFormat.NumberDecimalSeparator;
                if(strNumberSeparator != ".")
                {
                    var strMessage = "Regional Settings are incorrect for reading CSV files.  The current setting uses commas (,) instead of dots (.) for the frequency values.  Please refer to this link for additional information:\nhttp://vendor.example/faqs/region-decimal/";
                    Support.MyMessageBox("ERROR: DECIMAL SEPARATOR", strMessage, 500, 800);
                    return;
                }

                var strFilePathname = result;

                // An existing file is deleted first, so the append-mode writer below always starts
                // from an empty file.
                if (File.Exists(strFilePathname))
                {
                    File.Delete(strFilePathname);
                }

                using (StreamWriter outputFile = new StreamWriter(strFilePathname, true))
                {
                    // The header is written even when all three lists are empty, so such a file
                    // imports as an empty set instead of being refused.
                    outputFile.WriteLine(";[Smart_Frequency_Set]");
                    // Sections with no values are left out entirely, and on import a missing
                    // section simply adds nothing.
                    if(Monitored.StrictestFreqsMHz.Count > 0)
                    {
                        outputFile.WriteLine(";[Strictest_Stringency]");
                        foreach(var dFreq in Monitored.StrictestFreqsMHz)
                        {
                            // Format 0.000 keeps a leading zero and three decimals, so 0.5 is
                            // written as 0.500 and 470.1 as 470.100. Any further decimals are
                            // rounded away.
                            outputFile.WriteLine(string.Format("{0}",dFreq.ToString("0.000")));
                        }
                    }

                    if(Monitored.ModerateFreqsMHz.Count > 0)
                    {
                        outputFile.WriteLine(";[Moderate_Stringency]");
                        foreach(var dFreq in Monitored.ModerateFreqsMHz)
                        {
                            outputFile.WriteLine(string.Format("{0}",dFreq.ToString("0.000")));
                        }
                    }

                    if(Monitored.LenientFreqsMHz.Count > 0)
                    {
                        outputFile.WriteLine(";[Lenient_Stringency]");
                        foreach(var dFreq in Monitored.LenientFreqsMHz)
                        {
                            outputFile.WriteLine(string.Format("{0}",dFreq.ToString("0.000")));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
            }
        }

        /// <summary>
        /// Saves either the live trace or the max-hold trace as rows of MHz,dBm. Values are copied
        /// into fixed arrays, with frequencies converted to whole hertz and amplitudes truncated to
        /// integers, and CsvFile_IAS_WriteSpectrumTrace then writes the file.
        /// </summary>
        public static async Task ExportSpectrumTrace(bool bExportMaxhold)
        {
            try
            {
                var filters = new List<FileDialogFilter>()
                {
                    new FileDialogFilter() 
                    {
                        Name       = "Spectrum Trace file", 
                        Extensions = new List<string>() { "csv" }
                    }
                };

                var dialog = new SaveFileDialog
                {
                    Title = "Export Spectrum Trace (*.csv)",
                    Directory = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), 
                    Filters   = filters, 
                    DefaultExtension = "csv"
                };

                var result = await dialog.ShowAsync(AppData.m_MainWindow);
                if (result is null)
                {
                    return;
                }

                CultureInfo standardCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();  // u can also change any culture
                standardCulture.NumberFormat.NumberDecimalSeparator = ".";
                Thread.CurrentThread.CurrentCulture = standardCulture;

                var strNumberSeparator = standardCulture.NumberFormat.NumberDecimalSeparator;
                if(strNumberSeparator != ".")
                {
                    var strMessage = "Regional Settings are incorrect for reading CSV files.  The current setting uses commas (,) instead of dots (.) for the frequency values.  Please refer to this link for additional information:\nhttp://vendor.example/faqs/region-decimal/";
                    Support.MyMessageBox("ERROR: DECIMAL SEPARATOR", strMessage, 500, 800);
                    return;
                }

                // The 112-point minimum is tested against the live trace frequencies even when the
                // max-hold trace is chosen.
                if(Chart.TraceFrequenciesMHz.Count < 112)
                {
                    var strMessage = "The last spectrum trace is not valid.  It is necessary to acquire at least one spectrum trace before attempting to export a spectrum trace as a *.csv file.";
                    Support.MyMessageBox("ERROR: INVALID SPECTRUM TRACE", strMessage, 500, 800);
                    return;
                }

                // The arrays hold at most 14000 points. A longer trace makes an index step below
                // throw, and the catch reports it after the old file has already been deleted.
                long[] ai64FrequencyValuesHz = new long[14000];
                int[]  aiAmplitudeValues_dBm = new int [14000];
                double[] arrayFreqMHz        = new double[14000];

                var strFilePathname = result;

                if (File.Exists(strFilePathname))
                {
                    File.Delete(strFilePathname);
                }

                int iCounter = 0;

                // When bExportMaxhold is false the live trace is copied, and when it is true the
                // max-hold trace is copied.
                if(false == bExportMaxhold)
                {
                    foreach(var valueMHz in Chart.TraceFrequenciesMHz)
                    {
                        // Converting through decimal and then casting truncates toward zero, so
                        // 470.1234567 MHz becomes 470123456.7 and is stored as 470123456 Hz.
                        ai64FrequencyValuesHz[iCounter] = (long)(Convert.ToDecimal(valueMHz) * 1000000m);
                        iCounter ++;
                    }

                    iCounter = 0;
                    foreach(var Item in Chart.TraceAmplitudesDBM)
                    {
                        // The cast drops the fraction toward zero, so -85.7 dBm is stored as -85.
                        aiAmplitudeValues_dBm[iCounter] = (int) Convert.ToDecimal(Item);
                        iCounter ++;
                    }
                }
                else
                {
                    foreach(var valueMHz in Chart.MaxholdFrequenciesMHz)
                    {
                        ai64FrequencyValuesHz[iCounter] = (long)(Convert.ToDecimal(valueMHz) * 1000000m);
                        iCounter ++;
                    }

                    iCounter = 0;
                    foreach(var Item in Chart.MaxholdTraceAmplitudesDBM)
                    {
                        aiAmplitudeValues_dBm[iCounter] = (int) Convert.ToDecimal(Item);
                        iCounter ++;
                    }
                }

                // iCounter now holds the amplitude count, so that number, not the frequency count,
                // sets how many rows are written. The boolean result is not checked here.
                CsvFile_IAS_WriteSpectrumTrace(strFilePathname, 
                                               ai64FrequencyValuesHz, 
                                               aiAmplitudeValues_dBm, 
                                               iCounter);
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
            }
        }

        /// <summary>
        /// Divides by 1000000.0m in decimal, so whole hertz convert exactly: 470123456 becomes
        /// 470.123456.
        /// </summary>
        public static decimal ConvertHzToMHz(long i64FreqInHz)
        {
            return Convert.ToDecimal(i64FreqInHz) / 1000000.0m;
        }
        /// <summary>
        /// Writes one line per bucket, frequency in MHz then amplitude, for the first iNBuckets
        /// entries of both arrays, and returns true once the file is written. If writing fails, it
        /// reports the error through Support.MyException and returns false. The whole text is built
        /// in memory and written in a single call, which replaces any file already at that path.
        /// </summary>
        public static bool CsvFile_IAS_WriteSpectrumTrace(string  strCsvFilename, 
                                                          long [] ai64FrequencyValuesHz, 
                                                          int  [] aiAmplitudeValues_dBm,
                                                          int     iNBuckets)
        {
            // Sets the thread's decimal separator to '.' so the decimal MHz values are not written
            // with a comma, which would clash with the comma that separates the two fields.
            CultureInfo standardCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();  // u can also change any culture
            standardCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = standardCulture;

            string strNumberSeparator = standardCulture.NumberFormat.NumberDecimalSeparator;
            if(strNumberSeparator != ".")
            { 
                return false;
            }

            try
            {
                var csvData = new StringBuilder();
                string strLine = "";

                for(int iBucket = 0; iBucket < iNBuckets; ++iBucket)
                {
                    decimal dMHz = ConvertHzToMHz(ai64FrequencyValuesHz[iBucket]);

                    // For example, 470123456 Hz and -85 dBm give the row 470.123456,-85.
                    strLine = string.Format("{0},{1}",dMHz, aiAmplitudeValues_dBm[iBucket]);
                    csvData.AppendLine(strLine);
                }

                File.WriteAllText(strCsvFilename, csvData.ToString());
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(),  e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the set in a Yes/No box owned by the main window, limited to 500 wide and 400
        /// high. On Yes, it copies the same text to the main window's clipboard, preceded by a
        /// title line and a blank line. Nothing here is inside a try, so errors go to the awaiting
        /// caller.
        /// </summary>
        public static async Task DisplaySmartFrequencySet(string strMessage)
        {
            int iMaxWindowWidth  = 500;
            int iMaxWindowHeight = 800;

            var box = MessageBoxManager.GetMessageBoxStandardWindow(new MessageBoxStandardParams
            {
                ButtonDefinitions = ButtonEnum.YesNo,
                ContentTitle      = "Smart Frequency Set",
                ContentMessage    = "Smart Frequency Set  (Press 'Yes' to CopyToClipBoard')      " + Environment.NewLine + strMessage,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                CanResize = false,
                MaxWidth  = iMaxWindowWidth,
                MaxHeight = iMaxWindowHeight / 2,
                ShowInCenter = true,
                Topmost = true
            });

            var result = await box.ShowDialog(AppData.m_MainWindow);
            if(result == ButtonResult.Yes)
            {
                await AppData.m_MainWindow.Clipboard.SetTextAsync("Smart Frequency Set" + Environment.NewLine + Environment.NewLine + strMessage);
            }
        }

        /// <summary>
        /// Appends to the caller's string through ref, adding a heading and a numbered list for
        /// each of the three stringency lists. Each section restarts numbering at 1, and its
        /// heading is written even when the list is empty, so an empty set still yields three
        /// headings.
        /// </summary>
        public static void ComposeFrequencySetMessage(ref string strMessage)
        {
            int iCounter = 1;
            // Each heading is preceded by a line break, which separates the sections in the dialog
            // and in the clipboard text.
            strMessage += Environment.NewLine + "Strictest Stringency" + Environment.NewLine;
            foreach(var dFreq in Monitored.StrictestFreqsMHz)
            {
                var strLine = string.Format("[{0}] {1} MHz", iCounter++, dFreq.ToString("#.000"));
                strMessage += strLine + Environment.NewLine;
            }

            iCounter = 1;
            strMessage += Environment.NewLine + "Moderate Stringency" + Environment.NewLine;
            foreach(var dFreq in Monitored.ModerateFreqsMHz)
            {
                var strLine = string.Format("[{0}] {1} MHz", iCounter++, dFreq.ToString("#.000"));
                strMessage += strLine + Environment.NewLine;
            }

            iCounter = 1;
            strMessage += Environment.NewLine + "Lenient Stringency" + Environment.NewLine;
            foreach(var dFreq in Monitored.LenientFreqsMHz)
            {
                var strLine = string.Format("[{0}] {1} MHz", iCounter++, dFreq.ToString("#.000"));
                strMessage += strLine + Environment.NewLine;
            }
        }
    }
}
