/*
 * Shows a connection-help window that reports the installed and loaded USB-serial drivers and the
 * connected device's serial number, with a placeholder text whenever one is unavailable. The
 * constructor gathers these values once from the driver helpers and shared device state, so the
 * text does not refresh while the window is open. A shared click handler dispatches on the clicked
 * button's name: one button opens a driver download page in the system browser, the other closes
 * this window and then all windows. Both set the shared connect status to zero.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Diagnostics;
using Avalonia.Platform;
using TouchstonePro.ViewModels;
using TouchstonePro.Models;
using TouchstonePro.Utilities;

namespace TouchstonePro.Views;

public partial class ConnectWindow : Window
{
    public ConnectWindow()
    {
        this.InitializeComponent();

        // These lookups must come after InitializeComponent, because the named controls only exist
        // once the XAML has been loaded.
        TextBlock txtDriverInstalled = this.FindControl<TextBlock>("txtDriverInstalled");
        TextBlock txtDriverLoaded = this.FindControl<TextBlock>("txtDriverLoaded");
        TextBlock txtDeviceSerial = this.FindControl<TextBlock>("txtDeviceSerial");

        string strInstalledDriver = "";
        // Each check returns whether a driver was found and fills the ref string with its name;
        // the name is shown only when the result is true.
        bool resInstalled = USBSerialDriver.CheckInstalledSerialDrivers(ref strInstalledDriver);
        string strLoadedDriver = "";
        bool resLoaded = USBSerialDriver.CheckLoadedSerialDrivers(ref strLoadedDriver);

        if (resInstalled)
            txtDriverInstalled.Text = string.Format("Installed USB-Serial Driver: {0}", strInstalledDriver);
        else
            txtDriverInstalled.Text = string.Format("Installed USB-Serial Driver: {0}", "NONE");

        if (resLoaded)
            txtDriverLoaded.Text = string.Format("Loaded USB-Serial Driver: {0}", strLoadedDriver);
        else
            txtDriverLoaded.Text = string.Format("Loaded USB-Serial Driver: {0}", "NONE");

        // Both the device object and its serial number are checked, so a missing device or a
        // device without a serial both show UNKNOWN.
        if (Support.OurRfExplorer != null && Support.OurRfExplorer.SerialNumber != null) 
            txtDeviceSerial.Text = string.Format("Device S/N: {0}", Support.OurRfExplorer.SerialNumber);
        else
            txtDeviceSerial.Text = string.Format("Device S/N: {0}", "UNKNOWN");
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public static void OpenBrowser(string url)
    {
        // Each OS uses its own launcher: shell execute on Windows, xdg-open on Linux, open on
        // macOS; on any other platform nothing happens.
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
        {
            Process.Start("xdg-open", url);
        }
        else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
        {
            Process.Start("open", url);
        }
    }

    public async void btn_OnClick(object sender, RoutedEventArgs e)
    {
        Button button = sender as Button;

        // Dispatch relies on the Name given in XAML; a click from a button with any other name
        // does nothing.
        switch (button.Name)
        {
#pragma warning disable CS4014
            case "btnSilabsLink":
                OpenBrowser("https://www.silabs.com/developers/usb-to-uart-bridge-vcp-drivers?tab=downloads");
                AppData.ConnectStatus = 0;
                break;
            case "BtnCancel":
                AppData.ConnectStatus = 0;
                this.Close();
                Support.CloseAllWindows();
                break;
#pragma warning restore CS4014
        }
    }
}
