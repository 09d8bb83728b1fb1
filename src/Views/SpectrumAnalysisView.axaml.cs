using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LiveChartsCore.SkiaSharpView.Avalonia;
using TouchstonePro.ViewModels;

namespace TouchstonePro.Views;

/// <summary>
/// The spectrum (LvChart1), waterfall (LvChart2) and averaged trace (LvChart8) charts.
/// </summary>
public partial class SpectrumAnalysisView : UserControl
{
    public SpectrumAnalysisView()
    {
        InitializeComponent();
        _ourSpectrumAnalysisView = this;
        DataContext = new SpectrumAnalysisViewModel();
        OurSpectrumChart = this.Find<CartesianChart>("LvChart1");
        OurWaterfallChart = this.Find<CartesianChart>("LvChart2");
        OurAveragedTrace = this.Find<CartesianChart>("LvChart8");
    }

    /// <summary>
    /// Static, so each newly built view overwrites them; PrepCharts looks the charts up again.
    /// </summary>
    public static SpectrumAnalysisView _ourSpectrumAnalysisView { get; set; }
    public static CartesianChart OurSpectrumChart { get; set; }
    public static CartesianChart OurWaterfallChart { get; set; }
    public static CartesianChart OurAveragedTrace { get; set; }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
