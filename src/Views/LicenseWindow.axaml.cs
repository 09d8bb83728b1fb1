/*
 * Runs the license registration window: it shows the attached device's serial number, checks the
 * email and license key the user enters, and registers the key against that serial. A tunnel
 * text-input handler clears any red error styling as soon as the user types again. On each button
 * click the LIC and INFO files are deleted first; only the BtnSubmit button then goes through the
 * checks. The checks run in order: email, key length, deactivation, serial match, key existence.
 * Only when all pass are the key and serial recorded and stored, the registration status set to
 * LICENSED, and the window closed.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using System;
using Avalonia.Threading;
using Avalonia.Media;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Mail;
using TouchstonePro.Utilities;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using TouchstonePro.ViewModels;
using TouchstonePro.Models;
using Avalonia.Common;
using System.Security.Cryptography;

namespace TouchstonePro.Views
{
    public partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            InitializeComponent();

            // Tunnel routing lets the window see text input before the focused text box does, so
            // typing into any of its boxes resets the error styling set by btn_OnClick.
            this.AddHandler(InputElement.TextInputEvent, ViewBlock_TextInput, RoutingStrategies.Tunnel);

            var txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");
            if (txtSerialNumber != null)
            {
                // This only fills the box for display; btn_OnClick reads Device.SerialNumber again
                // rather than this box's text.
                txtSerialNumber.Text = Device.SerialNumber;
            }
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }


        /// <summary>
        /// MailAddress throws on null, empty or malformed input, and any exception is turned into
        /// false, so "" and null both count as invalid.
        /// </summary>
        private static bool IsValidEmailAddress(string strEmailAddress)
        {

            bool rtnValid = true;
    
            try
            {
                MailAddress m = new MailAddress(strEmailAddress);
            }
            catch
            {
                rtnValid = false;
            }
            return rtnValid;
        }

        public async void btn_OnClick(object sender, RoutedEventArgs e)
        {
            // Controls are looked up by name on every click, so these names must match the ones in
            // the window's markup.
            var txtEmail        = this.FindControl<TextBox>("txtEmail");
            var txtLicenseKey   = this.FindControl<TextBox>("txtLicenseKey");
            var txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");
            var lblStatus       = this.FindControl<Label>("lblStatus");

            // The app name and key folder are passed to the Licensor and MyLicensing calls below,
            // so a change here changes where keys are looked up and recorded.
            string strWhichApp = "Touchstone";
            string strLicenseKeyFolder = "touchstone-keys-v3";

            Licensor.WhichAWSAccount eWhichAccount = Licensor.WhichAWSAccount.USTH_RFE_JALLATIA_TOUCHSTONE;

            bool strValidEmail = IsValidEmailAddress(txtEmail.Text);
            string strAttachedSerialNumber = Device.SerialNumber;

            // Deleted on every click before any check runs, so a rejected or cancelled attempt
            // leaves no LIC file behind.
            if (System.IO.File.Exists(AppData.Filename_LIC))
            {
                System.IO.File.Delete(AppData.Filename_LIC);
            }

            //
            // Get rid of the INFO file no matter what happens, because the user is 
            // either going to register or close the app.
            //
            if (System.IO.File.Exists(AppData.Filename_INFO))
            {
                System.IO.File.Delete(AppData.Filename_INFO);
            }

            // Any other button gets only the file deletions above and returns without validating
            // or registering.
            if (((sender as Button).Name == "BtnSubmit"))
            {
                if (strValidEmail == false)
                {
                    string strMsg = "";
                    if (txtEmail.Text == null || txtEmail.Text.Length == 0)
                    {
                        strMsg = string.Format($"'<empty>' is not a valid eMail address.  Please enter a valid address.");
                    }
                    else
                    {
                        strMsg = string.Format("'{0}' is not a valid eMail address.  Please enter a valid address.", txtEmail.Text);

                    }
                    // The box's text is replaced with a red, bold notice; the next keystroke
                    // resets the styling through ViewBlock_TextInput.
                    txtEmail.Foreground = Brushes.Red;
                    txtEmail.FontWeight = FontWeight.Bold;
                    txtEmail.Text = "Invalid eMail address";
                    await MyMessageBox.ShowSimple("INVALID EMAIL", strMsg, 500, 800);
                    return;
                }

                // A null key gives a length of 0, so only a key of exactly 12 characters passes;
                // for example, an 11-character key is rejected here.
                int length = txtLicenseKey.Text?.Length ?? 0;
                if (length != 12)
                {
                    string strMsg = string.Format("'{0}' is not a valid license key.  Please enter a valid license key.", txtLicenseKey.Text);
                    await MyMessageBox.ShowSimple("INVALID LICENSE KEY", strMsg, 500, 800);
                    return;
                }

                if (txtLicenseKey.Text != null && txtLicenseKey.Text.Length > 6)
                {
                    // The deactivation check runs before the serial and existence checks, so a
                    // deactivated key is reported as such even if it would fail them too.
                    if (await Licensor.IsDeactivated(eWhichAccount, txtLicenseKey.Text) == true)
                    {
                        string strMsg = string.Format("The license key {0} has been deactivated. Please enter a valid license key.", txtLicenseKey.Text);
                        await MyMessageBox.ShowSimple("DEACTIVATED LICENSE KEY", strMsg, 500, 800);
                        return;
                    }
                }

                // The comparison only happens when the stored serial is longer than six
                // characters; a shorter or empty value skips this check entirely.
                if (Licensor.AssociatedSerialNumber.Length > 6)
                {
                    if (Licensor.AssociatedSerialNumber != strAttachedSerialNumber)
                    {
                        string strMsg = string.Format("The S/N {0} of the attached device " +
                          "doesn't match with the S/N {1} associated with this license key. " +
                          "Each license key can be associated with only one RF Explorer S/N.  " +
                          "Please attach the RF Explorer device with the correct S/N or purchase a new license key for the attached device.",
                          strAttachedSerialNumber, Licensor.AssociatedSerialNumber);
                        await MyMessageBox.ShowSimple("WRONG S/N", strMsg, 500, 800);

                        // A serial mismatch also drops the registration status to FREE_VERSION
                        // before returning, unlike the other rejections.
                        AppData.RegistrationStatus = AppData.LicenseStatus.FREE_VERSION;
                        return;
                    }
                }

                if (txtLicenseKey.Text == null)
                {
                    string strMsg = string.Format($"Please enter a valid license key.");
                    txtLicenseKey.Foreground = Brushes.Red;
                    txtLicenseKey.FontWeight = FontWeight.Bold;
                    txtLicenseKey.Text = "Invalid license key";
                    await MyMessageBox.ShowSimple("INVALID LICENSE KEY", strMsg, 500, 800);
                    return;
                }

                if (txtLicenseKey.Text != null)
                {
                    // GetObject returning false means the key is not found under
                    // strLicenseKeyFolder, and nothing is recorded for it.
                    if (await Licensor.GetObject(eWhichAccount, strLicenseKeyFolder, txtLicenseKey.Text) == false)
                    {
                        string strMsg = string.Format("The license key {0} is not valid.  Please enter a valid license key.", txtLicenseKey.Text);
                        txtLicenseKey.Foreground = Brushes.Red;
                        txtLicenseKey.FontWeight = FontWeight.Bold;
                        txtLicenseKey.Text = "Invalid license key";
                        await MyMessageBox.ShowSimple("INVALID LICENSE KEY", strMsg, 500, 800);
                        return;
                    }
                }

                if (txtLicenseKey.Text != null)
                {
                    //
                    // Add the license key to the list of licenses in use.
                    //
                    string strParam = string.Format("{0}.{1}", txtLicenseKey.Text, strAttachedSerialNumber);
                    bool b = await Licensor.CreateObject(eWhichAccount, strLicenseKeyFolder, strParam);

                    // The license is stored for the app name, key and serial after the remote
                    // record is created; both happen before the status changes.
                    MyLicensing.CreateAndStore(strWhichApp, txtLicenseKey.Text, strAttachedSerialNumber);

                    // Keeping this serial lets a later submit in the same run compare against it
                    // at the serial check above.
                    Licensor.AssociatedSerialNumber = strAttachedSerialNumber;
                    AppData.RegistrationStatus = AppData.LicenseStatus.LICENSED;

                    //
                    // This will close this window and return control to the
                    // the launch event after the 'dialog' returns.  So,
                    // basically exit.
                    //
                    Close();
                }
            }
        }

        /// <summary>
        /// Any text typed anywhere in the window returns all three boxes to black, normal-weight
        /// text and clears the status label, undoing the highlighting set on errors.
        /// </summary>
        private void ViewBlock_TextInput(object sender, TextInputEventArgs e)
        {
            var txtEmail        = this.FindControl<TextBox>("txtEmail");
            var txtLicenseKey   = this.FindControl<TextBox>("txtLicenseKey");
            var txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");
            var lblStatus       = this.FindControl<Label>("lblStatus");

            txtEmail.Foreground = Brushes.Black;
            txtEmail.FontWeight = FontWeight.Normal;
            txtLicenseKey.Foreground = Brushes.Black;
            txtLicenseKey.FontWeight = FontWeight.Normal;
            txtSerialNumber.Foreground = Brushes.Black;
            txtSerialNumber.FontWeight = FontWeight.Normal;
            lblStatus.Content = "";
        }

        private void txtEmail_KeyPressDown(object sender, KeyEventArgs e)
        {
            var txtEmail = this.FindControl<TextBox>("txtEmail");
            var txtLicenseKey = this.FindControl<TextBox>("txtLicenseKey");
            var txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");
        }

        private void txtLicenseKey_KeyPressDown(object sender, KeyEventArgs e)
        {
            var txtEmail = this.FindControl<TextBox>("txtEmail");
            var txtLicenseKey = this.FindControl<TextBox>("txtLicenseKey");
            var txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");
        }

        private void txtSerialNumber_KeyPressDown(object sender, KeyEventArgs e)
        {
            var txtEmail = this.FindControl<TextBox>("txtEmail");
            var txtLicenseKey = this.FindControl<TextBox>("txtLicenseKey");
            var txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");
        }
    }
}
