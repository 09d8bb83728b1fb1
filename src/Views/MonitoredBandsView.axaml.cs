/*
 * Loads the monitored-bands tab and exposes its LvChart9 chart through a static property, which
 * each newly built view overwrites.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LiveChartsCore.SkiaSharpView.Avalonia;

namespace TouchstonePro.Views;

public partial class MonitoredBandsView : UserControl
{
    public MonitoredBandsView()
    {
        InitializeComponent();
        OurAccumulatedSubscanTrace = this.Find<CartesianChart>("LvChart9");
    }

    public static CartesianChart OurAccumulatedSubscanTrace { get; set; }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
