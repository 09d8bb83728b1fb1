/*
 * Keeps an app-wide list of monitored frequencies, each with a frequency in MHz, a description, an
 * amplitude and chart series, and lets the user save that list to a JSON file or load it from one.
 * The collection is static, so every instance and the static reset, save and load methods work on
 * the same list. The constructor clears the list and refills it from a built-in table, with each
 * row given starting values. ModeStartStopMhz finds the sweep range from the lowest and highest
 * listed frequencies. Saving runs ResetHistory first, so the file holds reset amplitudes and
 * histories rather than live readings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using MessageBox.Avalonia.Enums;
using OxyPlot;
using OxyPlot.Series;
using Rfe.SpectrumAnalyzer;
using TouchstonePro.Models;
using TouchstonePro.Utilities;

namespace TouchstonePro.ViewModels;


public class MonitoredFrequenciesViewModel : INotifyPropertyChanged
    {
        
        /// <summary>
        /// Seed table that the constructor copies row by row into MonitoredFrequencies, as a
        /// frequency in MHz and a description. Some descriptions appear more than once, so a
        /// description cannot serve as a unique key.
        /// </summary>
        private static DefaultMonitoredFrequency[] _defaultMonitoredFrequencies = new DefaultMonitoredFrequency[]
                                                                                  { new DefaultMonitoredFrequency(470, "Alice Mix"),new DefaultMonitoredFrequency(480.8,"Bob Mix"),new DefaultMonitoredFrequency(470.55,"Carl Mix"),new DefaultMonitoredFrequency(504.15,"Dana Mix"),new DefaultMonitoredFrequency(568.95,"Evan Mix"),new DefaultMonitoredFrequency(471.2,"Bass"),new DefaultMonitoredFrequency(507.2,"Frank Electric"),new DefaultMonitoredFrequency(567.2,"Gina"),new DefaultMonitoredFrequency(470.15,"Carl Acoustic"),new DefaultMonitoredFrequency(518.4,"Bob Banjo"),new DefaultMonitoredFrequency(473.75,"Carl Mandolin"),new DefaultMonitoredFrequency(474.0,"Bob Acoustic"),new DefaultMonitoredFrequency(581.75,"Frank Acoustic"),new DefaultMonitoredFrequency(513.6,"Bob Electric"),new DefaultMonitoredFrequency(482.15,"Hank Mix"),new DefaultMonitoredFrequency(502.55,"Cue Mix"),new DefaultMonitoredFrequency(513.2,"Ivy Mix"),new DefaultMonitoredFrequency(582.15,"Tech Mix"),new DefaultMonitoredFrequency(506.0,"Jack Mix"),new DefaultMonitoredFrequency(481.35,"Gina Mix"),new DefaultMonitoredFrequency(514.4,"Kara Headset Spare"),new DefaultMonitoredFrequency(572.0,"Kara Handheld"),new DefaultMonitoredFrequency(579.2,"Ivy Vocal"),new DefaultMonitoredFrequency(474.8,"Bob Vocal"),new DefaultMonitoredFrequency(506.55,"Lena Vocal"),new DefaultMonitoredFrequency(571.35,"Kara Headset Spare"),new DefaultMonitoredFrequency(484.95,"Hank Vocal"),new DefaultMonitoredFrequency(503.6,"Kara Headset"),new DefaultMonitoredFrequency(567.75,"Spare L3"),new DefaultMonitoredFrequency(518.15,"Guest Headset"),new DefaultMonitoredFrequency(583.2,"..."),new DefaultMonitoredFrequency(572.4,"..."),new DefaultMonitoredFrequency(582.0,"..."),new DefaultMonitoredFrequency(474.95,"..."),new DefaultMonitoredFrequency(513.35,"..."),new DefaultMonitoredFrequency(568.55,"..."),new DefaultMonitoredFrequency(578.15,"..."),new DefaultMonitoredFrequency(570.95,"..."),new DefaultMonitoredFrequency(502.8,"..."),new DefaultMonitoredFrequency(486.0,"...")
                                                                                  };

        /// <summary>
        /// Number of columns in each amplitude history row; the blank template gets one point per
        /// column.
        /// </summary>
        public static int COLS_AMPLITUDES = 50;

        /// <summary>
        /// Blank-point template, rebuilt by every constructor call. Constructor rows share this
        /// list instance, while ResetHistory gives each row its own copy.
        /// </summary>
        public static List<ScatterPoint> points_Blank = new();
        
        /// <summary>
        /// Static and shared across instances; each new view model clears it and refills it with
        /// the defaults rather than appending to it.
        /// </summary>
        public static ObservableCollection<MonitoredFrequency> MonitoredFrequencies { get; } = new();


        /// <summary>
        /// Marked volatile so that a write made on one thread is seen by reads on other threads
        /// without a lock.
        /// </summary>
        private volatile bool _isScanning;

        /// <summary>
        /// Get and Set for the scanning state.
        /// </summary>
        public bool IsScanning
        {
            get { return _isScanning; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _isScanning = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name, so the IsScanning setter reports
        /// "IsScanning" without passing it.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     Create list by copying from <see cref="_defaultMonitoredFrequencies"/>.
        /// </summary>
        public MonitoredFrequenciesViewModel()
        {
            try
            {

                // Clearing first stops a second construction from doubling the list.
                MonitoredFrequencies.Clear();
                // One empty green list and one empty red list are shared by every channel built
                // below; UpdateCharts copies each row's lists before adding a dot, so they stay empty.
                List<ScatterPoint> points_G = new();
                List<ScatterPoint> points_R = new();
                // With COLS_AMPLITUDES at 50 this gives the points (0,10), (1,10) … (49,10).
                points_Blank = Enumerable.Range(0, COLS_AMPLITUDES).Select(x => new ScatterPoint(x, 10)).ToList();
                for (int i = 0, iLen = _defaultMonitoredFrequencies.Length; i < iLen; i++)
                {
                    // Every row starts at -130 dBm with a red brush, and all rows point to the
                    // same green, red and blank list instances.
                    MonitoredFrequencies.Add(new MonitoredFrequency()
                                             {
                                                 FrequencyMhz = _defaultMonitoredFrequencies[i].FrequencyMhz, Description = _defaultMonitoredFrequencies[i].Description,
                                                 AmplitudeDbm = -130,
                                                 ProgressColor = new SolidColorBrush(Colors.Red),
                                                 Series_AmplitudeGreen = points_G,
                                                 Series_AmplitudeRed = points_R,
                                                 Series_AmplitudeBlank = points_Blank,
                                             });

                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown here, the rows added so far stay in the list and
                // nothing is reported.
                return;
            }
            
        }

       
        /// <summary>
        /// Returns the lowest and highest frequency in MHz; with the default table that is 470 and
        /// 583.2. On an empty list, Min throws InvalidOperationException, and the catch returns the
        /// fixed range 470 to 600.
        /// </summary>
        public Tuple<double, double> ModeStartStopMhz()
        {
            try
            {
                double start = MonitoredFrequencies.Select(monFreq => monFreq.FrequencyMhz).Min();
                double stopMhz = MonitoredFrequencies.Select(monFreq => monFreq.FrequencyMhz).Max();
                return new(start, stopMhz);
            }
            catch (Exception ex)
            {
                return new (470, 600);
            }
            
        }

        public void OnSweepReceived(ref Sweep sweep, double startMhz, double stopMhz)
        {
        }

        /// <summary>
        /// Returns every row to -130 dBm with empty green and red series. One pair of empty lists
        /// is shared by all rows, and each row gets a fresh ToList copy of the blank template.
        /// </summary>
        public static void ResetHistory()
        {
            try
            {
                List<ScatterPoint> points_G = new();
                List<ScatterPoint> points_R = new();

                for (int i = 0, iLen = MonitoredFrequencies.Count; i < iLen; i++)
                {
                    MonitoredFrequencies[i].AmplitudeDbm = -130;
                    MonitoredFrequencies[i].Series_AmplitudeGreen = points_G;
                    MonitoredFrequencies[i].Series_AmplitudeRed = points_R;
                    MonitoredFrequencies[i].Series_AmplitudeBlank = points_Blank.ToList();
                }
            }
            catch(Exception ex)
            {
                // Errors are reported through Support.MyException with the file and line, not
                // rethrown.
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
            }
        }

        /// <summary>
        /// Shows a save dialog that opens in the user's Documents folder and writes the whole list
        /// as indented JSON.
        /// </summary>
        public static async Task SaveMonitoredFrequencies()
        {
            try
            {

            
            var filter = new FileDialogFilter()
                         {
                             Name = "Save Monitored Frequencies",
                             Extensions = new List<string>()
                                          {
                                              "json"
                                          }
                         };

            SaveFileDialog saveFile = new SaveFileDialog
                                      {
                                          Title = "Save Monitored Frequencies (*.json)", Directory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Filters = new List<FileDialogFilter>() { filter },
                                          DefaultExtension = "json"
                                      };

                var filePath = await saveFile.ShowAsync(AppData.m_MainWindow);

                // A null path means the dialog was cancelled, and nothing is written or reset.
                if (filePath == null) return;

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // Runs before serializing, so both the saved file and the in-memory list end up
                // with reset amplitudes and histories.
                ResetHistory();
                // Which fields appear in the file depends on the public properties of
                // MonitoredFrequency.
                var strData = JsonSerializer.Serialize(MonitoredFrequencies, new JsonSerializerOptions() { WriteIndented = true });
                File.WriteAllText(filePath, strData);
            }
            catch (Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
            }

        }

        /// <summary>
        /// Reads the chosen file into a temporary collection before touching MonitoredFrequencies,
        /// so a failure while reading leaves the current list unchanged. The shared list is cleared
        /// and refilled only after that step finishes.
        /// </summary>
        public static async Task LoadMonitoredFrequencies()
        {
            var filter = new FileDialogFilter()
                         {
                             Name = "Load Monitored Frequencies",
                             Extensions = new List<string>()
                                          {
                                              "json"
                                          }
                         };

            // Declared outside the try so the error message can name the file; it stays empty if
            // the failure happens before a path is chosen.
            string strFilePathname = "";
            try
            {

            
            OpenFileDialog openFile = new OpenFileDialog
                                      {
                                          Title = "Load Monitored Frequencies (*.json)", Directory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Filters = new List<FileDialogFilter>() { filter },
                                          AllowMultiple = false
                                      };

                var filePath = await openFile.ShowAsync(AppData.m_MainWindow);

                // ShowAsync returns an array of paths; null or an empty array means the user
                // cancelled.
                if (filePath == null || filePath.Length == 0) return;

                strFilePathname = filePath[0];

                // If the selected file no longer exists, the method ends with no change and no
                // message.
                if (File.Exists(strFilePathname))
                {
                    var fileInfo = new FileInfo(strFilePathname);
                    ObservableCollection<MonitoredFrequency> ocMonitoredFreqs = new ObservableCollection<MonitoredFrequency>();
                    foreach (var monFreq in LoadMonitoredFrequenciesFromFile(fileInfo))
                    {
                        ocMonitoredFreqs.Add(monFreq);
                    }
                    // Clears and refills the existing collection rather than replacing it, so
                    // anything bound to MonitoredFrequencies sees the change through its
                    // collection notifications.
                    MonitoredFrequencies.Clear();
                    foreach (var monFreq in ocMonitoredFreqs)
                    {
                        MonitoredFrequencies.Add(monFreq);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception in the load path, whatever its cause, produces the same
                // invalid-file message box.
                string strMessage = $"ERROR: {strFilePathname} is not a valid Monitored Frequencies file.";
                Support.MyMessageBox("INVALID MONITORED FREQUENCIES", strMessage);
            }
        }

        /// <summary>
        /// Writes the given collection to the file as indented JSON and reports any error through
        /// Support.MyException.
        /// </summary>
        private static void SaveMonitoredFrequenciesToFile(ObservableCollection<MonitoredFrequency> monitoredFreqs, FileInfo fileInfo)
        {
            try
            {
                string jsonString = JsonSerializer.Serialize(monitoredFreqs,
                    new JsonSerializerOptions()
                    {
                        WriteIndented = true
                    });
                File.WriteAllText(fileInfo.FullName, jsonString);
            }
            catch (Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
            }
        }


        /// <summary>
        /// Reads the whole file as text and deserializes it as a JSON array of MonitoredFrequency.
        /// It returns early for a null FileInfo or a file that does not exist.
        /// </summary>
        protected static ObservableCollection<MonitoredFrequency> LoadMonitoredFrequenciesFromFile(FileInfo fileInfo)
        {
            if (fileInfo == null || !fileInfo.Exists)
            {
                return (ObservableCollection<MonitoredFrequency>)Enumerable.Empty<MonitoredFrequency>();
            }

            try
            {
                // ReadAllText loads the full file into memory before parsing, and any I/O or JSON
                // error goes to the catch below.
                string jsonString = File.ReadAllText(fileInfo.FullName);
                return JsonSerializer.Deserialize<ObservableCollection<MonitoredFrequency>>(jsonString);
            }
            catch
            {
                return (ObservableCollection<MonitoredFrequency>)Enumerable.Empty<MonitoredFrequency>();
            }
        }

    }
