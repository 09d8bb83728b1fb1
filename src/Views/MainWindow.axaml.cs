using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using TouchstonePro.Controls;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;

namespace TouchstonePro
{
    /// <summary>
    /// In the root namespace, so MonitoredItem and ControlPanel0 see it without a using.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // The device is known by now: App loads the RF Explorer module before building this window.
            ((ControlPanel0)MainViewModel._ourControlPanel).UpdateControlPanelUI();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Called by MonitoredItem once every row of the monitored table exists: the empty rows are
        /// hidden until a frequency set fills them.
        /// </summary>
        public static void OnInitialized_TableItems()
        {
            MonitoredItem.ClearAllRows();
        }

        /// <summary>
        /// Each tab is a scan mode; switching prepares that mode's charts.
        /// </summary>
        private void tab_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of the grids inside the tabs bubble up here too.
            if (e.Source != sender)
                return;

            Settings.CurrentScanMode = ((TabControl)sender).SelectedIndex switch
            {
                1 => ScanMode.MonitoredFreqs,
                2 => ScanMode.MonitoredBands,
                _ => ScanMode.SpectrumAnalysis
            };
            PrepCharts.PrepAll();
        }

        public async void mnu_OnClick(object sender, EventArgs e)
        {
            switch (((NativeMenuItem)sender).Header)
            {
                case "Import Reserved Frequencies":
                    await Imports.ImportReservedFrequencies();
                    break;
                case "Import Frequency Set":
                    await Imports.ImportFrequencySet();
                    break;
                case "Import Channel Bands":
                    await Imports.ImportChannelBands();
                    break;
                case "Import Lockout Bands":
                    await Imports.ImportLockoutBands();
                    break;
                case "Remove Reserved Frequencies":
                    await Imports.RemoveReservedFrequencies();
                    break;
                case "Remove Channel Bands":
                    await Imports.RemoveChannelBands();
                    break;
                case "Remove Lockout Bands":
                    await Imports.RemoveLockoutBands();
                    break;
                case "Export Frequency Set":
                    await Imports.ExportFrequencySet();
                    break;
                case "Export Spectrum Trace":
                    await Imports.ExportSpectrumTrace(false);
                    break;
                case "Export MaxHold Trace":
                    await Imports.ExportSpectrumTrace(true);
                    break;
                case "Load Monitored Frequencies":
                    await MonitoredFrequenciesViewModel.LoadMonitoredFrequencies();
                    break;
                case "Save Monitored Frequencies":
                    await MonitoredFrequenciesViewModel.SaveMonitoredFrequencies();
                    break;
                case "Exit":
                    Support.CloseAllWindows();
                    break;
                case "Check for Updates":
                    AppData.m_VersionWindow = new VersionWindow { DataContext = AppData.m_VersionViewModel };
                    await AppData.m_VersionWindow.ShowDialog(this);
                    break;
                case "About":
                    AppData.m_AboutBox = new AboutBox { DataContext = AppData.m_AboutViewModel };
                    await AppData.m_AboutBox.ShowDialog(this);
                    break;
            }
        }
    }
}
