/*
 * Holds application-wide state as static members: the desktop lifetime, the main view model,
 * licensing and scan flags, data file names, status snapshots and references to each secondary
 * window with its view model. None of it has behaviour of its own. Other code reads and writes
 * these members directly, so every value is shared by the whole process and by any thread that
 * touches it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Avalonia.Controls.ApplicationLifetimes;
using TouchstonePro.Views;
using TouchstonePro.ViewModels;
using Avalonia.Threading;
using Avalonia.Platform;
using Avalonia;
using static Avalonia.Common.Licensor;
using System.Security.Principal;

namespace TouchstonePro.Models
{
    public class AppData
    {
        public AppData() { }

        /// <summary>
        /// These are plain int constants rather than an enum, so they are compared as integers.
        /// </summary>
        public static class LicenseStatus { public const int LICENSED = 1; public const int FREE_VERSION = 0; }

        public static IClassicDesktopStyleApplicationLifetime? m_Desktop { get; set; }   // Pointer to 'desktop' object that represents our '.exe'

        public static MainViewModel? OurDataContext { get; set; }

        public static OSPlatform? OurOperatingSystemType { get; set; }

        public static bool IsAppExiting = false;
        public static bool IsPermittedToScan = false;

        public static bool IsTrialVersion = false;
        public static bool EnableCrosshairs = false;
        public static bool SupportsRemoteScanData = false;
        public static string VersionNumber = "00000";
        public static string WhichApp = "Touchstone";
        public static string AmazonRegistrationFolder = "remote-keys-v3";
        public static WhichAWSAccount WhichAccount = WhichAWSAccount.touchstone;
        public static string LicenseKeyFolder = "";
        public static string Filename_LIC = "";
        public static string Filename_INFO = "";
        public static string Filename_DEBUG = "";
        public static string Filename_LOG = "";
        public static string Filename_SERIALS = "";
        public static string Filename_DATA = "";
        /// <summary>
        /// This is the only file name with a default; the other Filename_ fields stay empty until
        /// something assigns them.
        /// </summary>
        public static string Filename_SETTINGS = "__REMOTE.SETTINGS.txt";
        public static bool DidLicensingSucceed = false;
        public static int MaxCountPerDay_Uploads = 100;
        /// <summary>
        /// The array has ten fixed slots, all null until assigned, and writing an index past nine
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string[] Hostnames = new string[10];

        public static AppState OurAppState = AppState.IsStopped;

        // Snapshot the registration and connection status
        public static int RegistrationStatus = -1;
        /// <summary>
        /// Like RegistrationStatus, each of these starts at -1 until a status is recorded.
        /// </summary>
        public static int ConnectStatus = -1;
        public static int SerialStatus = -1;
        public static int VersionStatus = -1;

        public static MainWindow? m_MainWindow { get; set; }

        // References to the secondary windows and their view models
        public static AboutBox? m_AboutBox { get; set; }
        /// <summary>
        /// Each secondary window is stored beside its view model as a nullable pair, so callers
        /// must check for null before using either.
        /// </summary>
        public static AboutViewModel? m_AboutViewModel { get; set; }

        public static LicenseWindow? m_LicenseWindow { get; set; }
        public static LicenseViewModel? m_LicenseViewModel { get; set; }

        public static ConnectWindow? m_ConnectWindow { get; set; }
        public static ConnectViewModel? m_ConnectViewModel { get; set; }

        public static SerialWindow? m_SerialWindow { get; set; }
        public static SerialViewModel? m_SerialViewModel { get; set; }

        public static VersionWindow? m_VersionWindow { get; set; }
        public static VersionViewModel? m_VersionViewModel { get; set; }
    }
}
