/*
 * Receives analyzer sweeps, turns each 112-point sweep into a Subscan, and holds the OxyPlot model
 * for the spectrum trace. OnSweepReceived stores the sweep's range, appends the subscan to
 * Scan.Subscans, copies its points into the shared static Subscan accumulators, and then posts a
 * chart refresh chosen by Settings.CurrentScanMode. The constructor builds the plot and publishes
 * the instance through a static property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;
using OxyPlot.Axes;
using OxyPlot;
using OxyPlot.Series;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using Avalonia.Threading;

namespace TouchstonePro.ViewModels
{
    public class SpectrumAnalysisViewModel : INotifyPropertyChanged
    {

        readonly LineSeries _spectrumTraceSeries;
        /// <summary>
        /// Set to the most recently constructed instance, giving static access to this view model.
        /// </summary>
        public static SpectrumAnalysisViewModel _ourSpectrumAnalysisViewModel { get; set; }

        volatile int _selectedIndex;
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // The control panel is repainted before bindings are told of the change.
                _selectedIndex= value;
                UpdateCharts.ControlPanelForceRepaint();
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }
        public SpectrumAnalysisViewModel()
        {
            _spectrumTraceSeries=new LineSeries();
            PlotModel plotModel = new PlotModel();
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = Subscan.Defaultscale_MinY, Maximum = Subscan.Defaultscale_MaxY,TextColor=OxyColors.DimGray,TitleColor=OxyColors.DimGray, Title = "Signal Strength (dBm)" });
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Minimum = 0, Maximum = 111, TextColor = OxyColors.DimGray,TitleColor = OxyColors.DimGray ,Title = "Frequency (MHz)" });
            SpectrumTraceModel = plotModel;
            _ourSpectrumAnalysisViewModel=this;
            SpectrumTraceModel.Series.Add(_spectrumTraceSeries);
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public PlotModel SpectrumTraceModel{ get; }

        /// <summary>
        /// Hold the start and stop passed with the latest sweep; both stay 0 until the first sweep
        /// arrives.
        /// </summary>
        private double _modeStartMhz = 0;
        private double _modeStopMhz = 0;

        public static double Subscan_ActualStartMHz { get; set; } = 470;
        public static double Subscan_ActualStopMHz { get; set; } = 600;
        public static double Subscan_ActualStepMHz { get; set; } = 1;

        public Tuple<double, double> ModeStartStopMhz()
        {
            return new Tuple<double, double>(_modeStartMhz, _modeStopMhz);
        }


        public void OnSweepReceived(ref Rfe.SpectrumAnalyzer.Sweep sweep, double startMhz, double stopMhz)
        {
            _modeStartMhz = startMhz;
            _modeStopMhz = stopMhz;
        

            Subscan TempSubscan = new Subscan();
            // Only a sweep of exactly 112 amplitudes becomes a subscan; other lengths add nothing
            // to Scan.Subscans.
            if(sweep.AmplitudesDbm.Length == 112)
            {
                for (int i=0;i<112;i++)
                {
                    TempSubscan.ulStartFreqHz = (ulong)(Subscan_ActualStartMHz * 1e6);
                    TempSubscan.ulStopFreqHz = (ulong)(Subscan_ActualStopMHz * 1e6);
                    // With the defaults (start 470, step 1), index 3 maps to 473 MHz; the startMhz
                    // and stopMhz parameters do not affect these values.
                    TempSubscan.FrequenciesMHz.Add(Subscan_ActualStartMHz+i*Subscan_ActualStepMHz);
                    TempSubscan.AmplitudesDBM.Add(sweep.AmplitudesDbm[i]);

                }
                
                   Scan.Subscans.Add(TempSubscan);
               
            }

            // Points go into the accumulators at idxAccumulator, which then advances by the point
            // count, so after two 112-point sweeps the next sweep writes from 224.
            for (int i=0;i< TempSubscan.FrequenciesMHz.Count;i++)
            {
                Subscan.AccumulatorX[i+Subscan.idxAccumulator]= TempSubscan.FrequenciesMHz[i];
                Subscan.AccumulatorY[i+Subscan.idxAccumulator] = TempSubscan.AmplitudesDBM[i];
            }
            Subscan.idxAccumulator += TempSubscan.FrequenciesMHz.Count;
            Subscan.Count_Accumulator = Subscan.idxAccumulator;

            // The refresh is posted to the UI thread without waiting; modes other than these three
            // get no refresh here.
            if (ScanMode.Spectrum_Analysis == Settings.CurrentScanMode)
                Dispatcher.UIThread.InvokeAsync(() => UpdateCharts.SpectrumAnalysis());
            else if (ScanMode.MonitoredFreqs == Settings.CurrentScanMode)
                Dispatcher.UIThread.InvokeAsync(() => UpdateCharts.MonitoredFrequencies(false));
            else if (ScanMode.MonitoredBands == Settings.CurrentScanMode)
                Dispatcher.UIThread.InvokeAsync(() => UpdateCharts.MonitoredBands(false));
        }


    }
}
