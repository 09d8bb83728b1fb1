/*
 * Closes the version window on cancel and signals a cancellation token that other code can
 * observe.
 */
using System.Threading;
using TouchstonePro.Models;

namespace TouchstonePro.ViewModels
{
    public class VersionViewModel: ViewModelBase
    {
        private CancellationTokenSource _cts = new();
       

        public VersionViewModel()
        {
        }

        public void OnCancel()
        {
            // Skipped when no window is open; the token is cancelled either way.
            if (AppData.m_VersionWindow != null)
                AppData.m_VersionWindow.Close();

            _cts.Cancel();
        }
        public CancellationToken CancellationToken => _cts.Token;

    }

}
