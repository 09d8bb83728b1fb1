using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rfe.SpectrumAnalyzer;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using TouchstonePro.Views;
using Chart = TouchstonePro.Models.Chart;

namespace TouchstonePro.ViewModels
{
    /// <summary>
    /// DataContext of Views/ControlPanel. Its toggle scans the current mode's range in 2.8 MHz
    /// subscans and hands every sweep to SpectrumAnalysisViewModel.OnSweepReceived.
    /// </summary>
    public class ControlPanelViewModel : INotifyPropertyChanged
    {
        public static ControlPanelViewModel _viewModel { get; set; }

        public ControlPanelViewModel()
        {
            _viewModel = this;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsConnected => Support.OurRfExplorer != null;

        private volatile bool _isScanning;
        public bool IsScanning
        {
            get { return _isScanning; }
            set
            {
                _isScanning = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsFrequencyEditable));
            }
        }

        public bool IsFrequencyEditable => !IsScanning;

        /// <summary>
        /// The toggle's state: a range that cannot be scanned turns it back to Start.
        /// </summary>
        private bool _isToggleChecked;
        public bool IsToggleChecked
        {
            get { return _isToggleChecked; }
            set
            {
                _isToggleChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The checkbox sets ShowMaxHold; UpdateCharts reads the same value as IsMaxholdChecked.
        /// </summary>
        public bool ShowMaxHold { get; set; }
        public bool IsMaxholdChecked => ShowMaxHold;

        /// <summary>
        /// The typed Start/Stop stay here; Settings take the pair only when it can be scanned.
        /// An emptied box keeps the last value.
        /// </summary>
        private double? _startFrequencyMHz, _stopFrequencyMHz;
        public decimal? StartFrequency
        {
            get => (decimal?)(_startFrequencyMHz ?? Settings.CurrentStartFreqMHz);
            set { _startFrequencyMHz = (double?)value ?? _startFrequencyMHz; HandOnIfScannable(); }
        }

        public decimal? StopFrequency
        {
            get => (decimal?)(_stopFrequencyMHz ?? Settings.CurrentStopFreqMHz);
            set { _stopFrequencyMHz = (double?)value ?? _stopFrequencyMHz; HandOnIfScannable(); }
        }

        /// <summary>
        /// The typed pair goes to Settings when it lies inside the device, with a span neither under
        /// the minimum nor over the resolution mode's maximum; false leaves Settings as they were.
        /// </summary>
        private bool HandOnIfScannable()
        {
            double start = (double)StartFrequency, stop = (double)StopFrequency, span = stop - start;
            if (start < MinFrequency || stop > MaxFrequency || span < Device.MinSpanMHz
                || span > (Settings.CurrentResolutionMode == ResolutionMode.LoRes ? Device.MaxSpanMHz_LoRes : Device.MaxSpanMHz_HiRes))
                return false;
            (Settings.CurrentStartFreqMHz, Settings.CurrentStopFreqMHz) = (start, stop);
            return true;
        }

        public decimal? Threshold
        {
            get => (decimal?)Settings.CurrentThresholdDBM;
            set => Settings.CurrentThresholdDBM = (double?)value ?? Settings.CurrentThresholdDBM;
        }

        /// <summary>
        /// Index of the Resolution box: 0 (Auto) is LoRes, 1 (High) is HiRes.
        /// </summary>
        public int ResolutionIndex
        {
            get => Settings.CurrentResolutionMode == ResolutionMode.HiRes ? 1 : 0;
            set => Settings.CurrentResolutionMode = value == 1 ? ResolutionMode.HiRes : ResolutionMode.LoRes;
        }

        public string SerialNumber => Device.SerialNumber;
        public string RadioModule => Device.RadioModule;
        public double MinFrequency => Device.MinFrequencyMHz;
        public double MaxFrequency => Device.MaxFrequencyMHz;

        /// <summary>
        /// Start (checked) or stop the scan. Nothing happens unless registered, as for the buttons
        /// of ControlPanel0.
        /// </summary>
        public async void ToggleClicked(bool isChecked)
        {
            if (AppData.RegistrationStatus != 1)
                return;

            if (!isChecked)
            {
                Support.OnStopScan();
                return;
            }

            // A typed range that cannot be scanned starts no scan: the left panel's message says
            // why, its boxes show the range Settings still hold, and the toggle shows Start again.
            if (Settings.CurrentScanMode == ScanMode.SpectrumAnalysis && !HandOnIfScannable())
            {
                ((Controls.ControlPanel0)MainViewModel._ourControlPanel).ErrorMessage_InvalidSettings();
                IsToggleChecked = false;
                return;
            }
            Tuple<double, double> range = Settings.CurrentScanMode switch
            {
                ScanMode.MonitoredFreqs => ((MonitoredFrequenciesViewModel)MonitoredFrequenciesView.OurAccumulatedSubscanTrace.DataContext).ModeStartStopMhz(),
                ScanMode.MonitoredBands => ((MonitoredBandsViewModel)MonitoredBandsView.OurAccumulatedSubscanTrace.DataContext).ModeStartStopMhz(),
                _ => new(Settings.CurrentStartFreqMHz.Value, Settings.CurrentStopFreqMHz.Value)
            };
            if (Settings.CurrentScanMode != ScanMode.SpectrumAnalysis)
            {
                Settings.MonitoredStartFreqMHz = range.Item1;
                Settings.MonitoredStopFreqMHz = range.Item2;
                PrepCharts.PrepAll();   // the mode's chart axis takes the range just stored
            }

            IsScanning = true;
            AppData.IsPermittedToScan = true;
            Support.ClearTraces();
            Subscan.idxAccumulator = 0;

            // Same slice count as Support.OnStartScan: 112 points at 25 kHz per 2.8 MHz slice.
            int iNSubscans = (int)((range.Item2 - range.Item1) * 1e6 / 25000 / 112) + 1;

            while (AppData.IsPermittedToScan)
            {
                for (int iSubscan = 0; iSubscan < iNSubscans && AppData.IsPermittedToScan; ++iSubscan)
                {
                    await Task.Delay(Subscan.UI_DELAY_MSEC);

                    double dStart = range.Item1 + 2.8 * iSubscan;
                    double dActualStartMHz = 0, dActualStopMHz = 0, dActualStepMHz = 0;
                    if (!Support.RfExplorer_SetSubscanStartStop(dStart, dStart + 2.8, ref dActualStartMHz, ref dActualStopMHz, ref dActualStepMHz))
                    {
                        AppData.IsPermittedToScan = false;
                        break;
                    }

                    SpectrumAnalysisViewModel.Subscan_ActualStartMHz = dActualStartMHz;
                    SpectrumAnalysisViewModel.Subscan_ActualStopMHz = dActualStopMHz;
                    SpectrumAnalysisViewModel.Subscan_ActualStepMHz = dActualStepMHz;

                    Sweep sweep = Support.OurRfExplorer.WaitForNextSweep();
                    SpectrumAnalysisViewModel._ourSpectrumAnalysisViewModel.OnSweepReceived(ref sweep, range.Item1, range.Item2);
                    sweep.Dispose();
                }

                if (!AppData.IsPermittedToScan)
                    break;

                Support.EndOfPass();
                Subscan.Subscans_Have_Completed = true;
                Scan.Subscans.Clear();
                Subscan.idxAccumulator = 0;
            }

            IsScanning = false;
        }
    }
}
