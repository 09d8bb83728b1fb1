using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using TouchstonePro.Controls;
using TouchstonePro.Models;

namespace TouchstonePro.Utilities
{
    /// <summary>
    /// Series shared by the spectrum charts and the rows of the monitored table.
    /// </summary>
    public class Charts
    {
        /// <summary>
        /// The yellow line at the current threshold, from start to stop MHz (as Support.ShowThresholdPlusDots).
        /// </summary>
        public static void CreateThresholdLineSeries(ref LineSeries<ObservablePoint> lineSeries, int startMhz, int stopMhz)
        {
            lineSeries.Values = new[]
            {
                new ObservablePoint(startMhz, Settings.CurrentThresholdDBM),
                new ObservablePoint(stopMhz, Settings.CurrentThresholdDBM)
            };
            lineSeries.Fill = null;
            lineSeries.GeometryFill = null;
            lineSeries.GeometryStroke = null;
            lineSeries.GeometrySize = 0;
            lineSeries.LineSmoothness = 0;
            lineSeries.Stroke = new SolidColorPaint(SKColors.Yellow) { StrokeThickness = 1 };
        }

        /// <summary>
        /// Dots on the threshold line for the strictest, moderate and lenient frequencies whose
        /// checkbox is on, in the colours MonitoredItem gives their labels.
        /// </summary>
        public static void CreateFrequencySetCollectionSeriesPoints(ref ScatterSeries<WeightedPoint> strictestSet, ref ScatterSeries<WeightedPoint> moderateSet, ref ScatterSeries<WeightedPoint> lenientSet)
        {
            SetDots(strictestSet, Settings.IsStrictestChecked ? Monitored.StrictestFreqsMHz : new List<double>(), SKColors.Orange);
            SetDots(moderateSet, Settings.IsModerateChecked ? Monitored.ModerateFreqsMHz : new List<double>(), SKColors.DodgerBlue);
            SetDots(lenientSet, Settings.IsLenientChecked ? Monitored.LenientFreqsMHz : new List<double>(), SKColors.LightGreen);
        }

        private static void SetDots(ScatterSeries<WeightedPoint> scatter, List<double> freqsMHz, SKColor color)
        {
            scatter.Values = new ObservableCollection<WeightedPoint>(freqsMHz.Select(f => new WeightedPoint(f, Settings.CurrentThresholdDBM, 10)));
            scatter.GeometrySize = 10;
            scatter.MinGeometrySize = 10;
            scatter.Fill = new SolidColorPaint(color);
        }

        /// <summary>
        /// The amplitude as a bar over a faint full-width bar (as Support.ShowHorizontalBarsBackground),
        /// on the 0..(max-min) axis that the row's threshold section uses.
        /// </summary>
        public static void ShowHorizontalMonitoredFreq(CartesianChart lvChart, double ampDbm, double minDbm, double maxDbm)
        {
            lvChart.Series = new RowSeries<double>[]
            {
                new RowSeries<double> { IsHoverable = false, Values = new[] { maxDbm - minDbm }, Stroke = null, Fill = new SolidColorPaint(new SKColor(30, 30, 30, 30)), IgnoresBarPosition = true },
                new RowSeries<double> { Values = new[] { ampDbm - minDbm }, Stroke = null, Fill = new SolidColorPaint(SKColors.CornflowerBlue), IgnoresBarPosition = true }
            };
            lvChart.XAxes = new List<Axis> { new Axis { MinLimit = 0, MaxLimit = maxDbm - minDbm, IsVisible = false } };
            lvChart.YAxes = new List<Axis> { new Axis { IsVisible = false } };
        }

        /// <summary>
        /// Starts the row's timecourse: a line of its amplitude, one point per pass, on the
        /// -120..0 dBm scale of its bar (a fixed scale keeps the line visible in a 15 px row).
        /// </summary>
        public static void CreateTimecourse(CartesianChart lvChart, double ampDbm)
        {
            lvChart.Series = new ISeries[]
            {
                new LineSeries<double> { Values = new ObservableCollection<double> { ampDbm }, Fill = null, GeometryFill = null, GeometryStroke = null, GeometrySize = 0, LineSmoothness = 0, Stroke = new SolidColorPaint(SKColors.CornflowerBlue) { StrokeThickness = 1 } }
            };
            lvChart.XAxes = new List<Axis> { new Axis { IsVisible = false } };
            lvChart.YAxes = new List<Axis> { new Axis { MinLimit = -120, MaxLimit = 0, IsVisible = false } };
        }

        public static void UpdateTimecourse(CartesianChart lvChart, double ampDbm)
        {
            ((ObservableCollection<double>)lvChart.Series.First().Values).Add(ampDbm);
        }

        /// <summary>
        /// Shows the set's frequencies, in their tier colours, in the monitored table.
        /// </summary>
        public static void ShowMonitoredFrequencyLabels()
        {
            MonitoredItem.PopulateFreqsOnly(Settings.IsStrictestChecked, Settings.IsModerateChecked, Settings.IsLenientChecked, false);
        }
    }
}
