using Avalonia.Controls;
using TouchstonePro.Controls;

namespace TouchstonePro.ViewModels
{
    /// <summary>
    /// Static references to the main window and the panels that the utilities reach through it.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public static MainWindow? _ourMainWindow;

        /// <summary>
        /// Both control panels assign it; ControlPanel0 is built last, so it is the one kept.
        /// </summary>
        public static UserControl? _ourControlPanel;
        public static MonitoredListBox? _ourMonitoredListBox;
        public static ItemsControl? _ourListBox;

        public MainViewModel()
        {
        }
    }
}
