/*
 * A window that loads its XAML, shows AppData.VersionNumber in its txtVersion text block, and
 * closes when btn_OnClick handles a click.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TouchstonePro.Models;

namespace TouchstonePro.Views
{
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();
            this.FindControl<TextBlock>("txtVersion").Text = string.Format("Version {0}", AppData.VersionNumber);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public void btn_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
