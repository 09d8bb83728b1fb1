using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Mail;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MessageBox.Avalonia;
using MessageBox.Avalonia.DTO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SkiaSharp;
using Avalonia.Common;
using TouchstonePro.Models;
using MessageBox.Avalonia.Enums;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;

namespace TouchstonePro.Utilities
{
    //
    // MyLicensing class:
    //

    public class MyLicensing
    {
        /// <summary>
        /// Shared by both Compose..._I helpers. Each one sets it to the same per-app folder on
        /// Windows and macOS; on any other OS the fields here keep their previous values.
        /// </summary>
        static public string LicenseKeyFolder = "";
        static public string Filename_LIC = "";
        static public string Filename_INFO = "";
        static public string Filename_DEBUG = "";
        static public string Filename_LOG = "";
        static public string Filename_SERIALS = "";

        /// <summary>
        /// Set only by ComposeScanDataFolderAndFiles_I. The Data name embeds Licensor's associated
        /// key and S/N, so it is only meaningful after those are populated.
        /// </summary>
        static public string Filename_Data = "";
        static public string Filename_Settings = "";
        static public string Filename_Stats = "";

        //
        // OnTestLicense():
        //

        /// <summary>
        /// For testing purposes only.  This logic is not integrated into normal application operation.
        /// </summary>

        static public async Task OnTestLicense()
        {
            // A null splash screen is accepted; every splash access in the callees is
            // null-guarded.
            using (Foo rc = await MyLicensing.HandleRegistration(null))
            {
                if (rc.Result == true)
                {
                    await MyMessageBox.ShowSimple("SUCCESS", "Registration succeeded...", 500, 800);
                }
                else
                if (rc.Result == false)
                {
                    await MyMessageBox.ShowSimple("FAIL", "Registration failed...", 500, 800);
                }
            }
        }

        //
        // HandleRegistration():
        //

        static public async Task<Foo> HandleRegistration(SplashScreen splashScreen)
        {
            // Warning:  The app version validity test MUST come first as to test against the
            //           current Touchstone app versions v.s the banned listing on the server.

            Foo rcFalse = new Foo();
            // One shared result object per outcome. Foo.Dispose does nothing, so the using blocks
            // in callers only scope the variable.
            rcFalse.Result = false;
            Foo rcTrue = new Foo();
            rcTrue.Result = true;

            // STEP #1e.
            //
            // Invalid app version handling:

            using (Foo rc = await IsValidAppVersion(splashScreen))
            {
                // Environment.Exit ends the process here, so a banned version never reaches the
                // trial or license checks below.
                if (rc.Result == false)
                {
                    Support.CloseAllWindows();
                    Environment.Exit(-1);
                }
            }

            // STEP #3.
            // 
            // Handle trial app version:

            if (AppData.IsTrialVersion == true)
            {
                // In trial mode this method never falls through to the license checks. A passed
                // trial returns at once, and a failed one ends the process, so a trial build never
                // returns false from here.
                using (Foo rc = await HandleTrialPeriod(splashScreen))
                {
                    if (rc.Result == false)
                    {
                        Support.CloseAllWindows();
                        Environment.Exit(-1);
                    }
                    else
                    {
                        return rc;
                    }
                }
            }


            // STEP #2.
            //
            // Validate the RF Explorer device connected to the PC and extract the S/N for
            // licensing purposes -- that is the S/N of the attached device will be compared
            // to the S/N associated with the license key on the license server.

            string strWhichApp = "Touchstone";
            // Bucket folder holding one object per issued license key. GetObject below checks for
            // the persisted key in it.
            string strLicenseKeyFolder = "touchstone-keys-v3";

            Avalonia.Common.Licensor.WhichAWSAccount eWhichAccount =
                Avalonia.Common.Licensor.WhichAWSAccount.AWS_ACCOUNT_SELVALOR_LICENSE;

            bool canConnectToInternet = false;
            bool canConnectToAmazonS3 = false;

            // Amazon S3 access is probed only when the Internet check passes. So
            // canConnectToAmazonS3 is false whenever canConnectToInternet is false.
            if (Avalonia.Common.Licensor.CanConnectToInternet() == true)
            {
                canConnectToInternet = true;
                canConnectToAmazonS3 = await Avalonia.Common.Licensor.CanAccessAmazonS3(eWhichAccount);
            }

            // Remember the data that was persisted during registration time.

            bool f1 = File.Exists(AppData.Filename_LIC);
            bool f2 = File.Exists(AppData.Filename_INFO);
            string strPersistedSerialNumber = "";
            // Read before any check. Device.SerialNumber must not be null, because .Length is
            // taken on it below.
            string strAttachedSerialNumber = Device.SerialNumber;

            string strPersistedLicenseKey = "";

            // This should never happen, only one file or the other exist -- they're not supposed 
            // to exist independently.

            if (f1 == true && f2 == false)
            {
                // LIC and INFO are written as a pair by CreateAndStore. A lone file is removed so
                // both count as absent and no half-registration is read.
                File.Delete(AppData.Filename_LIC);
                f1 = false;
            }
            else
            if (f1 == false)
            {
                if (f2 == true)
                {
                    File.Delete(AppData.Filename_INFO);
                    f2 = false;
                }
            }

            // STEP #3.  Go and get the persisted license key file contents.

            if (f1 && f2)
            {
                // Stays empty when either file is missing. The "Length > 6" tests below then skip
                // every server-side key check.
                strPersistedLicenseKey = "";
                using (StreamReader sr = new StreamReader(AppData.Filename_INFO))
                {
                    String s = sr.ReadToEnd();
                    // Strips the line ending that StreamWriter.WriteLine added in CreateAndStore,
                    // so the key matches the server object name exactly.
                    strPersistedLicenseKey = s.TrimEnd("\r\n".ToCharArray());
                }

                string strFoundSerialNumber = "";

                using (StreamReader sr = new StreamReader(AppData.Filename_LIC))
                {
                    strFoundSerialNumber = sr.ReadToEnd().TrimEnd("\r\n".ToCharArray());
                    // ProductCode is set before PassPhrase and SaltValue are read, the same order
                    // CreateAndStore and IsValid use. This keeps decryption on the same inputs as
                    // encryption.
                    Avalonia.Common.Encryptor.ProductCode = strWhichApp;

                    CRijndael crypto = new CRijndael(Avalonia.Common.Encryptor.PassPhrase,
                                                     Avalonia.Common.Encryptor.SaltValue);

                    strPersistedSerialNumber = crypto.DecryptString(strFoundSerialNumber);
                }
            }

            // STEP #4.  Go get the associated license file for the 
            //           persisted license key found in step #3, if any.

            //
            // Is the persisted key revoked?  If so then delete the key info files
            // from the search path.
            //

            bool doAmazonLicenseKeyCheck = false;

            if (canConnectToInternet == true) 
            {
                if (canConnectToAmazonS3 == true) 
                {
                    // A key of 6 characters or fewer, including the empty one from a missing INFO
                    // file, is never sent to the server.
                    if (strPersistedLicenseKey.Length > 6) 
                    {
                        doAmazonLicenseKeyCheck = true;
                    }
                }
            }

            if (doAmazonLicenseKeyCheck == true)
            {
                bool rv = await Avalonia.Common.Licensor.GetObject(eWhichAccount, strLicenseKeyFolder, strPersistedLicenseKey);

                if (rv == false)
                {
                    // A key missing from the server also wipes the local LIC, INFO and SERIALS
                    // files, so the next launch starts unregistered.
                    Delete(strWhichApp);

                    string strMessage = string.Format("The persisted license key {0} is not valid.",
                        strPersistedLicenseKey);

                    await MyMessageBox.ShowSimple("INVALID LICENSE KEY", strMessage, 500, 800);

                    return rcFalse;
                }
            }

            //
            // Verify a valid, attached device and the user has the right to load Touchstone.
            //

            if (Device.SerialNumber.Length < 10)
            {
                await MyMessageBox.ShowCouldNotConnect();

                return rcFalse;
            }

            // Have a device but cannot do anything requiring Internet access.

            if (canConnectToInternet == false && (IsValid(strWhichApp, Device.SerialNumber) == false))
            {
                string strMessage = string.Format("The application needs to register the license key with the license server in the clouds -- however, there is no Internet connection.\n" +
                                                  "\n" +
                                                  "Please connect to the Internet and use your license key to register the application.",
                                                  new object[] { });

                await MyMessageBox.ShowSimple("NO INTERNET", strMessage, 500, 800);

                return rcFalse;
            }

            // Have a device but cannot do anything requiring Internet access and there is prior registration.

            if (canConnectToInternet == false && (IsValid(strWhichApp, Device.SerialNumber) == true))
            {
                // The app launches this once, but the local files are deleted, so the next launch
                // must register again online.
                string strMessage = string.Format("The application needs to validate the S/N with the license server in the clouds -- however, there is no Internet connection.\n" +
                                                  "\n" +
                                                  "The good news is the application will launch this time.  The bad news is that " +
                                                  "next time will require an Internet connection and that you re-enter the license key.",
                                                  new object[] { });

                await MyMessageBox.ShowSimple("NO INTERNET", strMessage, 500, 800);

                Delete(strWhichApp);

                return rcTrue;
            }

            // Have a device and would like to connect to the Internet but there is no server.

            if (canConnectToAmazonS3 == false && (IsValid(strWhichApp, Device.SerialNumber) == false))
            {
                string strMessage = string.Format("The application needs to register the license key with the license server in the clouds -- however, the Amazon server is not currently available.\n" +
                                                  "\n" +
                                                  "Please check again for access to the Amazon server and use your license key to register the application.",
                                                  new object[] { });

                await MyMessageBox.ShowSimple("NO SERVER", strMessage, 500, 800);

                return rcFalse;
            }

            // Have a device and would like to connect to the Internet but there is no server and we already have a valid serial number.

            if (canConnectToAmazonS3 == false && (IsValid(strWhichApp, Device.SerialNumber) == true))
            {
                string strMessage = string.Format("The application needs to validate the S/N with the license server in the clouds -- however, there is no Internet connection.\n" +
                                                  "\n" +
                                                  "The good news is the application will launch this time.  The bad news is that " +
                                                  "next time will require an Internet connection and that you re-enter the license key.",
                                                  new object[] { });

                await MyMessageBox.ShowSimple("NO SERVER", strMessage, 500, 800);

                Delete(strWhichApp);

                // Unlike the offline branch above, this one also sets RegistrationStatus to 1
                // before returning.
                AppData.RegistrationStatus = 1; // Will cause Touchstone to launch without any registration.

                return rcTrue;
            }

            bool doAmazonLicenseKeyCheck2 = false;

            if (canConnectToInternet == true) 
            {
                if (canConnectToAmazonS3 == true) 
                {
                    if (strPersistedLicenseKey.Length > 6) 
                    {
                        doAmazonLicenseKeyCheck2 = true;
                    }
                }
            }

            bool isDeactivated = false;

            // This check runs only for a persisted key longer than 6 characters and with S3
            // reachable, the same condition as the first key check.
            if (doAmazonLicenseKeyCheck2 == true)
            {
                bool rv = await Avalonia.Common.Licensor.IsDeactivated(eWhichAccount, strPersistedLicenseKey);

                if (rv == true)
                {
                    // Delete the local file as it is no longer valid...

                    Delete(strWhichApp);

                    string strMessage = string.Format(@"The license key {0} has been deactivated.  Registration requires a valid license key.",
                        strPersistedLicenseKey);

                    await MyMessageBox.ShowSimple("DEACTIVATED LICENSE", strMessage, 500, 800);

                    // A deactivated key skips the S/N comparison and falls through to the license
                    // window.
                    isDeactivated = true;
                }
            }

            if (isDeactivated == false)
            {
                // Test if all available data validates:

                bool doAmazonLicenseKeyCheck3 = false;

                if (canConnectToInternet == true) 
                {
                    if (canConnectToAmazonS3 == true)
                    {
                        // All three values must exceed 6 characters. AssociatedSerialNumber is
                        // read from Licensor as it stands at this point; this method never sets
                        // it.
                        if ((strPersistedLicenseKey.Length > 6) &&
                            (Avalonia.Common.Licensor.AssociatedSerialNumber.Length > 6) &&
                            (strAttachedSerialNumber.Length > 6))
                        {
                            doAmazonLicenseKeyCheck3 = true;
                        }
                    }
                }

                if (doAmazonLicenseKeyCheck3 == true)
                {
                    // From the AWS license object extract the S/N associated from a prior registration.

                    if (Avalonia.Common.Licensor.AssociatedSerialNumber.Equals(strAttachedSerialNumber) == false)
                    {
                        // Serial number Attached v.s Associated (after Registration)

                        string strMessage = string.Format("The serial number {0} for the attached device does not match with " +
                                                          "the license key {1}.  Each license key can be associated with only one RF Explorer S/N.",
                                                          strAttachedSerialNumber, strPersistedLicenseKey);

                        await MyMessageBox.ShowSimple("S/N MISMATCH", strMessage, 500, 800);;
                    }
                    else
                    if (Avalonia.Common.Licensor.AssociatedSerialNumber.Equals(strPersistedSerialNumber) == false)
                    {
                        // Serial number Persisted v.s Associated (after Registration)

                        string strMessage = string.Format("The serial number {0} for the attached device does not match with " +
                                                          "the license key {1}.  Each license key can be associated with only one RF Explorer S/N.",
                                                          strAttachedSerialNumber, strPersistedLicenseKey);

                        await MyMessageBox.ShowSimple("S/N MISMATCH", strMessage, 500, 800);
                    }
                    else
                    {
                        // All matches, good to go...

                        AppData.RegistrationStatus = 1; // Everything matches, the license is valid.

                        return rcTrue;
                    }
                }
                else
                {
                    // Online with a short or missing associated or attached S/N: the local files
                    // are deleted and the license window opens.
                    if (canConnectToInternet == true)
                    {
                        if (canConnectToAmazonS3 == true)
                        {
                            if (strPersistedLicenseKey.Length > 6)
                            {
                                Delete(strWhichApp);
                            }
                        }
                    }
                }
            }

            //
            // A S/N in the file may have conflicts.  Either the attached device is invalid, the license key
            // has been deactivated, or the license key is mismatched with the device.
            //

            //
            // Show GUI:
            //

            if (splashScreen != null)
            {
                splashScreen.Hide();
            }

            // Reached on any outcome above that did not return: no key, deactivated key, or S/N
            // mismatch.
            LicenseWindow window = new LicenseWindow()
            {
                DataContext = AppData.m_LicenseViewModel,
            };

            AppData.m_LicenseWindow = window;

            // -1 means "no decision yet". The loop below only ends once something outside this
            // method sets another value.
            AppData.RegistrationStatus = -1; // inside while loop below...

            window.Show();

            // Polls once per second. Any value other than 1 counts as failure.
            while (AppData.RegistrationStatus == -1)
            {
                await Task.Delay(1000);
            }

            if (AppData.RegistrationStatus == 1)
            {
                return rcTrue;
            }
            else
            {
                return rcFalse;
            }

            // --- end of method -----------
        }

        //
        // HandleTrialPeriod():
        //

        static public async Task<Foo> HandleTrialPeriod(SplashScreen splashScreen)
        {
            Foo rcFalse = new Foo();
            rcFalse.Result = false;
            Foo rcTrue = new Foo();
            rcTrue.Result = true;

            //
            // This logic will run Touchstone as normal (no license required) so long as
            // the following criteria is met: 
            //
            // Special trial period -- up to (3) times on the same device.
            //

            //
            // SERVER FILES / PROCEDURE:
            //
            //  On each trial launch the app creates a file in the trial folder named 
            //  for the device's serial number and the launch count, e.g.:
            //
            //   RFE1234567890.1
            //   RFE1234567890.2
            //   RFE1234567890.3
            //

            string strSerialFolder = "trial-touchstonestd";

            Avalonia.Common.Licensor.WhichAWSAccount eWhichAccount =
                Avalonia.Common.Licensor.WhichAWSAccount.AWS_ACCOUNT_SELVALOR_LICENSE;

            bool canConnectToInternet = false;
            bool canConnectToAmazonS3 = false;

            if (Avalonia.Common.Licensor.CanConnectToInternet() == true)
            {
                canConnectToInternet = true;
                canConnectToAmazonS3 = await Avalonia.Common.Licensor.CanAccessAmazonS3(eWhichAccount);
            }


            // STEP #2.
            //
            // Validate the RF Explorer device connected to the PC and extract the S/N for
            // trial counting purposes.

            string strAttachedSerialNumber = Device.SerialNumber;


            // STEP #4.  

            if (Device.SerialNumber.Length < 10)
            {
                if (splashScreen != null)
                {
                    splashScreen.Hide();
                }

                await MyMessageBox.ShowCouldNotConnect();

                return rcFalse;
            }

            // Unlike the version check, the trial check fails when offline; a trial launch is
            // never granted without the server.
            if (canConnectToInternet == false)
            {
                if (splashScreen != null)
                {
                    splashScreen.Hide();
                }

                string strMessage = string.Format("The application needs to communicate with the trial server in the clouds -- however, there is no Internet connection.\n" +
                                                  "\n" +
                                                  "Please connect to the Internet and try again.",
                                                  new object[] { });

                await MyMessageBox.ShowSimple("NO INTERNET", strMessage, 500, 800);

                return rcFalse;
            }

            if (canConnectToAmazonS3 == false)
            {
                if (splashScreen != null)
                {
                    splashScreen.Hide();
                }

                string strMessage = string.Format("The application needs to communicate with the trial server in the clouds -- however, the server is not currently available.\n" +
                                                  "\n" +
                                                  "Please try again later.",
                                                  new object[] { });

                await MyMessageBox.ShowSimple("NO SERVER", strMessage, 500, 800);

                return rcFalse;
            }

            Avalonia.Common.Licensor.BucketList bucketList =
                await Avalonia.Common.Licensor.ListBucketContentsAsync(eWhichAccount, strSerialFolder, strAttachedSerialNumber);

            // Each trial launch leaves one object for this serial on the server, so the object
            // count is the number of launches used.
            int iCount_Keys = bucketList.contents.Count;

            // Three or more objects end the trial. With 0, 1 or 2 objects the launch is allowed
            // and one more object is recorded.
            if (iCount_Keys >= 3)
            {
                if (splashScreen != null)
                {
                    splashScreen.Hide();
                }

                string strMessage = string.Format("The trial period has ended with 3 launches " +
                                                  "of the application for RF Explorer device {0}.\n" +
                                                  "\n" +
                                                  "Thank you for trying Touchstone.",
                                                  Device.SerialNumber);

                await MyMessageBox.ShowSimple("TRIAL ENDED", strMessage, 500, 800);

                return rcFalse;
            }
            else
            {
                // Numbered from 1. If two objects already exist, this creates "<serial>.3" and the
                // message says 3 of 3.
                string strUsrAssignedKeyValue = String.Format("{0}.{1}", strAttachedSerialNumber, (iCount_Keys + 1));

                bool retVal = await Avalonia.Common.Licensor.CreateObject(eWhichAccount, strSerialFolder, strUsrAssignedKeyValue);

                if (splashScreen != null)
                {
                    splashScreen.Hide();
                }

                string strMessage = string.Format("The trial period is active -- you have used " +
                                                  "{0} of 3 available application launches " +
                                                  "for RF Explorer device {1}.\n" +
                                                  "\n" +
                                                  "Thank you for trying Touchstone.",
                                                  iCount_Keys + 1, Device.SerialNumber);


                await MyMessageBox.ShowSimple("TRIAL ACTIVE", strMessage, 500, 800);

                return rcTrue;
            }

            // --- end of method -----------
        }

        //
        // IsValidAppVersion():
        //

        static public async Task<Foo> IsValidAppVersion(SplashScreen splashScreen)
        {
            Foo rcFalse = new Foo();
            rcFalse.Result = false;
            Foo rcTrue = new Foo();
            rcTrue.Result = true;

            //
            // This logic will run Touchstone as normal so long as the following criteria is met: 
            //
            // The Touchstone app version must not be listed in the banned list on the server;
            // a listed version requires a (soft) emergency shutdown of Touchstone.
            //

            //
            // SERVER FILES / PROCEDURE:
            //
            //  invalid-app-version/TOUCH-xx.xx.xxxxx
            //

            string strInvalidVersionFolder = "invalid-app-version";

            Avalonia.Common.Licensor.WhichAWSAccount eWhichAccount =
                Avalonia.Common.Licensor.WhichAWSAccount.AWS_ACCOUNT_SELVALOR_LICENSE;

            bool canConnectToInternet = false;
            bool canConnectToAmazonS3 = false;

            if (Avalonia.Common.Licensor.CanConnectToInternet() == true)
            {
                canConnectToInternet = true;
                canConnectToAmazonS3 = await Avalonia.Common.Licensor.CanAccessAmazonS3(eWhichAccount);
            }

            // Object name checked in the banned folder. If VersionNumber is "1.2.3", the name is
            // "TOUCH-1.2.3".
            string strInvalidVersionFile = String.Format("TOUCH-{0}", AppData.VersionNumber);

            // Without a connection the banned list cannot be read, and the version is accepted.
            if ((canConnectToInternet == false) || (canConnectToAmazonS3 == false))
            {
                return rcTrue;
            }

            Avalonia.Common.Licensor.BucketList bucketList =
                await Avalonia.Common.Licensor.ListBucketContentsAsync(eWhichAccount, strInvalidVersionFolder, strInvalidVersionFile);

            int iCount_Keys = bucketList.contents.Count;

            // Any matching object, even one, marks this version banned. HandleRegistration then
            // ends the process.
            if (iCount_Keys >= 1)
            {
                //
                // Invalid version flag found on the server -- the desktop app must shutdown immediately:
                //

                if (splashScreen != null)
                {
                    splashScreen.Hide();
                }

                string strMessage1 = "https://downloads.example/touchstone-std/";

                string strMessage = string.Format("This version of the application is no longer valid. Please download / install an updated version of the application by visiting the link below:\n" +
                                                  "\n" +
                                                  "{0}",
                                                  (object)strMessage1);

                await MyMessageBox.ShowSimple("INVALID VERSION", strMessage, 500, 800);

                return rcFalse;
            }
            else
            {
                //
                // Normal condition, continue startup procedure...
                //

                return rcTrue;
            }

            // --- end of method -----------
        }

        //
        // ComposePersistedLicenseKeyFolderAndFiles():
        //

        public static void ComposePersistedLicenseKeyFolderAndFiles(string strWhichApp,
                                                                    ref string strLicenseKeyFolder, ref string strFilename_LIC,
                                                                    ref string strFilename_INFO, ref string strFilename_DEBUG,
                                                                    ref string strFilename_LOG, ref string strFilename_SERIALS)
        {
            // Only Windows and macOS are handled. On any other OS the ref arguments come back
            // unchanged.
            if (AppData.OurOperatingSystemType == OSPlatform.Windows)
            {
                //
                // Store the various license files in a central location common to the Windows user,
                // usually "C:\ProgramData\RFExplorer"
                //

                string strTemp0 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                // Gives "<CommonApplicationData>\<folder>\<app>". All files share the app name,
                // e.g. "<app>.LIC" and "<app>.INFO".
                strLicenseKeyFolder = strTemp0 + "\\RFExplorer\\" + strWhichApp;

                if (Directory.Exists(strLicenseKeyFolder) == false)
                {
                    // Does not exist, so create right away:

                    Directory.CreateDirectory(strLicenseKeyFolder);
                }

                strFilename_LIC = strLicenseKeyFolder + "\\" + strWhichApp + ".LIC";
                strFilename_INFO = strLicenseKeyFolder + "\\" + strWhichApp + ".INFO";
                strFilename_DEBUG = strLicenseKeyFolder + "\\" + strWhichApp + ".DEBUG";
                strFilename_LOG = strLicenseKeyFolder + "\\" + strWhichApp + ".LOG";

                strFilename_SERIALS = strLicenseKeyFolder + "\\" + strWhichApp + ".SERIALS";
            }
            else
            if (AppData.OurOperatingSystemType == OSPlatform.OSX)
            {
                //
                // Store the various license files in the local application data folder of the macOS user,
                // falling back to the user's Documents folder.
                //

                string strTemp0 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // A path that is null, shorter than 5 characters or missing is replaced before the
                // folder is built.
                if ((strTemp0 == null) || (strTemp0.Length < 5) || (Directory.Exists(strTemp0) == false))
                {
                    // Go with what we traditionally know for sure.

                    strTemp0 = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + ("/Documents");
                }

                strLicenseKeyFolder = strTemp0 + "/RFExplorer/" + strWhichApp;

                if (Directory.Exists(strLicenseKeyFolder) == false)
                {
                    // Does not exist, so create right away:

                    Directory.CreateDirectory(strLicenseKeyFolder);
                }

                strFilename_LIC = strLicenseKeyFolder + "/" + strWhichApp + ".LIC";
                strFilename_INFO = strLicenseKeyFolder + "/" + strWhichApp + ".INFO";
                strFilename_DEBUG = strLicenseKeyFolder + "/" + strWhichApp + ".DEBUG";
                strFilename_LOG = strLicenseKeyFolder + "/" + strWhichApp + ".LOG";

                strFilename_SERIALS = strLicenseKeyFolder + "/" + strWhichApp + ".SERIALS";
            }
        }

        //
        // ComposeScanDataFolderAndFiles():
        //

        public static void ComposeScanDataFolderAndFiles(string strWhichApp,
                                                         ref string strLicenseKeyFolder,
                                                         ref string strFilename_Data, ref string strFilename_SETTINGS,
                                                         ref string strFilename_STATS)
        {
            if (AppData.OurOperatingSystemType == OSPlatform.Windows)
            {
                //
                // Store the various data files in a central location common to the Windows user,
                // usually "C:\ProgramData\RFExplorer"
                //

                string strTemp0 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                // The same folder as the license files, so data, settings and stats sit next to
                // LIC and INFO.
                strLicenseKeyFolder = strTemp0 + "\\RFExplorer\\" + strWhichApp;

                if (Directory.Exists(strLicenseKeyFolder) == false)
                {
                    // Does not exist, so create right away:

                    Directory.CreateDirectory(strLicenseKeyFolder);
                }

                // With key K and serial S, the name is "K.S.DATA.csv". Empty associated values
                // still produce ".DATA.csv"-style names.
                strFilename_Data = strLicenseKeyFolder + "\\" +
                                   String.Format("{0}.{1}.DATA.csv", Avalonia.Common.Licensor.AssociatedLicenseKey,
                                                                     Avalonia.Common.Licensor.AssociatedSerialNumber);

                strFilename_SETTINGS = strLicenseKeyFolder + "\\__REMOTE.SETTINGS.txt";

                strFilename_STATS = strLicenseKeyFolder + "\\" + "AMAZON_STATS.txt";
            }
            else
            if (AppData.OurOperatingSystemType == OSPlatform.OSX)
            {
                //
                // Store the various data files in the local application data folder of the macOS user,
                // falling back to the user's Documents folder.
                //

                string strTemp0 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                if ((strTemp0 == null) || (strTemp0.Length < 5) || (Directory.Exists(strTemp0) == false))
                {
                    // Go with what we traditionally know for sure.

                    strTemp0 = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + ("/Documents");
                }

                strLicenseKeyFolder = strTemp0 + "/RFExplorer/" + strWhichApp;

                if (Directory.Exists(strLicenseKeyFolder) == false)
                {
                    // Does not exist, so create right away:

                    Directory.CreateDirectory(strLicenseKeyFolder);
                }

                strFilename_Data = strLicenseKeyFolder + "/" +
                                   String.Format("{0}.{1}.DATA.csv", Avalonia.Common.Licensor.AssociatedLicenseKey,
                                                                     Avalonia.Common.Licensor.AssociatedSerialNumber);

                strFilename_SETTINGS = strLicenseKeyFolder + "/__REMOTE.SETTINGS.txt";

                strFilename_STATS = strLicenseKeyFolder + "/AMAZON_STATS.txt";
            }
        }

        //
        // ComposePersistedLicenseKeyFolderAndFiles_I():
        //

        public static void ComposePersistedLicenseKeyFolderAndFiles_I(string strWhichApp)
        {
            // Writes straight into this class's static fields. IsValid, Delete and CreateAndStore
            // rely on these being refreshed before they touch files.
            ComposePersistedLicenseKeyFolderAndFiles(strWhichApp,
                ref LicenseKeyFolder, ref Filename_LIC, ref Filename_INFO, ref Filename_DEBUG, ref Filename_LOG, ref Filename_SERIALS);
        }

        //
        // ComposeScanDataFolderAndFiles_I():
        //

        public static void ComposeScanDataFolderAndFiles_I(string strWhichApp)
        {
            ComposeScanDataFolderAndFiles(strWhichApp,
                ref LicenseKeyFolder,
                ref Filename_Data, ref Filename_Settings,
                ref Filename_Stats);
        }

        //
        // CreateAndStore():
        //

        public static bool CreateAndStore(string strWhichApp, string strLicenseKey, string strSerialNumber)
        {
            bool rc = true;
            string strEncryptedData = "";

            try
            {
                //
                // Create a LIC file holding the encrypted S/N and an INFO file holding the license key,
                // both in the common directory:
                //

                Avalonia.Common.Encryptor.ProductCode = strWhichApp;

                // ProductCode feeds the cipher inputs. A code under 3 characters returns false
                // before any file is touched.
                if (Avalonia.Common.Encryptor.ProductCode.Length < 3)
                {
                    return false;
                }

                CRijndael crypto = new CRijndael(Avalonia.Common.Encryptor.PassPhrase,
                                                 Avalonia.Common.Encryptor.SaltValue);

                // Serial is normalised the same way as in IsValid, so the same device always
                // encrypts to the same text.
                strSerialNumber = crypto.RemoveExtraneousCharacters(strSerialNumber);

                string tmp = crypto.EncryptString(strSerialNumber);

                // Trimmed so the stored LIC text matches the trimmed value IsValid produces for
                // comparison.
                strEncryptedData = tmp.Trim(new char[] { '\r', '\n', '\t', ' ' });

                ComposePersistedLicenseKeyFolderAndFiles_I(strWhichApp);

                if (Directory.Exists(LicenseKeyFolder) == false)
                {
                    // Does not exist, so create right away:

                    Directory.CreateDirectory(LicenseKeyFolder);
                }

                // Delete previous if found:

                if (File.Exists(Filename_LIC) == true)
                {
                    // Old files are removed first. LIC is then written before INFO, so a failure
                    // in between leaves a lone LIC that HandleRegistration deletes as an orphan.
                    File.Delete(Filename_LIC);
                }

                // Delete previous if found:

                if (File.Exists(Filename_INFO) == true)
                {
                    File.Delete(Filename_INFO);
                }

                // Create new:

                using (StreamWriter outputFile = new StreamWriter(Filename_LIC, false))
                {
                    outputFile.WriteLine(strEncryptedData.ToString());
                }

                // Create new:

                using (StreamWriter outputFile = new StreamWriter(Filename_INFO, false))
                {
                    outputFile.WriteLine(strLicenseKey);
                }

                // Self-test before returning

                crypto.DecryptString(strEncryptedData);

                using (StreamReader sr = new StreamReader(Filename_LIC))
                {
                    // Read and recover the decrypted string but never use to validate against S/N (as we don't know that here).
                    // Just a test to see if it fails...

                    String strFoundSerialNumber = sr.ReadToEnd().TrimEnd("\r\n".ToCharArray());

                    // This checks that the text as read back from disk, after trimming the line
                    // ending, still decrypts.
                    crypto.DecryptString(strFoundSerialNumber);
                }

                rc = true;
            }
            catch (Exception ex)
            {
                string strMessage = string.Format("ERROR: File:{0}, Line{1}, Message: {2}", S3Utils.__FILE__(), S3Utils.__LINE__(), ex.Message);

                MessageBoxManager.GetMessageBoxStandardWindow("PERSIST ERROR", strMessage,
                                                              ButtonEnum.Ok, Icon.None,
                                                              WindowStartupLocation.CenterScreen).ShowDialog(AppData.m_MainWindow);

                rc = false;
            }

            return rc;
        }

        //
        // IsValid():
        //

        public static bool IsValid(string strWhichApp, string strSerialNumber)
        {
            // Any exception, including I/O or cipher errors, shows a message box and returns
            // false. Callers cannot tell an error from "not registered".
            bool rc = true;
            string strEncryptedData = "";

            try
            {
                //
                // Encrypt the incoming device S/N to compare with the local license file; the device
                // is valid only if the encrypted S/N matches the persisted one.
                //

                Avalonia.Common.Encryptor.ProductCode = strWhichApp;

                if (Avalonia.Common.Encryptor.ProductCode.Length < 3)
                {
                    return false;
                }

                CRijndael crypto = new CRijndael(Avalonia.Common.Encryptor.PassPhrase,
                                                 Avalonia.Common.Encryptor.SaltValue);

                strSerialNumber = crypto.RemoveExtraneousCharacters(strSerialNumber);

                // The check compares ciphertexts, not plain S/Ns. It holds only if EncryptString
                // gives the same output for the same input and ProductCode.
                string tmp = crypto.EncryptString(strSerialNumber);

                strEncryptedData = tmp.Trim(new char[] { '\r', '\n', '\t', ' ' });

                // Recomposes the paths on every call. HandleRegistration calls this up to four
                // times per launch.
                ComposePersistedLicenseKeyFolderAndFiles_I(strWhichApp);

                if (Directory.Exists(LicenseKeyFolder) == false)
                {
                    // Does not exist, so cannot pass...

                    return false;
                }

                if (File.Exists(Filename_LIC) == false)
                {
                    // No local license file, so cannot pass...

                    return false;
                }

                string strFoundSerialNumber = "";

                // TrimEnd removes the line ending WriteLine added in CreateAndStore, so the
                // comparison is against the bare encrypted text.
                using (StreamReader sr = new StreamReader(Filename_LIC))
                {
                    // Found the local license file:

                    strFoundSerialNumber = sr.ReadToEnd().TrimEnd("\r\n".ToCharArray());
                }

                //
                // Test against the device S/N:
                //

                if (strFoundSerialNumber.Equals(strEncryptedData.ToString()) == false)
                {
                    // The device isn't legit and never has been...

                    return false;
                }

                rc = true;
            }
            catch (Exception ex)
            {
                string strMessage = string.Format("ERROR: File:{0}, Line{1}, Message: {2}", S3Utils.__FILE__(), S3Utils.__LINE__(), ex.Message);

                MessageBoxManager.GetMessageBoxStandardWindow("PERSIST ERROR", strMessage,
                                                              ButtonEnum.Ok, Icon.None,
                                                              WindowStartupLocation.CenterScreen).ShowDialog(AppData.m_MainWindow);

                rc = false;
            }

            return rc;
        }

        //
        // Delete():
        //

        public static bool Delete(string strWhichApp)
        {
            bool rc = true;

            try
            {
                // Deletes the LIC, INFO and SERIALS files. DEBUG and LOG are kept. A missing file
                // is not an error.
                ComposePersistedLicenseKeyFolderAndFiles_I(strWhichApp);

                // Delete if found:

                if (File.Exists(Filename_LIC) == true)
                {
                    File.Delete(Filename_LIC);
                }

                // Delete if found:

                if (File.Exists(Filename_INFO) == true)
                {
                    File.Delete(Filename_INFO);
                }

                // Delete if found:

                if (File.Exists(Filename_SERIALS) == true)
                {
                    File.Delete(Filename_SERIALS);
                }

                rc = true;
            }
            catch (Exception ex)
            {
                string strMessage = string.Format("ERROR: File:{0}, Line{1}, Message: {2}", S3Utils.__FILE__(), S3Utils.__LINE__(), ex.Message);

                MessageBoxManager.GetMessageBoxStandardWindow("PERSIST ERROR", strMessage,
                                                              ButtonEnum.Ok, Icon.None,
                                                              WindowStartupLocation.CenterScreen).ShowDialog(AppData.m_MainWindow);

                rc = false;
            }

            return rc;
        }

        //
        // Foo class:
        //

        public sealed class Foo : IDisposable
        {
            public Boolean Result;

            /// <summary>
            /// Defaults to false, so a freshly created Foo reads as failure.
            /// </summary>
            public Foo() { Result = false; }
            public void Dispose() { }
        }

    }
}
