/*
 * Holds a splash-screen status message that notifies bindings whenever it is set, plus a
 * cancellation source whose token other code can watch.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace TouchstonePro.ViewModels
{
    public class SplashScreenViewModel : INotifyPropertyChanged
    {
        private string _splashMessage = "Starting application...";
        /// <summary>
        /// One source per instance; once cancelled it stays cancelled and the token cannot be
        /// reset.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        public SplashScreenViewModel()
        {
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public string SplashMessage
        {
            get => _splashMessage;
            set
            {
                _splashMessage = value;
                OnPropertyChanged(nameof(SplashMessage));
            }
        }
        public void Cancel()
        {
            // The message is updated before the token is signalled, so the UI shows the cancelling
            // state.
            SplashMessage = "Cancelling...";
            _cts.Cancel();
        }
        public CancellationToken CancellationToken => _cts.Token;
    }
}
