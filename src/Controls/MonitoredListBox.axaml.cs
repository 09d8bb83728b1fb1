using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using TouchstonePro.Models;
using TouchstonePro.ViewModels;

namespace TouchstonePro.Controls;

/// <summary>
/// Display the Monitor ports.
/// </summary>
public partial class MonitoredListBox : UserControl
{
	public MonitoredListBox()
    {
        InitializeComponent();

        // save the object in static reference
        MainViewModel._ourMonitoredListBox = this;
        // Must follow InitializeComponent: ListBox1 exists only after the XAML loads, otherwise
        // Find returns null.
        MainViewModel._ourListBox = this.Find<ItemsControl>("ListBox1");
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
