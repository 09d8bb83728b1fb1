/*
 * Tests the licence path: the licence window's Submit checks, the registration flow that
 * HandleRegistration starts, storing, validating and deleting a licence with MyLicensing, and a
 * File menu command. The constructor points XDG_DATA_HOME at a fresh temp folder before composing
 * the licence file paths, then sets the simulated serial and a new LicenseViewModel. Dispose
 * clears the variable and deletes the folder along with any licence files a test wrote. Message
 * boxes are found as the last window owned by the main window. Dispatcher jobs are run before
 * reading one and after closing it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;
using Xunit;

namespace TouchstonePro.Tests
{
    // Licence files go only to a temp folder (the local application data folder App composes them
    // under) and are removed with it.
    public class StartPathTests : IDisposable
    {
        /// <summary>
        /// The serial a stored licence is tied to. IsValid rejects any other serial.
        /// </summary>
        const string Serial = "SIM0112A7F3K9";
        readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        public StartPathTests()
        {
            // This must precede composing the file names, so that Filename_LIC starts with this
            // test's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);
            AppData.OurOperatingSystemType = OSPlatform.OSX;
            MyLicensing.ComposePersistedLicenseKeyFolderAndFiles(AppData.WhichApp, ref AppData.LicenseKeyFolder, ref AppData.Filename_LIC, ref AppData.Filename_INFO, ref AppData.Filename_DEBUG, ref AppData.Filename_LOG, ref AppData.Filename_SERIALS);
            Device.SerialNumber = Serial;
            // Each test gets a new view model, so a cancel or typed input from one test does not
            // carry over.
            AppData.m_LicenseViewModel = new LicenseViewModel();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            // Deletes recursively, removing the licence files together with the folder.
            Directory.Delete(_dir, true);
        }

        static MainWindow ShowMainWindow()
        {
            var w = new MainWindow { DataContext = new MainViewModel() };
            AppData.m_MainWindow = MainViewModel._ourMainWindow = w;
            w.Show();
            return w;
        }

        // Title of the message box open over the main window, which is then closed.
        static string CloseMessageBox(Window main)
        {
            // Runs queued UI work so the message box is open and owned before it is looked up.
            Dispatcher.UIThread.RunJobs();
            var box = main.OwnedWindows.Last();
            box.Close();
            Dispatcher.UIThread.RunJobs();
            return box.Title;
        }

        [AvaloniaFact]
        public void LicenseWindowSubmit_RefusesBadEmailWrongLengthKeyAndUnknownKey()
        {
            var main = ShowMainWindow();
            // The status must still be -1 after every refused submit.
            AppData.RegistrationStatus = -1;
            var win = new LicenseWindow { DataContext = AppData.m_LicenseViewModel };
            win.Show();
            var email = win.FindControl<TextBox>("txtEmail");
            var key = win.FindControl<TextBox>("txtLicenseKey");
            Assert.Equal(Serial, win.FindControl<TextBox>("txtSerialNumber").Text);

            // An empty address and one without an @ both give INVALID EMAIL and keep the key. A
            // six-character key gives INVALID LICENSE KEY and is kept. A key of the right length
            // that is refused has its text replaced by the message.
            foreach (var (mail, typed, title, keyAfter) in new[] {
                ("", "ABCDEF123456", "INVALID EMAIL", "ABCDEF123456"),
                ("bob.example.com", "ABCDEF123456", "INVALID EMAIL", "ABCDEF123456"),
                ("bob@example.com", "ABC123", "INVALID LICENSE KEY", "ABC123"),
                ("bob@example.com", "ABCDEF123456", "INVALID LICENSE KEY", "Invalid license key") })   // server refuses
            {
                email.Text = mail;
                key.Text = typed;
                win.FindControl<Button>("BtnSubmit").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Assert.Equal(title, CloseMessageBox(main));
                Assert.Equal(keyAfter, key.Text);
            }
            Assert.Equal(-1, AppData.RegistrationStatus);
            Assert.False(File.Exists(AppData.Filename_LIC));
            Assert.True(win.IsVisible);
        }

        [AvaloniaFact]
        public async Task LicenseViewModelOnCancel_EndsHandleRegistrationAsFailed()
        {
            ShowMainWindow();
            // With no licence stored, registration waits on the licence window, so it must still
            // be pending after 1.5 seconds.
            var registration = MyLicensing.HandleRegistration(null);
            await Task.Delay(1500);
            Assert.False(registration.IsCompleted);
            Assert.True(AppData.m_LicenseWindow.IsVisible);

            AppData.m_LicenseViewModel.OnCancel();
            // The wait is capped at 3 seconds, so a registration that never ends fails the
            // assertion instead of blocking the run.
            await Task.WhenAny(registration, Task.Delay(3000));
            Assert.True(registration.IsCompleted);
            using var result = await registration;
            Assert.False(result.Result);
            Assert.False(AppData.m_LicenseWindow.IsVisible);
            Assert.NotEqual(AppData.LicenseStatus.LICENSED, AppData.RegistrationStatus);
        }

        [AvaloniaFact]
        public async Task HandleRegistration_WithAStoredLicenceForTheDevice_IsRefusedAndDeletesIt()
        {
            var main = ShowMainWindow();
            // A licence for this very serial is stored first, yet HandleRegistration is expected
            // to refuse it and delete both the LIC and INFO files.
            Assert.True(MyLicensing.CreateAndStore(AppData.WhichApp, "ABCDEF123456", Serial));

            var registration = MyLicensing.HandleRegistration(null);
            Assert.Equal("INVALID LICENSE KEY", CloseMessageBox(main));
            using var result = await registration;
            Assert.False(result.Result);
            Assert.False(File.Exists(AppData.Filename_LIC) || File.Exists(AppData.Filename_INFO));
        }

        [AvaloniaFact]
        public void MyLicensing_StoredLicenceIsValidOnlyForItsSerialUntilDeleted()
        {
            Assert.True(MyLicensing.CreateAndStore(AppData.WhichApp, "ABCDEF123456", Serial));
            Assert.StartsWith(_dir, MyLicensing.Filename_LIC);
            Assert.True(MyLicensing.IsValid(AppData.WhichApp, Serial));
            // A different serial must not validate against the same stored licence.
            Assert.False(MyLicensing.IsValid(AppData.WhichApp, "SIM0240B2D8Q4"));

            // After deletion both files are gone, and the original serial no longer validates.
            Assert.True(MyLicensing.Delete(AppData.WhichApp));
            Assert.False(File.Exists(MyLicensing.Filename_LIC) || File.Exists(MyLicensing.Filename_INFO));
            Assert.False(MyLicensing.IsValid(AppData.WhichApp, Serial));
        }

        [AvaloniaFact]
        public void FileMenu_RemoveReservedFrequencies_ReachesImports()
        {
            AppData.RegistrationStatus = 1;
            var main = ShowMainWindow();
            // Two reserved frequencies are added so that the command visibly empties the list and
            // the count label drops to 0.
            Intermod.ReservedFrequenciesList_FrequenciesMHz.AddRange(new[] { 520.125, 545.5 });

            var file = main.GetVisualDescendants().OfType<MenuItem>().First(m => (string)m.Header == "File");
            // The submenu items exist as logical descendants only after the File item is opened
            // and the dispatcher has run.
            file.Open();
            Dispatcher.UIThread.RunJobs();
            file.GetLogicalDescendants().OfType<MenuItem>().First(m => (string)m.Header == "Remove Reserved Frequencies")
                .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            Dispatcher.UIThread.RunJobs();

            Assert.Empty(Intermod.ReservedFrequenciesList_FrequenciesMHz);
            Assert.Equal("Reserved Freqs: 0", (string)main.GetLogicalDescendants().OfType<Label>().First(l => l.Name == "lblCountReservedFreqs").Content);
        }
    }
}
