/*
 * Avalonia control that loads its XAML, exposes the chart named LvChart9 through a static
 * property, then calls PrepCharts.PrepAll.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LiveChartsCore.SkiaSharpView.Avalonia;
using TouchstonePro.Utilities;

namespace TouchstonePro.Views;

public partial class MonitoredFrequenciesView : UserControl
{
    public MonitoredFrequenciesView()
    {
        InitializeComponent();
        // Each new instance overwrites the shared static property with its own chart.
        OurAccumulatedSubscanTrace = this.Find<CartesianChart>("LvChart9");
        PrepCharts.PrepAll(false);
    }

    public static CartesianChart OurAccumulatedSubscanTrace { get; set; }


    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
