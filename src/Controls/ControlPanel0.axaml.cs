/*
 * Keeps the scan control panel in step with the shared models. It loads device limits and current
 * settings into the panel's inputs, checks and applies edits to the start/stop frequencies and the
 * threshold, and sends every panel button through one click handler that switches on the button's
 * name. When the start, stop or threshold box loses focus with a value that passes its checks, the
 * result goes into Models.Settings and OnGenerateFrequencySet runs. That method builds candidates
 * with a new IntermodCalculator, runs SmartImdFreeTxs.Calculate, and rebuilds the Models.Monitored
 * lists from the three ranked tiers. Starting or stopping a scan swaps the Start and Stop buttons
 * and locks or unlocks the rest of the panel through DisableUiDuringScan. While the gen-lock
 * checkbox is set, which is mirrored in Models.Settings.IsGenLockChecked, regeneration is skipped
 * and the Generate button ignores clicks.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TouchstonePro.Controls
{
    public partial class ControlPanel0 : UserControl
    {
        /// <summary>
        /// Holds the most recent result of SmartImdFreeTxs.Calculate. It is null until
        /// OnGenerateFrequencySet gets past its error checks once. ComposeFrequencySetMessage reads
        /// it directly, so generation must have succeeded before that method runs.
        /// </summary>
        private ImdSharp.SmartImdFreeTxs smartImdFreeTxs;
       
        public ControlPanel0()
        {
            // The XAML has to be loaded before the FindControl calls below, because the named
            // controls only exist after loading.
            InitializeComponent();

           // Registers this instance in a static slot so other code can reach the panel.
           // btn_OnClick uses this slot to look up "CtrlPnl0".
           TouchstonePro.ViewModels.MainViewModel._ourControlPanel = this;

            // FindControl returns null when no control has that name, and names are
            // case-sensitive. Each string must match its name in the XAML, or the first method
            // that touches the property will throw.
            _btnStart = this.FindControl<Button>("btnStart");
            _btnStop = this.FindControl<Button>("btnStop");
            _numStartFreq = this.FindControl<NumericUpDown>("NumStartFreq"); 
            _numStopFreq = this.FindControl<NumericUpDown>("NumStopFreq");
            _numThreshold = this.FindControl<NumericUpDown>("NumThreshold");
            _chkGenLock = this.FindControl<CheckBox>("chkGenLock");
            _btnGenerate = this.FindControl<Button>("btn_Generate");
            _btnShowFrequencySet = this.FindControl<Button>("btnShowFrequencySet");
            _btnShowReservedFreqs = this.FindControl<Button>("btnShowReservedFreqs");
            _btnShowChannelBands = this.FindControl<Button>("btnShowChannelBands");
            _btnShowLockoutBands = this.FindControl<Button>("btnShowLockoutBands");
            _lblCountFrequencySet = this.FindControl<Label>("lblCountFrequencySet");
            _lblCountReservedFreqs = this.FindControl<Label>("lblCountReservedFreqs");
            _lblCountChannelBands = this.FindControl<Label>("lblCountChannelBands");
            _lblCountLockoutBands = this.FindControl<Label>("lblCountLockoutBands");
            _lblSerialNumber = this.FindControl<Label>("lblSerialNumber");
            _lblRadioModule = this.FindControl<Label>("lblRadioModule");
            _lblMinFreq = this.FindControl<Label>("lblMinFreq");
            _lblMaxFreq = this.FindControl<Label>("lblMaxFreq");
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        // Private Member Data
        //

        private Button _btnStart { get; set; }
        /// <summary>
        /// These properties are set once in the constructor and never reassigned. The update,
        /// scan-lock, validation and lost-focus methods all read them.
        /// </summary>
        private Button _btnStop { get; set; }
        private NumericUpDown _numStartFreq { get; set; }
        private NumericUpDown _numStopFreq { get; set; }
        private NumericUpDown _numThreshold { get; set; }
        private CheckBox _chkGenLock { get; set; }
        private Button _btnGenerate { get; set; }
        private Button _btnShowFrequencySet { get; set; }
        private Button _btnShowReservedFreqs { get; set; }
        private Button _btnShowChannelBands { get; set; }
        private Button _btnShowLockoutBands { get; set; }
        private Label _lblCountFrequencySet { get; set; }
        private Label _lblCountReservedFreqs { get; set; }
        private Label _lblCountChannelBands { get; set; }
        private Label _lblCountLockoutBands { get; set; }
        private Label _lblSerialNumber { get; set; }
        private Label _lblRadioModule { get; set; }
        private Label _lblMinFreq { get; set; }
        private Label _lblMaxFreq { get; set; }

        //-------------------------------------------------------------
        // Public Member Functions
        //

        public void UpdateControlPanelUI()
        {
             // Copies the device description into the read-only labels. Call this after
             // Models.Device has been filled.
             _lblSerialNumber.Content = Models.Device.SerialNumber;
            _lblRadioModule.Content = Models.Device.RadioModule;
            _lblMinFreq.Content = Models.Device.MinFrequencyMHz;
            _lblMaxFreq.Content = Models.Device.MaxFrequencyMHz;

            // Each frequency box gets its value from the stored settings and its bounds from the
            // device limits, so the spinner cannot step outside the range the radio supports.
            _numStartFreq.Value = (decimal)Models.Settings.CurrentStartFreqMHz;
            _numStartFreq.Minimum = (decimal)Models.Device.MinFrequencyMHz;
            _numStartFreq.Maximum = (decimal)Models.Device.MaxFrequencyMHz;

            _numStopFreq.Value = (decimal)Models.Settings.CurrentStopFreqMHz;
            _numStopFreq.Minimum = (decimal)Models.Device.MinFrequencyMHz;
            _numStopFreq.Maximum = (decimal)Models.Device.MaxFrequencyMHz;

            // The threshold box gets a value but no bounds. Its range is checked only by
            // ValidateThreshold when the box loses focus.
            _numThreshold.Value = (decimal)Models.Settings.CurrentThresholdDBM;

            // The count labels are refreshed last, from the same shared lists that
            // OnGenerateFrequencySet fills.
            UpdateControlPanelLabels();
        }

        public void UpdateControlPanelLabels()
        {
            // The channel and lockout band counts come from the lists of lower edges. Each band
            // has one entry there, paired by index with its upper edge.
            _lblCountFrequencySet.Content = string.Format("Frequency Set: {0}", Models.Monitored.MonitoredFreqsMHz.Count);
            _lblCountReservedFreqs.Content = string.Format("Reserved Freqs: {0}", Models.Intermod.ReservedFrequenciesList_FrequenciesMHz.Count);
            _lblCountChannelBands.Content = string.Format("Channel Bands: {0}", Models.Intermod.ChannelBandsList_LowerFreqMHz.Count);
            _lblCountLockoutBands.Content = string.Format("Lockout Bands: {0}", Models.Intermod.LockoutBandsList_LowerFreqMHz.Count);
        }

        public void DisableUiDuringScan(bool bDisable)
        {
            // Finds the menu bar by name in the main window. If the name is missing, mnu is null
            // and the first assignment below throws.
            NativeMenuBar mnu = Models.AppData.m_MainWindow.Find<NativeMenuBar>("mnuBar");

            // Only the three numeric boxes are actually disabled through IsEnabled. The menu, the
            // checkbox and the buttons stay enabled but are recolored and given IsHitTestVisible
            // false, so pointer clicks no longer reach them.
            if (bDisable) // disable UI
            {
                mnu.Foreground = Brushes.DarkGray;
                mnu.IsHitTestVisible = false;

                _numStartFreq.IsEnabled = false;
                _numStartFreq.BorderBrush = Brushes.DarkGray;

                _numStopFreq.IsEnabled = false;
                _numStopFreq.BorderBrush = Brushes.DarkGray;

                _numThreshold.IsEnabled = false;
                _numThreshold.BorderBrush = Brushes.DarkGray;

                _chkGenLock.Foreground = Brushes.DarkGray;
                _chkGenLock.IsHitTestVisible = false;

                // Both BorderBrush assignments run in order, so the border ends up White. The same
                // pattern repeats for each button below.
                _btnGenerate.BorderBrush = Brushes.DarkGray;
                _btnGenerate.Background = Brushes.Black;
                _btnGenerate.BorderBrush = Brushes.White;
                _btnGenerate.IsHitTestVisible = false;

                _btnShowFrequencySet.Foreground = Brushes.DarkGray;
                _btnShowFrequencySet.BorderBrush = Brushes.DarkGray;

                _btnShowFrequencySet.Background = Brushes.Black;
                _btnShowFrequencySet.BorderBrush = Brushes.White;
                _btnShowFrequencySet.IsHitTestVisible = false;

                _btnShowReservedFreqs.Foreground = Brushes.DarkGray;
                _btnShowReservedFreqs.BorderBrush = Brushes.DarkGray;

                _btnShowReservedFreqs.Background = Brushes.Black;
                _btnShowReservedFreqs.BorderBrush = Brushes.White;
                _btnShowReservedFreqs.IsHitTestVisible = false;

                _btnShowChannelBands.Foreground = Brushes.DarkGray;
                _btnShowChannelBands.BorderBrush = Brushes.DarkGray;

                _btnShowChannelBands.Background = Brushes.Black;
                _btnShowChannelBands.BorderBrush = Brushes.White;
                _btnShowChannelBands.IsHitTestVisible = false;

                _btnShowLockoutBands.Foreground = Brushes.DarkGray;
                _btnShowLockoutBands.BorderBrush = Brushes.DarkGray;

                _btnShowLockoutBands.Background = Brushes.Black;
                _btnShowLockoutBands.BorderBrush = Brushes.White;
                _btnShowLockoutBands.IsHitTestVisible = false;
            }
            else  // enable UI
            {
                // Restoring hit testing on the menu brings back pointer access to it. DodgerBlue
                // is the color used for the menu's enabled state.
                mnu.Foreground = Brushes.DodgerBlue;
                mnu.IsHitTestVisible = true;

                _numStartFreq.IsEnabled = true;
                _numStartFreq.BorderBrush = Brushes.White;

                _numStopFreq.IsEnabled = true;
                _numStopFreq.BorderBrush = Brushes.White;

                _numThreshold.IsEnabled = true;
                _numThreshold.BorderBrush = Brushes.White;

                _chkGenLock.Foreground = Brushes.White;
                _chkGenLock.IsHitTestVisible = true;

                // only enable when NOT locked...
                if (!Models.Settings.IsGenLockChecked)
                { 
                    // Uses the same enabled look as SetGenLock(false): a background of RGB
                    // 127,152,199 and a Transparent border from the later assignment. When the
                    // lock is set, Generate keeps the locked look.
                    _btnGenerate.BorderBrush = Brushes.White;
                    _btnGenerate.Background = new SolidColorBrush(Color.FromRgb(127, 152, 199));
                    _btnGenerate.BorderBrush = Brushes.Transparent;
                    _btnGenerate.IsHitTestVisible = true;
                }

                // The four Show buttons are re-enabled whatever the lock state, because they only
                // display the current lists.
                _btnShowFrequencySet.Foreground = Brushes.White;
                _btnShowFrequencySet.BorderBrush = Brushes.White;

                _btnShowFrequencySet.Background = new SolidColorBrush(Color.FromRgb(127, 152, 199));
                _btnShowFrequencySet.BorderBrush = Brushes.Transparent;
                _btnShowFrequencySet.IsHitTestVisible = true;

                _btnShowReservedFreqs.Foreground = Brushes.White;
                _btnShowReservedFreqs.BorderBrush = Brushes.White;

                _btnShowReservedFreqs.Background = new SolidColorBrush(Color.FromRgb(127, 152, 199));
                _btnShowReservedFreqs.BorderBrush = Brushes.Transparent;
                _btnShowReservedFreqs.IsHitTestVisible = true;

                _btnShowChannelBands.Foreground = Brushes.White;
                _btnShowChannelBands.BorderBrush = Brushes.White;

                _btnShowChannelBands.Background = new SolidColorBrush(Color.FromRgb(127, 152, 199));
                _btnShowChannelBands.BorderBrush = Brushes.Transparent;
                _btnShowChannelBands.IsHitTestVisible = true;

                _btnShowLockoutBands.Foreground = Brushes.White;
                _btnShowLockoutBands.BorderBrush = Brushes.White;

                _btnShowLockoutBands.Background = new SolidColorBrush(Color.FromRgb(127, 152, 199));
                _btnShowLockoutBands.BorderBrush = Brushes.Transparent;
                _btnShowLockoutBands.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// One handler serves every panel button and chooses its branch by btn.Name. It is async
        /// void, so exceptions thrown after an await are not seen by the caller. The caller also
        /// gets control back at the first await, before the handler has finished.
        /// </summary>
        public async void btn_OnClick(object sender, RoutedEventArgs e)
        {
            Window win = TouchstonePro.ViewModels.MainViewModel._ourMainWindow.Find<Window>("MainWin1");

            UserControl ctrlPanel = TouchstonePro.ViewModels.MainViewModel._ourControlPanel.Find<UserControl>("CtrlPnl0");
            UserControl lstBox = TouchstonePro.ViewModels.MainViewModel._ourMonitoredListBox.Find<UserControl>("MonList1");
            LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart lvCtrl = win.Find<LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart>("LvChart1");

            // sender must be a Button. Otherwise btn is null and the switch on btn.Name throws.
            Button? btn = sender as Button;
            Button? btnWaiting = this.Find<Button>("btnWaiting");
            Button? btnReady = this.Find<Button>("btnReady");
            Button? btnStart = this.Find<Button>("btnStart");
            Button? btnStop = this.Find<Button>("btnStop");
            Button? btnExit = this.Find<Button>("btnExit");

            // nothing is handled unless registered
            if (Models.AppData.RegistrationStatus != 1)
                return;

            // When registration status is not 1, the early return also skips setting e.Handled, so
            // the click goes on bubbling.
            switch (btn.Name)
            {
                case "btnExit":
                    // Closes every window through the support helper. Nothing else in this handler
                    // runs afterward except setting e.Handled.
                    TouchstonePro.Utilities.Support.CloseAllWindows();
                    break;


                // Trial builds go straight to the scan. Other builds check for internet and remote
                // access first. The registration-file check runs only when both succeed, so a
                // machine that is offline or has no access still starts the scan.
                case "btnStart":
                    {
                        // call a licenser method here to request registration status)
                        if( !Models.AppData.IsTrialVersion)
                        {
                            Avalonia.Common.Licensor.WhichAWSAccount acct = Avalonia.Common.Licensor.WhichAWSAccount.aws1266836;
                            bool bInternetOK = false;
                            bool bS3Access = false;

                            if( Avalonia.Common.Licensor.CanConnectToInternet( ) )
                            {
                                bInternetOK = true;
                                // Awaiting keeps the UI thread free while the remote check runs.
                                // The rest of the handler continues on the UI thread when the
                                // check completes.
                                bS3Access = await Avalonia.Common.Licensor.CanAccessAmazonS3( acct ); // `CanAccessAmazonS3 can take some time…`
                            }

                            if( bInternetOK )
                            {
                                if( bS3Access ) // do we have S3 access right now?
                                {
                                    // File.Exists returns false rather than throwing for a missing
                                    // file or an unusable path. A bad filename therefore counts as
                                    // a missing file.
                                    bool b1 = File.Exists(Models.AppData.Filename_LIC);
                                    bool b2 = File.Exists(Models.AppData.Filename_INFO);

                                    // need to check and be sure our two files are present...
                                    if ( !b1 || !b2 ) // seems odd since we must be registered to be running now...
                                    {
                                        string str = string.Format("ERROR: Persisted registration files are missing.");
                                        // Shows a modal error over the main window, then returns.
                                        // The scan does not start, the buttons keep their
                                        // visibility and the app state is unchanged.
                                        await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow("REGISTRATION ERROR", str).ShowDialog(Models.AppData.m_MainWindow);
                                        return;
                                    }
                                }
                            }
                        }

                        // we good...  straight into Scan...
                        DisableUiDuringScan(true);
                        // The panel is locked before OnStartScan runs. Start is then hidden and
                        // Stop shown in the same place, and the app state is marked IsRunning.
                        TouchstonePro.Utilities.Support.OnStartScan();
                        btn.IsVisible = false;
                        // btnStop was found by name at the top of the handler. If "btnStop" is not
                        // in the XAML, this line throws after the scan has already started.
                        btnStop.IsVisible = true;
                        Models.AppData.OurAppState = Models.AppState.IsRunning;
                        break;
                    }


                case "btnStop":
                    // Reverses the start path: the panel is unlocked first, then OnStopScan runs,
                    // then Stop is hidden and Start shown. No license check runs when stopping.
                    DisableUiDuringScan(false);
                    TouchstonePro.Utilities.Support.OnStopScan();
                    btn.IsVisible = false;
                    btnStart.IsVisible = true;
                    Models.AppData.OurAppState = Models.AppState.IsStopped;
                    break;


                case "btn_Generate":
                    try
                    {
                        // Exceptions from generation are reported through MyException along with
                        // file and line. DisplaySmartFrequencySet is async void, so anything it
                        // throws after its await does not come back here.
                        OnGenerateAndDisplayFrequencySet();
                    }
                    catch (Exception e2)
                    {
                        TouchstonePro.Utilities.Support.MyException(TouchstonePro.Utilities.Support.__FILE__(), TouchstonePro.Utilities.Support.__LINE__(), e2.Message);
                    }
                    break;


                // Builds the text fresh from the set on screen (computed or imported) on each click.
                case "btnShowFrequencySet":
                    {
                        try
                        {
                            string strMessage = "";
                            // Starts from an empty string, because the composed text is built
                            // through the ref parameter.
                            Utilities.Imports.ComposeFrequencySetMessage(ref strMessage);
                            DisplaySmartFrequencySet(strMessage);
                        }
                        catch (Exception e2)
                        {
                            TouchstonePro.Utilities.Support.MyException(TouchstonePro.Utilities.Support.__FILE__(), TouchstonePro.Utilities.Support.__LINE__(), e2.Message);
                        }
                    }
                    break;


                case "btnShowReservedFreqs":
                    {
                        try
                        {
                            string strContent = "";
                            // Reserved entries are numbered from 1. Format "#.000" always gives
                            // three decimals but no leading zero, so 470.125 shows as "470.125"
                            // and 0.5 shows as ".500".
                            int count = 1;
                            foreach (double freq in Models.Intermod.ReservedFrequenciesList_FrequenciesMHz)
                            {
                                string str;
                                str = string.Format("[{0}] {1} MHz", count++, freq.ToString("#.000"));
                                strContent += str;
                                strContent += System.Environment.NewLine;
                            }
                            // An empty list shows the dialog with empty content rather than
                            // skipping it.
                            TouchstonePro.Utilities.Imports.DisplayImportedCsvFile("Reserved Frequencies", strContent);
                        }
                        catch (Exception e2)
                        {
                            TouchstonePro.Utilities.Support.MyException(TouchstonePro.Utilities.Support.__FILE__(), TouchstonePro.Utilities.Support.__LINE__(), e2.Message);
                        }
                    }
                    break;


                case "btnShowChannelBands":
                    {
                        try
                        {
                            string strContent = "";

                            // Bands are numbered from 0, unlike reserved frequencies, which start
                            // at 1. The upper-edge list is read at the same index, so it needs at
                            // least as many entries as the lower list. If it has fewer, the
                            // ArgumentOutOfRangeException is caught below and reported.
                            int cnt = Models.Intermod.ChannelBandsList_LowerFreqMHz.Count;
                            for (int i = 0; i < cnt; i++)
                            {
                                string str;
                                str = string.Format("[{0}] {1}-{2} MHz",
                                    i,
                                    Models.Intermod.ChannelBandsList_LowerFreqMHz[i].ToString("#.000"),
                                    Models.Intermod.ChannelBandsList_UpperFreqMHz[i].ToString("#.000"));
                                strContent += str;
                                strContent += System.Environment.NewLine;
                            }
                            TouchstonePro.Utilities.Imports.DisplayImportedCsvFile("Channel Bands", strContent);
                        }
                        catch (Exception e2)
                        {
                            TouchstonePro.Utilities.Support.MyException(TouchstonePro.Utilities.Support.__FILE__(), TouchstonePro.Utilities.Support.__LINE__(), e2.Message);
                        }
                    }
                    break;


                case "btnShowLockoutBands":
                    {
                        try
                        {
                            string strContent = "";

                            // Works the same way as channel bands: numbered from 0, with lower and
                            // upper edges read from two lists that share an index.
                            int cnt = Models.Intermod.LockoutBandsList_LowerFreqMHz.Count;
                            for (int i = 0; i < cnt; i++)
                            {
                                string str;
                                str = string.Format("[{0}] {1}-{2} MHz",
                                    i,
                                    Models.Intermod.LockoutBandsList_LowerFreqMHz[i].ToString("#.000"),
                                    Models.Intermod.LockoutBandsList_UpperFreqMHz[i].ToString("#.000"));
                                strContent += str;
                                strContent += System.Environment.NewLine;
                            }
                            TouchstonePro.Utilities.Imports.DisplayImportedCsvFile("Lockout Bands", strContent);
                        }
                        catch (Exception e2)
                        {
                            TouchstonePro.Utilities.Support.MyException(TouchstonePro.Utilities.Support.__FILE__(), TouchstonePro.Utilities.Support.__LINE__(), e2.Message);
                        }
                    }
                    break;


                case "BtnTestRFE":
                    // The three test buttons pass straight to their handlers, with no scan-state
                    // or lock checks.
                    TouchstonePro.Utilities.Support.OnTestRFE();
                    break;


                case "BtnTestScan":
                    TouchstonePro.Utilities.Support.OnTestDemoScan();
                    break;


                case "BtnTestClear":
                    // Clears the chart and the monitored rows without regenerating the frequency
                    // set.
                    OnTestClear();
                    break;


                default:
                    // A button whose name matches no case gets this text as its content. The click
                    // is still marked handled.
                    btn.Content = "No clue which Button you are!";
                    break;

            }
            
            // flag event has been handled - prevent prop from bubbling up
            e.Handled = true;
        }

        /// <summary>
        /// Checks each edge against the device limits, inclusive at both ends, and nothing else.
        /// Start below stop and the span limits are left to the lost-focus handlers. An emptied
        /// box gets back the last accepted value first.
        /// </summary>
        private bool ValidateStartStopFrequencies()
        {
            // When the app is exiting, the method reports failure. Both lost-focus handlers shown
            // here check the flag themselves before calling.
            if( Models.AppData.IsAppExiting == true)
                return false;

            // Refilling an emptied box happens before the range check, so even when the check
            // fails the box shows the stored value instead of staying blank.
            _numStartFreq.Value ??= (decimal)Models.Settings.CurrentStartFreqMHz;
            _numStopFreq.Value ??= (decimal)Models.Settings.CurrentStopFreqMHz;

            // The comparisons below run in double. The NumericUpDown values are decimal.
            double startfreq = (double)_numStartFreq.Value;
            double stopfreq = (double)_numStopFreq.Value;

            // don't allow top go beyond radio limits           
            if( startfreq > Models.Device.MaxFrequencyMHz )
                return false;

            // With device limits of 100 and 500 MHz, a start of 99.9 fails here and a start of
            // exactly 100 passes.
            if (startfreq < Models.Device.MinFrequencyMHz)
                return false;


            if (stopfreq > Models.Device.MaxFrequencyMHz)
                return false;

            if (stopfreq < Models.Device.MinFrequencyMHz)
                return false;


            // Start above stop still passes. The span logic in the lost-focus handlers treats it
            // as a negative span, which falls into the too-small branch.
            return true;
        }

        /// <summary>
        /// The range is inclusive at both ends. Only a valid value is stored in settings. A
        /// rejected one stays in the box, with no message and no regeneration. An emptied box gets
        /// back the last accepted value.
        /// </summary>
        private bool ValidateThreshold()
        {
            if (Models.AppData.IsAppExiting == true)
                return false;

            // Puts the stored threshold back in the box if it was emptied, then reads the value as
            // double.
            _numThreshold.Value ??= (decimal)Models.Settings.CurrentThresholdDBM;
            double threshold = (double)_numThreshold.Value;

            // With limits of -100 and -20 dBm, -20 is accepted and stored, while -19.5 leaves the
            // settings unchanged.
            if (threshold >= Models.Settings.MinThresholdDBM && threshold <= Models.Settings.MaxThresholdDBM)
            {
                Models.Settings.CurrentThresholdDBM = threshold;
                return true;
            }
            return false;
        }


        public void ErrorMessage_InvalidSettings()
        {
            // Puts both frequency boxes back to the stored settings before the message appears, so
            // any rejected value is gone from the box.
            _numStartFreq.Value = (decimal)Models.Settings.CurrentStartFreqMHz;
            _numStopFreq.Value = (decimal)Models.Settings.CurrentStopFreqMHz;

            string strLine0 = "";
            string strLine1 = "";

            // The two branches differ only in which maximum span the text reports, the low- or
            // high-resolution device limit. The frequency range sentence is the same in both.
            if (Models.Settings.CurrentResolutionMode == ResolutionMode.LowRes)
            {
                strLine0 = string.Format("The supported frequency range is: {0} MHz through {1} MHz.", Models.Device.MinFrequencyMHz, Models.Device.MaxFrequencyMHz);
                strLine1 = string.Format("Also, due to intermodulation analysis, the minimum and maximum spans are limited to {0} MHz and {1} MHz, respectively.", Models.Device.MinSpanMHz, Models.Device.MaxSpanMHz_LoRes);
            }
            else
            {
                strLine0 = string.Format("The supported frequency range is: {0} MHz through {1} MHz.", Models.Device.MinFrequencyMHz, Models.Device.MaxFrequencyMHz);
                strLine1 = string.Format("Also, due to intermodulation analysis, the minimum and maximum spans are limited to {0} MHz and {1} MHz, respectively.", Models.Device.MinSpanMHz, Models.Device.MaxSpanMHz_HiRes);
            }

            string strNewline = System.Environment.NewLine;

            // Two newlines put a blank line between the range sentence and the span sentence.
            string strMessage = string.Format("{0}{1}{2}{3}",
                strLine0, strNewline, strNewline, strLine1);

            // The width and height passed here are the same values DisplaySmartFrequencySet uses
            // for its dialog.
            TouchstonePro.Utilities.Support.MyMessageBox("INVALID Start/Stop Inputs", strMessage, 500, 800);
        }


        /// <summary>
        /// Runs when the start box loses focus. If the range check fails, the boxes are reverted
        /// and the method returns. Otherwise start is treated as fixed and stop is moved to fit the
        /// span limits. In every case that gets past the check, the chart, the frequency set, the
        /// monitored rows and the autoscale are reset.
        /// </summary>
        private void StartFreq_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (Models.AppData.IsAppExiting == true)
                return;

            if (!ValidateStartStopFrequencies()) // catches out of range values
            {
                ErrorMessage_InvalidSettings();
                return;
            }


            // compute new Span based on which side of band the user changed: (1) Start or (2) End frequency
            double start, stop;
            start = (double)_numStartFreq.Value;
            stop = (double)_numStopFreq.Value;

            // A negative span, with start above stop, counts as smaller than the minimum span and
            // goes through the first branch.
            double span = stop - start;

            double maxspan;

            // The maximum span depends on the resolution mode. The minimum span is the same for
            // both modes.
            if (Models.Settings.CurrentResolutionMode == ResolutionMode.LowRes)
                maxspan = Models.Device.MaxSpanMHz_LoRes;
            else
                maxspan = Models.Device.MaxSpanMHz_HiRes;


            // need check that setting a new start frequency leaves us bounded by device limits.
            // possible for users to set new top end before final bottom end of band

            if (span < Models.Device.MinSpanMHz)
            {
                // Stop becomes start plus the minimum span, but only if that lands strictly below
                // the device maximum. For example, with a minimum span of 1 and a maximum of 500,
                // a start of 499.5 stores nothing. The boxes then go back to the previous
                // settings, yet the reset steps below still run.
                if (start + Models.Device.MinSpanMHz < Models.Device.MaxFrequencyMHz )
                {
                    Models.Settings.CurrentStartFreqMHz = (double)_numStartFreq.Value;
                    Models.Settings.CurrentStopFreqMHz = (double)_numStartFreq.Value + Models.Device.MinSpanMHz;
                }
            }
            else if (span > maxspan)
            {
                // Stop is pulled down to start plus maxspan. With start 100, stop 200 and maxspan
                // 50, stop becomes 150. No device-limit check is made on the new stop.
                Models.Settings.CurrentStartFreqMHz = (double)_numStartFreq.Value;
                Models.Settings.CurrentStopFreqMHz = (double)_numStartFreq.Value + maxspan;
            }
            else
            {
                // When the span is within limits, both edges are stored exactly as entered.
                Models.Settings.CurrentStartFreqMHz = (double)_numStartFreq.Value;
                Models.Settings.CurrentStopFreqMHz = (double)_numStopFreq.Value;
            }
            
            // update start and stop UI
            _numStartFreq.Value = (decimal)Models.Settings.CurrentStartFreqMHz;
            // Writing the stored values back shows any adjustment, or the revert from the first
            // branch, in the boxes.
            _numStopFreq.Value = (decimal)Models.Settings.CurrentStopFreqMHz;

            // no matter what -- the user needs to see a new Spectrum Analyzer and will have a new Smart Frequency Set

            // clear chart info so we see empty chart
            Models.Chart.TraceFrequenciesMHz.Clear();
            // The frequency and amplitude traces are cleared together so their lengths stay equal
            // before ShowEmpty draws the empty chart.
            Models.Chart.TraceAmplitudesDBM.Clear();

            // Does nothing while gen-lock is set. The old set then stays in place while the chart
            // and rows are still reset.
            OnGenerateFrequencySet();

            // The empty chart is drawn after the set is regenerated, so it uses the rebuilt
            // Models.Monitored lists.
            TouchstonePro.Utilities.SpectrumChart.ShowEmpty( Views.SpectrumAnalysisView.OurSpectrumChart);

            // clear Monitored Item grid and cache without touching new frequency set - due to change in Start/Stop
            MonitoredItem.PopulateRows(Models.Settings.IsStrictestChecked, Models.Settings.IsModerateChecked, Models.Settings.IsLenientChecked, true);

            // must clear this so scale is recalculated on first incoming message
            Models.Subscan.Autoscale_MinY =  Models.Subscan.Defaultscale_MinY;
            // Putting the Y scale back to its defaults makes the first incoming scan message set a
            // new scale.
            Models.Subscan.Autoscale_MaxY = Models.Subscan.Defaultscale_MaxY;
        }

        /// <summary>
        /// Mirror of StartFreq_OnLostFocus. Here stop is treated as fixed and start is moved to fit
        /// the span limits. The same reset steps follow.
        /// </summary>
        private void StopFreq_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (Models.AppData.IsAppExiting == true)
                return;

            if (! ValidateStartStopFrequencies() ) // catches out of range values
            {
                ErrorMessage_InvalidSettings();
                return;
            }

            // compute new Span based on which side of band the user changed: (1) Start or (2) End frequency
            double start, stop;
            start = (double)_numStartFreq.Value;
            stop = (double)_numStopFreq.Value;

            double span = stop - start;

            double maxspan;

            if (Models.Settings.CurrentResolutionMode == ResolutionMode.LowRes)
                maxspan = Models.Device.MaxSpanMHz_LoRes;
            else
                maxspan = Models.Device.MaxSpanMHz_HiRes;

            // need check that setting a new start frequency leaves us bounded by device limits.
            // possible for users to set new top end before final bottom end of band

            if (span < Models.Device.MinSpanMHz)
            {
                // This mirrors the start handler. A too-small span pulls start down to stop minus
                // the minimum span only if that stays above the device minimum.
                // Otherwise nothing is stored, and the boxes revert below.
                if (stop - Models.Device.MinSpanMHz > Models.Device.MinFrequencyMHz)
                {
                    // Start becomes stop minus the minimum span. With stop 150 and a minimum span
                    // of 1, start is 149, provided 149 is above the device minimum.
                    Models.Settings.CurrentStartFreqMHz = (double)_numStopFreq.Value - Models.Device.MinSpanMHz;
                    Models.Settings.CurrentStopFreqMHz = (double)_numStopFreq.Value;
                }
            }
            else if (span > maxspan)
            {
                // Start is pulled up to stop minus maxspan. With start 100, stop 300 and maxspan
                // 50, start becomes 250.
                Models.Settings.CurrentStartFreqMHz = (double)_numStopFreq.Value - maxspan;
                Models.Settings.CurrentStopFreqMHz = (double)_numStopFreq.Value;
            }
            else
            {
                // When the span is within limits, both edges are stored exactly as entered.
                Models.Settings.CurrentStartFreqMHz = (double)_numStartFreq.Value;
                Models.Settings.CurrentStopFreqMHz = (double)_numStopFreq.Value;
            }


            // update start and stop UI
            _numStartFreq.Value = (decimal)Models.Settings.CurrentStartFreqMHz;
            // Shows the adjusted or reverted edges in the boxes. When nothing was stored, this is
            // the previous pair.
            _numStopFreq.Value = (decimal)Models.Settings.CurrentStopFreqMHz;

            // no matter what -- the user needs to see a new Spectrum Analyzer

            // clear chart info so we see empty chart
            Models.Chart.TraceFrequenciesMHz.Clear();
            // The traces are cleared in the same order as in the start handler, then the set is
            // regenerated and the chart is shown empty.
            Models.Chart.TraceAmplitudesDBM.Clear();

            OnGenerateFrequencySet();

            TouchstonePro.Utilities.SpectrumChart.ShowEmpty( Views.SpectrumAnalysisView.OurSpectrumChart);

            // clear Monitored Item grid and cache without touching new frequency set - due to change in Start/Stop
            MonitoredItem.PopulateRows(Models.Settings.IsStrictestChecked, Models.Settings.IsModerateChecked, Models.Settings.IsLenientChecked, true);

            // must clear this so scale is recalculated on first incoming message
            Models.Subscan.Autoscale_MinY =  Models.Subscan.Defaultscale_MinY;
            Models.Subscan.Autoscale_MaxY = Models.Subscan.Defaultscale_MaxY;
        }

        /// <summary>
        /// Only a threshold accepted by ValidateThreshold changes anything. A rejected value stays
        /// in the box without a message.
        /// </summary>
        private void Threshold_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (Models.AppData.IsAppExiting == true)
                return;

            if( ValidateThreshold() )
            {
                // The chart is redrawn with the new threshold before the set is regenerated. The
                // regeneration itself is skipped while gen-lock is set.
                TouchstonePro.Utilities.SpectrumChart.Show(Views.SpectrumAnalysisView.OurSpectrumChart);

                // the generated set needs to follow threshold change like the other cases...
                OnGenerateFrequencySet();
            }
        }

        private void Radio_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Returns early during exit. Nothing else runs on focus loss.
            if (Models.AppData.IsAppExiting == true)
                return;
        }

        /// <summary>
        /// Sets the checkbox, mirrors it into the settings and restyles Generate. Locking only
        /// disables Generate. Unlocking also regenerates the set and opens the display dialog right
        /// away.
        /// </summary>
        public void SetGenLock(bool bIsLocked)
        {
            CheckBox chk = this.Find<CheckBox>("chkGenLock");

            if (bIsLocked)
            {
                chk.IsChecked = true;
                // Reads the value back from the checkbox so the settings copy always equals what
                // the box shows.
                Models.Settings.IsGenLockChecked = (bool)chk.IsChecked;

                _btnGenerate.BorderBrush = Brushes.DarkGray;
                _btnGenerate.Background = Brushes.Black;
                _btnGenerate.BorderBrush = Brushes.White;
                _btnGenerate.IsHitTestVisible = false;
            }
            else
            {
                chk.IsChecked = false;
                Models.Settings.IsGenLockChecked = (bool)chk.IsChecked;

                _btnGenerate.BorderBrush = Brushes.White;
                _btnGenerate.Background = new SolidColorBrush(Color.FromRgb(127, 152, 199));
                _btnGenerate.BorderBrush = Brushes.Transparent;
                _btnGenerate.IsHitTestVisible = true;

                // Because this runs on every unlock, calling SetGenLock(false) from elsewhere also
                // pops up the frequency-set dialog.
                OnGenerateAndDisplayFrequencySet();
            }
        }

        private void OnLockChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chk = this.Find<CheckBox>("chkGenLock");

            // The cast to bool throws if IsChecked is null, so the checkbox must not be
            // three-state.
            SetGenLock( (bool)chk.IsChecked);       
        }

        private void OnAutoscaleChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chk = this.Find<CheckBox>("chkAutoscale");

            // Stores the autoscale choice in Subscan. The chart is not redrawn here.
            Models.Subscan.ApplyAutoscaling= (bool)chk.IsChecked;
        }

        private void OnStringencyChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chkS = this.Find<CheckBox>("chkStrictest");
            CheckBox chkM = this.Find<CheckBox>("chkModerate");
            CheckBox chkL = this.Find<CheckBox>("chkLenient");

            // Each cast throws if the checkbox is in its indeterminate state. All three flags are
            // written before the chart and the rows are refreshed.
            Models.Settings.IsStrictestChecked = (bool)chkS.IsChecked;
            Models.Settings.IsModerateChecked = (bool)chkM.IsChecked;
            Models.Settings.IsLenientChecked = (bool)chkL.IsChecked;

            TouchstonePro.Utilities.SpectrumChart.Show(Views.SpectrumAnalysisView.OurSpectrumChart);
            // Rebuilds the monitored rows for the stringency tiers now selected, using the same
            // true flag as the lost-focus handlers.
            MonitoredItem.PopulateRows(Models.Settings.IsStrictestChecked, Models.Settings.IsModerateChecked, Models.Settings.IsLenientChecked, true);
        }

        public void OnTestClear()
        {
            // Empties both traces, blocks further scanning through IsPermittedToScan, shows an
            // empty chart and clears the monitored rows. The frequency set is left untouched.
            Models.Chart.TraceFrequenciesMHz.Clear();
            Models.Chart.TraceAmplitudesDBM.Clear();

            Models.AppData.IsPermittedToScan = false;
            TouchstonePro.Utilities.SpectrumChart.ShowEmpty( Views.SpectrumAnalysisView.OurSpectrumChart,false);

            // clear values and cached values from table
            MonitoredItem.ClearAllRows();
        }

        /// <summary>
        /// Does nothing while gen-lock is set. On a prep error it shows a message and returns,
        /// leaving the lists and the stored result unchanged. On success it replaces
        /// smartImdFreeTxs, refills the four monitored lists, updates the count labels, the rows
        /// and the chart.
        /// </summary>
        public void OnGenerateFrequencySet()
        {
            // don't run if locked...
            if (Models.Settings.IsGenLockChecked == true)
                return;

            //
            // we only want to persist Channels and Bands in the shared/static portion of the Intermod Class
            //
            // so make a new instance to work with so current settings in our MainViewModel Dictionary aren't impacted.
            //
            Utilities.IntermodCalculator myIMA = new Utilities.IntermodCalculator();

            // A new calculator is used for every run. Only the static parts of IntermodCalculator
            // carry over between calls.
            Utilities.ErrorCode err = Utilities.ErrorCode.NoError;

            // always use ALL freqs, i.e., the internal and import file frequencies
            string strErrorMessage = "";

            // Picks the Smart mode by whether the calculator's amplitude list is empty: no-import
            // when empty, with-import when not. The three boolean arguments are the same in both
            // calls.
            if( myIMA.IMA_AmplitudesDBM.Count == 0)
                err = myIMA.PrepCandidates(true, false, false, Utilities.ServiceMode.Smart_NoImport, ref strErrorMessage);
            else
                err = myIMA.PrepCandidates(true, false, false, Utilities.ServiceMode.Smart_WithImport, ref strErrorMessage);

            string strMessage = "";
            if (err != Utilities.ErrorCode.NoError)
            {
                // Each case shows its text in a dialog. The return below then skips the rest of
                // the method. Prep_Dynamic_Frequencies and the default case show the same text.
                switch (err)
                {
                    case Utilities.ErrorCode.Unknown:
                        strMessage = "Internal Error 102...                                            ";
                        TouchstonePro.Utilities.Support.MyMessageBox("INTERMOD ERROR", strMessage, 500, 800);
                        break;

                    case Utilities.ErrorCode.Prep_Dynamic_Frequencies:
                        strMessage = "Internal Error 103...                                            ";
                        TouchstonePro.Utilities.Support.MyMessageBox("INTERMOD ERROR", strMessage, 500, 800);
                        break;

                    case Utilities.ErrorCode.Conflict_Between_Channel_Bands_and_LockoutBands:
                        strMessage = "Conflict between Channel Bands and Lockout Bands...              ";
                        TouchstonePro.Utilities.Support.MyMessageBox("INTERMOD ERROR", strMessage, 500, 800);
                        break;

                    case Utilities.ErrorCode.Internal_Error:
                        strMessage = "Internal Error 101...                                            ";
                        TouchstonePro.Utilities.Support.MyMessageBox("INTERMOD ERROR", strMessage, 500, 800);
                        break;

                    case Utilities.ErrorCode.Conflict_Between_Reserved_Frequencies_and_Lockout_Bands:
                        strMessage = "Conflict between Reserved Frequencies and Lockout Bands...       ";
                        TouchstonePro.Utilities.Support.MyMessageBox("INTERMOD ERROR", strMessage, 500, 800);
                        break;

                    case Utilities.ErrorCode.Conflict_Between_Reserved_Frequencies_and_Channel_Bands:
                        strMessage = "Conflict between Reserved Frequencies and Channel Bands...       ";
                        TouchstonePro.Utilities.Support.MyMessageBox("INTERMOD ERROR", strMessage, 500, 800);
                        break;

                    default:
                        strMessage = "Internal Error 103...                                            ";
                        TouchstonePro.Utilities.Support.MyMessageBox("INTERMOD ERROR", strMessage, 500, 800);
                        break;
                }
                return;
            }

            // set scan params to new 
            ulong ulGuard = 299000ul;


            // This replaces the stored result before the monitored lists, which the Show button
            // and the set dialog read, are rebuilt from it. The reserved frequencies come first,
            // so the set holds them and every other member is chosen free of them.
            smartImdFreeTxs = ImdSharp.SmartImdFreeTxs.Calculate(myIMA.aulReservedHz.Concat(myIMA.aulCandidatesHz).ToArray(), ulGuard);

            // All four lists are cleared before refilling. Clearing them keeps entries from an
            // earlier set out of the new one.
            Models.Monitored.MonitoredFreqsMHz.Clear();
            Models.Monitored.StrictestFreqsMHz.Clear();
            Models.Monitored.ModerateFreqsMHz.Clear();
            Models.Monitored.LenientFreqsMHz.Clear();


            foreach ( ulong ulFreqHz in smartImdFreeTxs.RankedStrictestTxs)
            {
                // Hz becomes MHz by dividing by 1e6 in double, so 470125000 Hz gives 470.125.
                // MonitoredFreqsMHz receives the strictest, then moderate, then lenient tiers, so
                // its count is the sum of the three tier lists.
                Models.Monitored.MonitoredFreqsMHz.Add(ulFreqHz / 1000000d);
                Models.Monitored.StrictestFreqsMHz.Add(ulFreqHz / 1000000d);
            }
        
            foreach (ulong ulFreqHz in smartImdFreeTxs.RankedModerateTxs)
            {
                Models.Monitored.MonitoredFreqsMHz.Add(ulFreqHz / 1000000d);
                Models.Monitored.ModerateFreqsMHz.Add(ulFreqHz / 1000000d);
            }
            foreach (ulong ulFreqHz in smartImdFreeTxs.RankedLenientTxs)
            {
                Models.Monitored.MonitoredFreqsMHz.Add(ulFreqHz / 1000000d);
                Models.Monitored.LenientFreqsMHz.Add(ulFreqHz / 1000000d);
            }

            // These four lines set the same label texts as UpdateControlPanelLabels, from the
            // lists just rebuilt.
            _lblCountFrequencySet.Content = string.Format("Frequency Set: {0}", Models.Monitored.MonitoredFreqsMHz.Count);
            _lblCountReservedFreqs.Content = string.Format("Reserved Freqs: {0}", Models.Intermod.ReservedFrequenciesList_FrequenciesMHz.Count);
            _lblCountChannelBands.Content = string.Format("Channel Bands: {0}", Models.Intermod.ChannelBandsList_LowerFreqMHz.Count);
            _lblCountLockoutBands.Content = string.Format("Lockout Bands: {0}", Models.Intermod.LockoutBandsList_LowerFreqMHz.Count);

            // Populate the rows in the Monitored grid - frequencies set - but keep history of other columns - i.e, StartFreq didn't change
            MonitoredItem.PopulateFreqsOnly(Models.Settings.IsStrictestChecked, Models.Settings.IsModerateChecked, Models.Settings.IsLenientChecked, true);

            // Redraws the chart from the new monitored lists. The four flags select which parts
            // are updated.
            TouchstonePro.Utilities.SpectrumChart.Update(Views.SpectrumAnalysisView.OurSpectrumChart, false, true, false, false);
        }

        /// <summary>
        /// While locked, generation is skipped and the dialog shows the set on screen.
        /// </summary>
        private void OnGenerateAndDisplayFrequencySet()
        {
            // When gen-lock is set, OnGenerateFrequencySet returns at once, so the dialog shows
            // the set already in the lists.
            OnGenerateFrequencySet();

            string strMessage = "";
            Utilities.Imports.ComposeFrequencySetMessage(ref strMessage);
            DisplaySmartFrequencySet(strMessage);
        }

        /// <summary>
        /// async void, so callers cannot await it or catch exceptions raised after the dialog
        /// opens. The dialog has Yes and No buttons, and Yes copies the set to the clipboard.
        /// </summary>
        private async void DisplaySmartFrequencySet(string strMessage)
        {
            int MAX_WIDTH = 500;
            int MAX_HEIGHT = 800;

            var mParams = new MessageBox.Avalonia.DTO.MessageBoxStandardParams
            {
                ButtonDefinitions = MessageBox.Avalonia.Enums.ButtonEnum.YesNo,
                ContentTitle = "Smart Frequency Set",
                ContentMessage = "Smart Frequency Set  (Press 'Yes' to CopyToClipBoard')      " + System.Environment.NewLine + strMessage,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                CanResize = false,
                MaxWidth = MAX_WIDTH,
                MaxHeight = MAX_HEIGHT / 2,
                ShowInCenter = true,
                Topmost = true,
            };

            var box = MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(mParams);
            var result = await box.ShowDialog(Models.AppData.m_MainWindow);
            if (result == MessageBox.Avalonia.Enums.ButtonResult.Yes)
            {
                // The clipboard text starts with the title line, then a blank line, then the
                // composed message.
                await Models.AppData.m_MainWindow.Clipboard.SetTextAsync("Smart Frequency Set" + System.Environment.NewLine + System.Environment.NewLine + strMessage);
            }
        }

        /// <summary>
        /// Appends to whatever strMessage already holds rather than replacing it. Each tier gets a
        /// header line and entries numbered from 1. It reads smartImdFreeTxs, so a successful
        /// generation must come first.
        /// </summary>
        private void ComposeFrequencySetMessage(ref string strMessage)
        {

            int count = 1;
            
            strMessage += System.Environment.NewLine + "Strictest Stringency" + System.Environment.NewLine;
            foreach( ulong freq in smartImdFreeTxs.RankedStrictestTxs)
            {
                string str;
                // Converts Hz to MHz before formatting: 470125000 becomes 470.125, printed as
                // "470.125".
                double val = freq/1000000d;
                str = string.Format("[{0}] {1} MHz", count++, val.ToString("#.000"));
                strMessage += str;
                strMessage += System.Environment.NewLine;
            }


            // The count restarts so each tier's numbering begins again at 1.
            count = 1;
            strMessage +=  System.Environment.NewLine + "Moderate Stringency" + System.Environment.NewLine;
            foreach ( ulong freq in smartImdFreeTxs.RankedModerateTxs)
            {
                string str;
                double val = freq/1000000d;
                str = string.Format("[{0}] {1} MHz", count++, val.ToString("#.000"));
                strMessage += str;
                strMessage += System.Environment.NewLine;
            }


            count = 1;
            strMessage +=  System.Environment.NewLine + "Lenient Stringency" + System.Environment.NewLine;
            foreach ( ulong freq in smartImdFreeTxs.RankedLenientTxs)
            {
                string str;
                double val = freq/1000000d;
                str = string.Format("[{0}] {1} MHz", count++, val.ToString("#.000"));
                strMessage += str;
                strMessage += System.Environment.NewLine;
            }
        }
    }

}
