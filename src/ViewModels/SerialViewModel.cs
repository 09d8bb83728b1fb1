using System.Threading;
using TouchstonePro.Models;

namespace TouchstonePro.ViewModels
{
    /// <summary>
    /// Owns the single cancellation source that operations on every tab observe.
    /// </summary>
    public class SerialViewModel : ViewModelBase
    {
        /// <summary>
        /// This Cancellation Token Source object is for all processes running on any of the different tabs.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Closes the connection and main windows and cancels all operations currently running.
        /// </summary>
        public void OnCancel()
        {
            if (AppData.m_ConnectWindow is not null)
            {
                AppData.m_ConnectWindow.Close();
            }

            if (AppData.m_MainWindow is not null)
            {
                AppData.m_MainWindow.Close();
            }

            // Cancels only after both windows have been asked to close.
            _cts.Cancel();
        }
        /// <summary>
        /// Always the token of the same source. After OnCancel it stays cancelled, because the
        /// source is never replaced.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get
            {
                return _cts.Token;
            }
        }


        public SerialViewModel()
        {
        }
    }
}
