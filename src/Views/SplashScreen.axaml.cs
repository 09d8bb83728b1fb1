/*
 * Loads the splash window's XAML layout; beyond that the window has no code of its own.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TouchstonePro.Views
{
    /// <summary>
    /// Shows SplashScreenViewModel.SplashMessage while the program starts.
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
