/*
 * Shows the running version as soon as the window is built. Once the window has opened, it asks
 * the licence server for the newest listed version and shows that, or NONE. The look-up runs in
 * the Opened handler, so the window appears before the network call returns.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Common;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using TouchstonePro.Models;

namespace TouchstonePro.Views
{
    public partial class VersionWindow : Window
    {
        public VersionWindow()
        {
            InitializeComponent();
            this.FindControl<TextBlock>("txtCurrentVersion").Text = string.Format("Current version: {0}", AppData.VersionNumber);
            Opened += OnOpened;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private async void OnOpened(object sender, EventArgs e)
        {
            string strLatest = await CheckLatestVersion();
            this.FindControl<TextBlock>("txtLatestVersion").Text = string.Format("Latest version: {0}", strLatest == "" ? "NONE" : strLatest);
        }

        /// <summary>
        /// The newest "TOUCH-&lt;version&gt;" key in the server folder that MyLicensing.IsValidAppVersion
        /// lists, or "" when the server lists none.
        /// </summary>
        public static async Task<string> CheckLatestVersion()
        {
            Licensor.BucketList bucketList =
                await Licensor.ListBucketContentsAsync(Licensor.WhichAWSAccount.AWS_ACCOUNT_SELVALOR_LICENSE, "invalid-app-version", "TOUCH-");

            string strLatest = "";
            foreach (string strKey in bucketList.contents)
            {
                // Keeps the text after the last "TOUCH-", so a key "TOUCH-2.0.1" gives "2.0.1".
                string strVersion = strKey.Substring(strKey.LastIndexOf("TOUCH-") + "TOUCH-".Length);
                // Compares as System.Version, so "1.10" beats "1.9", which a string comparison
                // would get wrong; a suffix that is not a version string makes new Version throw.
                if (strLatest == "" || new Version(strVersion) > new Version(strLatest))
                    strLatest = strVersion;
            }
            return strLatest;
        }
    }
}
