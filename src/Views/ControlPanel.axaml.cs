/*
 * Code-behind for a control panel view. The constructor loads the markup, looks up its numeric and
 * label controls by name, and starts a shared static timer whose tick asks UpdateCharts to repaint
 * the panel. It also calls the tick handler once directly, so the first repaint happens without
 * waiting. One click handler serves every button and dispatches on the button's Name: one test
 * button fills the monitored-frequency collection with random data, another clears it, and the
 * start button checks for persisted registration files when online.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using MessageBox.Avalonia.Enums;
using OxyPlot.Series;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using AI = Avalonia.Interactivity;

namespace TouchstonePro.Views
{
    public partial class ControlPanel : UserControl
    {
        /// <summary>
        /// Process-wide flag: only the very first tick after startup, from any panel, shortens the
        /// timer interval; once cleared it is never set again.
        /// </summary>
        static bool s_IsFirstTime_DispatcherTimer = true;

        public ControlPanel()
        {
            this.InitializeComponent();

            // Publishes this instance through a static field, so MainViewModel holds whichever
            // panel was constructed last.
            ViewModels.MainViewModel._ourControlPanel = this;

            // The lookups must follow InitializeComponent, since the named controls exist only
            // after the markup has been loaded.
            _numStartFreq = this.FindControl<NumericUpDown>("NumStartFreq");
            _numStopFreq = this.FindControl<NumericUpDown>("NumStopFreq");
            _numThreshold = this.FindControl<NumericUpDown>("NumThreshold");

            _lblSerialNumber = this.FindControl<Label>("lblSerialNumber");
            _lblRadioModule = this.FindControl<Label>("lblRadioModule");
            _lblMinFreq = this.FindControl<Label>("lblMinFreq");
            _lblMaxFreq = this.FindControl<Label>("lblMaxFreq");

            // Stops the timer left by any earlier panel before replacing it, so that timer's Tick
            // no longer fires alongside the new one.
            _dispatcherTimer?.Stop();
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += DispatcherTimer_Tick;
            // The 10-second interval lasts only if the first-time flag is already cleared; for the
            // first panel, the direct tick call below switches it to 1 second before it ever
            // fires.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
            _dispatcherTimer.Start();

            // Force repaint immediately, don't wait on first event
            DispatcherTimer_Tick(_dispatcherTimer, new EventArgs());
        }

        private NumericUpDown? _numStartFreq { get; set; }
        private NumericUpDown? _numStopFreq { get; set; }
        private NumericUpDown? _numThreshold { get; set; }

        private Label? _lblSerialNumber { get; set; }
        private Label? _lblRadioModule { get; set; }
        private Label? _lblMinFreq { get; set; }
        private Label? _lblMaxFreq { get; set; }

        /// <summary>
        /// Static and shared by every panel, and each constructor stops and replaces it, so only the
        /// most recent timer ticks and the tick handler always adjusts it.
        /// </summary>
        private static DispatcherTimer? _dispatcherTimer { get; set; }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Static so the constructor can call it directly; sender and event args are ignored. It
        /// dereferences the shared timer, so a constructor must have run first.
        /// </summary>
        public static void DispatcherTimer_Tick(object? sender, EventArgs e)
        {
            if (s_IsFirstTime_DispatcherTimer)
            {
                s_IsFirstTime_DispatcherTimer = false;
                _dispatcherTimer!.Interval = new TimeSpan(0, 0, 1);
            }

            UpdateCharts.ControlPanelForceRepaint();
        }

        public async void btn_OnClick(object sender, AI.RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            Button? btnTest1 = this.Find<Button>("btnTest1");
            Button? btnTest2 = this.Find<Button>("btnTest2");

            // Dispatches on the Name set in the markup; any name not listed falls to the default
            // case.
            switch (btn.Name)
            {
                case "btnTest1":
                    {
                        ViewModels.MonitoredFrequenciesViewModel.MonitoredFrequencies.Clear();

                        // Generate a bunch of random frequency data with a "max hold"
                        System.Random r = new System.Random();
                        // Builds 20 random entries. For example, NextDouble returning 0.5 gives
                        // 0.5 × 130 + 470 = 535 MHz, and the overall range is 470 up to but not
                        // including 600 MHz.
                        int n = 0;
                        while (n < 20)
                        {
                            // Simulate setting frequency / increment value
                            double freqMhz = (r.NextDouble() * 130) + 470;
                            // Simulate maxholding
                            int amplitude = r.Next(-130, 0);
                            int markerSize = 4;
                            // pointValue is drawn from 100 to 999 and amplitude from -130 to -1,
                            // because Random.Next excludes its upper bound.
                            int pointValue = r.Next(100, 1000);

                            List<ScatterPoint> points_G = new List<ScatterPoint>();
                            List<ScatterPoint> points_R = new List<ScatterPoint>();
                            // Both series hold the same 50 points at y = 10, but the marker size
                            // alternates. Even indices show in green (size 4) and are hidden in
                            // red (size 0), and odd indices do the reverse, giving a row that
                            // alternates green and red.
                            for (int i = 0; i < 50; i++)
                            {
                                if (i % 2 == 0)
                                {
                                    points_G.Add(new ScatterPoint(i, 10, markerSize, pointValue));
                                    points_R.Add(new ScatterPoint(i, 10, 0, pointValue));
                                }
                                else
                                {
                                    points_G.Add(new ScatterPoint(i, 10, 0, pointValue));
                                    points_R.Add(new ScatterPoint(i, 10, markerSize, pointValue));
                                }
                            }

                            ViewModels.MonitoredFrequenciesViewModel.MonitoredFrequencies.Add(
                                new MonitoredFrequency()
                                {
                                    FrequencyMhz = freqMhz,
                                    AmplitudeDbm = amplitude,
                                    Series_AmplitudeGreen = points_G,
                                    Series_AmplitudeRed = points_R
                                });
                            n += 1;
                        }  // while n<20
                    } // case: btnTest1
                    break;

                case "btnTest2":
                    {
                        // Empties the collection that the first test button fills.
                        ViewModels.MonitoredFrequenciesViewModel.MonitoredFrequencies.Clear();
                    } // case: btnTest2
                    break;

                case "btnStart":
                    {
                        string estring;

                        // If it's not the TRIAL version then perhaps registration is needed
                        if (AppData.IsTrialVersion == false)
                        {
                            // Our S3 account
                            Avalonia.Common.Licensor.WhichAWSAccount whichAWSAccount = Avalonia.Common.Licensor.WhichAWSAccount.TOUCHSTONE;

                            // For persisted registration
                            bool canConnectToInternet = false;
                            bool canAccessS3 = false;

                            // S3 is probed only after the general connectivity check passes. If
                            // either check fails, the file check below is skipped and the click
                            // does nothing further.
                            if (Avalonia.Common.Licensor.CanConnectToInternet())
                            {
                                canConnectToInternet = true;

                                if (await Avalonia.Common.Licensor.CanAccessAmazonS3(AWS_S3: whichAWSAccount) == true)
                                {
                                    canAccessS3 = true;
                                }
                            }

                            // If we're online AND can access S3
                            if (canConnectToInternet == true &&
                                canAccessS3 == true)
                            {

                                //
                                // No "cached", "persisted" files?
                                //
                                if ((System.IO.File.Exists(path: AppData.Filename_LIC) == false) ||
                                    (System.IO.File.Exists(path: AppData.Filename_INFO) == false))
                                {
                                    // Raised when either of the two persisted files is absent. The
                                    // dialog is modal to the main window, and the return skips
                                    // setting e.Handled below.
                                    estring = string.Format(format: $"ERROR: Persisted registration files are missing.");
                                    await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(title: $"REGISTRATION ERROR", text: estring, @enum: ButtonEnum.Ok, icon: MessageBox.Avalonia.Enums.Icon.None, windowStartupLocation: WindowStartupLocation.CenterScreen).ShowDialog(owner: AppData.m_MainWindow!);
                                    return;
                                };
                            };
                        };
                    }; //case: btnStart
                    break;

                // These names are matched so they avoid the default caption change, and they reach
                // only the handled flag at the end.
                case "btnExit":
                    break;

                case "btnStop":
                    break;

                case "btn_Generate":
                    break;

                case "BtnTestClear":
                    break;

                case "btnShowFrequencySet":
                    break;

                case "btnShowChannelBands":
                    break;

                case "btnShowLockoutBands":
                    break;

                case "btnShowReservedFreqs":
                    break;

                case "BtnTestRFE":
                    break;

                case "BtnTestScan":
                    break;

                // Unlisted button names have their caption replaced with a message; the cast works
                // for any ContentControl sender, which includes Button.
                default:
                    ((ContentControl)sender).Content = "No clue which Button you are!";
                    break;
            } // switch

            // Marks the routed click as handled on every path except the early return in the start
            // case.
            e.Handled = true;
        }
    }
}
