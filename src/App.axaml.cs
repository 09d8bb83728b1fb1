/*
 * Starts the desktop app. It picks the OS path scheme, sets up log and license file paths, creates
 * the shared view models and shows the main window. A splash screen then steps through device,
 * registration, version and connection messages. Startup then checks the device's sweep point
 * count and runs registration. When registration succeeds, it loads remote settings, picks an FTP
 * host and reports whether a different version is available. Most state is passed through static
 * fields on AppData, Device, MainViewModel and this class rather than through return values.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Common;
using Avalonia.Markup.Xaml;
using Avalonia;
using LiveChartsCore.Defaults;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Diagnostics;
using TouchstonePro.Utilities;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;
using TouchstonePro.Models;

namespace TouchstonePro
{
    public class App : Application
    {
        /// <summary>
        /// Starts as an empty string and is only set when Amazon S3 was reachable at startup; while
        /// empty, the later integer parse fails and the plain success message is shown.
        /// </summary>
        public static string LatestVersion { get; private set; } = "";
        public static string CurrentVersion { get; private set; } = "";

        public override void Initialize() => AvaloniaXamlLoader.Load(this);

        /// <summary>
        /// Being async void, exceptions escaping this method would not reach a caller, so the whole
        /// desktop path is wrapped in try/catch. Non-desktop lifetimes go straight to the base
        /// call.
        /// </summary>
        public override async void OnFrameworkInitializationCompleted()
        {
            if (this.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                try
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        AppData.OurOperatingSystemType = OSPlatform.Windows;
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        AppData.OurOperatingSystemType = OSPlatform.OSX;
                    }
                    else
                    {
                        // Only Windows, macOS and Linux (which takes the macOS paths) are
                        // supported; any other platform ends the process at once.
                        Environment.Exit(-1);
                    }
                    // Fills the license folder and file name fields through ref, so this must run
                    // before the log file name is set and before any File.Exists check below.
                    MyLicensing.ComposePersistedLicenseKeyFolderAndFiles(AppData.WhichApp, ref AppData.LicenseKeyFolder, ref AppData.Filename_LIC, ref AppData.Filename_INFO, ref AppData.Filename_DEBUG, ref AppData.Filename_LOG, ref AppData.Filename_SERIALS);
                    DebugLogger.LogFilename = AppData.Filename_LOG;
                    DebugLogger.Append("Check OnLoadRfeModule...");
                    // The result is kept and only acted on after the main window is shown, so the
                    // connection test at the failure branch has a window to work with.
                    bool bRfeModuleLoaded = await Support.OnLoadRfeModule();
                    AppData.VersionNumber = Assembly.GetEntryAssembly()?.GetName().Version.ToString();
                    // These view models are created once and held as statics on AppData, so other
                    // windows share the same instances.
                    AppData.m_AboutViewModel = new AboutViewModel();
                    AppData.m_ConnectViewModel = new ConnectViewModel();
                    AppData.m_LicenseViewModel = new LicenseViewModel();
                    AppData.m_SerialViewModel = new SerialViewModel();
                    AppData.m_VersionViewModel = new VersionViewModel();
                    DebugLogger.Append("Create Splash screen...");

                    AppData.m_Desktop = desktop;
                    SplashScreenViewModel splashScreenVM = new SplashScreenViewModel();

                    desktop.MainWindow = new MainWindow
                    {
                        DataContext = new MainViewModel(),
                    };

                    // The same window is stored in two static fields; code that reads either one
                    // expects this cast to a MainWindow to have happened first.
                    MainViewModel._ourMainWindow = (MainWindow)desktop.MainWindow;
                    AppData.m_MainWindow = (MainWindow)desktop.MainWindow;
                    DebugLogger.Append("Show main window...");
                    desktop.MainWindow.Show();

                    DebugLogger.Append("Check RFE module...");
                    // Without the module, startup runs a connection test and stops, skipping the
                    // debug, licensing and version steps entirely.
                    if (!bRfeModuleLoaded)
                    {
                        await Support.OnTestConnect();
                        return;
                    }

                    bool do_license = File.Exists(AppData.Filename_LIC);
                    bool do_information = File.Exists(AppData.Filename_INFO);
                    bool bDebugFileExists = File.Exists(AppData.Filename_DEBUG);

                    DebugLogger.Append("Check managed debugging...");
                    // A managed debugger is tolerated only when the debug marker file exists in
                    // the license folder; otherwise the process exits with -1.
                    if (Debugger.IsAttached && !bDebugFileExists)
                    {
                        Environment.Exit(-1);
                        return;
                    }

                    Licensor.WhichAWSAccount whichAccount = AppData.WhichAccount;
                    bool canConnectToInternet = false;
                    bool canConnectToAmazonS3 = false;
                    // S3 is only probed after the general internet check passes, so
                    // canConnectToAmazonS3 implies canConnectToInternet.
                    if (Licensor.CanConnectToInternet() == true)
                    {
                        canConnectToInternet = true;
                        canConnectToAmazonS3 = await Licensor.CanAccessAmazonS3(whichAccount);
                    }
                    SplashScreen splashScreen = new SplashScreen { DataContext = splashScreenVM };
                    splashScreen.Show();
                    splashScreenVM.SplashMessage = "Searching for an RF Explorer device...";
                    DebugLogger.Append(splashScreenVM.SplashMessage);
                    // The splash steps use fixed delays, 1 + 2 + 2 + 2 seconds, plus 2 more when
                    // S3 is reachable, so the messages stay readable; they don't wait on the work
                    // they describe.
                    await Task.Delay(1000);

                    splashScreenVM.SplashMessage = string.Format("Found {0} -- connecting to device...", Device.RadioModule);
                    DebugLogger.Append(splashScreenVM.SplashMessage);
                    await Task.Delay(2000);

                    splashScreenVM.SplashMessage = "Validating registration...";
                    DebugLogger.Append(splashScreenVM.SplashMessage);
                    await Task.Delay(2000);


                    if (canConnectToAmazonS3 == true)
                    {
                        splashScreenVM.SplashMessage = "Check for newer version...";
                        DebugLogger.Append(splashScreenVM.SplashMessage);
                        // Both version fields are set only here, so without S3 access both stay
                        // empty.
                        App.CurrentVersion = AppData.VersionNumber;
                        App.LatestVersion = await VersionWindow.CheckLatestVersion();
                        await Task.Delay(2000);
                    }

                    splashScreenVM.SplashMessage = "Checking remote connection...";
                    DebugLogger.Append(splashScreenVM.SplashMessage);
                    // This is the only delay that takes the splash screen's token. Cancelling it
                    // throws out of the inner sequence to the outer catch, which logs the error
                    // and returns without closing windows.
                    await Task.Delay(2000, splashScreenVM.CancellationToken);

                    DebugLogger.Append("Check sweep points");
                    // Any sweep point count other than 112 shows an error with the actual count
                    // and closes every window.
                    if (112 != Device.SweepPoints)
                    {
                        await Support.ErrorMessage_RFExplorer_InvalidSweepSteps((int)Device.SweepPoints);
                        splashScreen.Close();
                        Support.CloseAllWindows();
                        return;
                    }

                    try
                    {
                        DebugLogger.Append("Check licensing: 101");
                        // The using block disposes the registration result once the success or
                        // failure handling finishes, including after the awaited message boxes.
                        using (MyLicensing.Foo foo = await MyLicensing.HandleRegistration(splashScreen))
                        {
                            DebugLogger.Append("Check licensing: 102");
                            if (foo.Result == true)
                            {
                                int iNHostnames = 10;

                                DebugLogger.Append("Check licensing: 103");
                                // Scan data and settings paths are composed after registration
                                // success whether or not the internet is reachable, so offline
                                // runs still have valid file names.
                                MyLicensing.ComposeScanDataFolderAndFiles(AppData.WhichApp, ref AppData.LicenseKeyFolder, ref AppData.Filename_DATA, ref AppData.Filename_SETTINGS, ref AmazonStats.Filename_STATS);
                                if (canConnectToInternet == true)
                                {
                                    DebugLogger.Append("Check licensing: 104");
                                    // Settings are downloaded into the same file that ReadSettings
                                    // then parses, so the download must finish before the read.
                                    await RemoteS3.DownloadSettings(AppData.WhichAccount, AppData.LicenseKeyFolder, AppData.Filename_SETTINGS);

                                    await ScanData.ReadSettings(AppData.Filename_SETTINGS);
                                    DebugLogger.Append("Check licensing: 105");
                                    // AppData.Hostnames is read at indexes 0 to 9. The first
                                    // hostname that validates becomes the FTP host and ends the
                                    // loop; if none does, MY_FTP_HOSTNAME keeps its previous
                                    // value.
                                    for (int i = 0; i < iNHostnames; ++i)
                                    {
                                        MyFTP myFTP;

                                        string strHostname = AppData.Hostnames[i];

                                        myFTP = new MyFTP();
                                        if (await MyFTP.IsValidHostname(strHostname) == true)
                                        {
                                            MyFTP.MY_FTP_HOSTNAME = strHostname;
                                            break;
                                        }
                                    }
                                }
                                DebugLogger.Append("Check licensing: 106");
                                splashScreen.Close();

                                DebugLogger.Append("Check latest version...");
                                string strVersionCurrent = App.CurrentVersion.Replace(".", "");
                                string strVersionAvailable = App.LatestVersion.Replace(".", "");
                                int iVersionCurrent = 0;
                                int iVersionAvailable = 0;
                                if (Int32.TryParse(strVersionCurrent, out iVersionCurrent) == true && Int32.TryParse(strVersionAvailable, out iVersionAvailable) == true)
                                {
                                    if (iVersionAvailable != iVersionCurrent)
                                    {
                                        DebugLogger.Append("Connection success #1...");
                                        string strMessage1 = string.Format("New version ({0}) avalialble. Check for updates under 'Help' menu.", App.LatestVersion);
                                        string strMessage = string.Format("Registration succeeded...                                          \n\n{0}", strMessage1);
                                        await MyMessageBox.ShowSimple("SUCCESS", strMessage, 500, 800);
                                    }
                                    else
                                    {
                                        DebugLogger.Append("Connection success #2...");
                                        await MyMessageBox.ShowSimple("SUCCESS", "Registration succeeded...                                          ", 500, 800);
                                    }
                                }
                                else
                                {
                                    DebugLogger.Append("Connection success #2...");
                                    await MyMessageBox.ShowSimple("SUCCESS", "Registration succeeded...                                          ", 500, 800);
                                }
                                // Set only after the success message box is dismissed, so code
                                // reading this flag during the dialog still sees false.
                                AppData.DidLicensingSucceed = true;
                            }
                            else if (foo.Result == false)
                            {
                                // Failed registration closes the splash first so the FAIL dialog
                                // is not hidden behind it, then closes every window.
                                splashScreen.Close();
                                DebugLogger.Append("Registration failed...");
                                await MyMessageBox.ShowSimple("FAIL", "Registration failed...                                          ", 500, 800);
                                Support.CloseAllWindows();
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors inside licensing also close all windows, unlike the outer catch,
                        // which only logs.
                        Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                        Support.CloseAllWindows();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                    return;
                }
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
