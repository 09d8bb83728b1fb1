// Stand-in for the MessageBox.Avalonia library: a small message box window over Avalonia 11
// with the members the program calls.
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using MessageBox.Avalonia.DTO;
using MessageBox.Avalonia.Enums;
using MessageBox.Avalonia.Views;

namespace MessageBox.Avalonia.Enums
{
    public enum ButtonEnum { Ok, YesNo }
    public enum ButtonResult { Ok, Yes, No }
    public enum Icon { None, Error }
}

namespace MessageBox.Avalonia.DTO
{
    public class MessageBoxStandardParams
    {
        public ButtonEnum ButtonDefinitions { get; set; }
        public string ContentTitle { get; set; } = "";
        public string ContentMessage { get; set; } = "";
        public Icon Icon { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterScreen;
        public bool CanResize { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public SizeToContent SizeToContent { get; set; } = SizeToContent.WidthAndHeight;
        public bool ShowInCenter { get; set; }
        public bool Topmost { get; set; }
    }
}

namespace MessageBox.Avalonia.Views
{
    public class MsBoxStandardWindow : Window
    {
        /// <summary>
        /// p.Icon and p.ShowInCenter are never read, so Icon.Error shows no icon here, unlike
        /// MessageBox.Avalonia, which shows the icon beside the message.
        /// </summary>
        public MsBoxStandardWindow(MessageBoxStandardParams p)
        {
            Title = p.ContentTitle;
            WindowStartupLocation = p.WindowStartupLocation;
            CanResize = p.CanResize;
            MaxWidth = p.MaxWidth;
            MaxHeight = p.MaxHeight;
            SizeToContent = p.SizeToContent;
            Topmost = p.Topmost;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new global::Avalonia.Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var r in p.ButtonDefinitions == ButtonEnum.YesNo ? new[] { ButtonResult.Yes, ButtonResult.No } : new[] { ButtonResult.Ok })
            {
                var b = new Button { Content = r.ToString() };
                b.Click += (_, _) => Close(r);
                buttons.Children.Add(b);
            }
            DockPanel.SetDock(buttons, Dock.Bottom);
            Content = new DockPanel { Children = { buttons, new ScrollViewer { Content = new SelectableTextBlock { Text = p.ContentMessage, TextWrapping = TextWrapping.Wrap, Margin = new global::Avalonia.Thickness(12) } } } };
        }

        /// <summary>
        /// A box closed from its title bar returns default(ButtonResult), which is Ok here, whereas
        /// the library's enum has None for that case.
        /// </summary>
        public new Task<ButtonResult> ShowDialog(Window owner) => ShowDialog<ButtonResult>(owner);
    }
}

namespace MessageBox.Avalonia
{
    public static class MessageBoxManager
    {
        public static MsBoxStandardWindow GetMessageBoxStandardWindow(MessageBoxStandardParams @params) => new(@params);

        public static MsBoxStandardWindow GetMessageBoxStandardWindow(string title, string text, ButtonEnum @enum = ButtonEnum.Ok,
            Icon icon = Icon.None, WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen) =>
            new(new MessageBoxStandardParams { ContentTitle = title, ContentMessage = text, ButtonDefinitions = @enum, Icon = icon, WindowStartupLocation = windowStartupLocation });
    }
}
