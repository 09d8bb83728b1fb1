using TouchstonePro.Models;

namespace TouchstonePro.ViewModels
{
    public class LicenseViewModel : ViewModelBase
    {
        public LicenseViewModel()
        {
        }

        /// <summary>
        /// Closes the licence window and ends the wait in MyLicensing.HandleRegistration with a
        /// failed registration.
        /// </summary>
        public void OnCancel()
        {
            if (AppData.m_LicenseWindow != null)
                AppData.m_LicenseWindow.Close();

            AppData.RegistrationStatus = AppData.LicenseStatus.FREE_VERSION;
        }
    }
}
