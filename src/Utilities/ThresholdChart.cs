/*
 * Draws a dark spectrum chart of signal strength (dBm) against frequency (MHz) using LiveCharts on
 * Avalonia. PrepSpectrumTrace sets up the chart's axes once, from the current frequency range and
 * the Subscan default scale. UpdateTraces then rebuilds the series from the shared Chart trace
 * lists each time it is called. It thins the amplitudes and frequencies through DataCondensor, and
 * CalcValues pairs them into points. The same data is plotted twice, once with readings under
 * Settings.CurrentThresholdDBM forced to a floor and once unchanged, and a threshold line spans
 * the range chosen by the scan mode.
 */
using System;
using System.Collections.Generic;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using Avalonia.Controls.Shapes;
using static TouchstonePro.Utilities.Charts;
using Avalonia.Media;
using Avalonia.Media.Fonts;
using LiveChartsCore.Drawing;
using TouchstonePro.Models;
using System.Diagnostics.Metrics;
using Chart = TouchstonePro.Models.Chart;

namespace TouchstonePro.Utilities
{
    public class ThresholdChart
    {
        /// <summary>
        /// Shared axis palette: s_gray draws labels, separators and ticks, and s_gray1 draws the
        /// zero line.
        /// </summary>
        private static readonly SKColor s_gray = new SKColor(195, 195, 195);
        private static readonly SKColor s_gray1 = new SKColor(160, 160, 160);
        private static readonly SKColor s_gray2 = new SKColor(90, 90, 90);
        private static readonly SKColor s_dark3 = new SKColor(60, 60, 60);
        private static readonly SKColor s_crosshair = new SKColor(255, 171, 145);

        Func<double, string> formatFunc = (x) => string.Format("{0:0.000}", x);

        /// <summary>
        /// Builds fresh X and Y axes and assigns them to the chart, so it resets any zoom or axis
        /// changes made since. It returns true on every path shown.
        /// </summary>
        public static bool PrepSpectrumTrace(CartesianChart lvChart)
        {
            // A null easing function turns off LiveCharts animation, so each redraw from
            // UpdateTraces appears at once.
            lvChart.EasingFunction = null;

            // Avalonia's Color takes alpha first, so alpha 0 makes the chart background
            // transparent whatever the RGB.
            lvChart.Background = new SolidColorBrush(new Color(0, 11, 11, 11));

            // The X limits follow the current start and stop frequencies, so call this again after
            // that range changes.
            Axis xAxis = new()
            {
                MinLimit = TouchstonePro.Models.Settings.CurrentStartFreqMHz,
                MaxLimit = TouchstonePro.Models.Settings.CurrentStopFreqMHz,
                Name = "Frequency (MHz)",
                NamePaint = new SolidColorPaint(s_gray1),
                TextSize = 12.0,
                Padding = new LiveChartsCore.Drawing.Padding(5.0, 15.0, 5.0, 5.0),
                LabelsPaint = new SolidColorPaint(s_gray),
                SeparatorsPaint = new SolidColorPaint(s_gray) { StrokeThickness = 0.25f },
                ZeroPaint = new SolidColorPaint(s_gray1) { StrokeThickness = 2f },
                TicksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1.5f },
                SubticksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1f },
            };

            Axis yAxis = new()
            {
                MinLimit = Subscan.Defaultscale_MinY,
                MaxLimit = Subscan.Defaultscale_MaxY,
                Name = "Signal Strength (dBm)",
                NamePaint = new SolidColorPaint(s_gray1),
                TextSize = 12.0,
                Padding = new LiveChartsCore.Drawing.Padding(5.0, 0.0, 15.0, 0.0),
                LabelsPaint = new SolidColorPaint(s_gray),
                SeparatorsPaint = new SolidColorPaint(s_gray) { StrokeThickness = 0.25f },
                ZeroPaint = new SolidColorPaint(s_gray1) { StrokeThickness = 2f },
                TicksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1.5f },
                SubticksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1f },
            };
            // The axis titles are drawn at size 14 in upright, normal-weight Roboto with s_gray,
            // in place of the NamePaint set in the initializers above.
            xAxis.NameTextSize = 14;
            xAxis.NamePaint = new SolidColorPaint
                {
                    Color = s_gray,
                    FontFamily = "Roboto",
                    SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
                };
            yAxis.NameTextSize = 14;
            yAxis.NamePaint = new SolidColorPaint
            {
                Color = s_gray,
                FontFamily = "Roboto",
                SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
            };

            lvChart.XAxes = new List<Axis> { xAxis };
            lvChart.YAxes = new List<Axis> { yAxis };
            return true;
        }


        /// <summary>
        /// Swaps all three series into the chart together, and only when every step succeeds. An
        /// empty trace, a null from CalcValues or an unknown scan mode all return early and leave
        /// the chart showing its last series.
        /// </summary>
        public static void UpdateTraces(CartesianChart lvChart)
        {
            try
            {
                // With no readings there is nothing to draw, so the series already on the chart
                // are kept.
                if (Chart.TraceAmplitudesDBM.Count == 0)
                {
                    return;
                }

                var data = DataCondensor.AmplitudesDBM(Chart.TraceAmplitudesDBM, 112);
                var frequencies = DataCondensor.FreqsMHz(Chart.TraceFrequenciesMHz, 112);
                // Create current trace line series, readings below the threshold drawn at the floor:
                var activeValues = CalcValues(frequencies, data, true);
                if (activeValues == null)
                {
                    return;
                }
                var activeSeries = new LineSeries<ObservablePoint>
                {
                    Values = activeValues,
                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,
                    Stroke = new SolidColorPaint(new SKColor(238, 75, 43, 100)) { StrokeThickness = 3 },
                    YToolTipLabelFormatter = (chartPoint) => $"{chartPoint.Coordinate.SecondaryValue.ToString("F2")}, {chartPoint.Coordinate.PrimaryValue.ToString("F0")}",
                };

                // Create unfiltered trace line series:
                var unfilteredValues = CalcValues(frequencies, data, false);
                if (unfilteredValues == null)
                {
                    return;
                }
                var unfilteredSeries = new LineSeries<ObservablePoint>
                {
                    Values = unfilteredValues,
                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,
                    Stroke = new SolidColorPaint(new SKColor(250, 250, 250, 80)) { StrokeThickness = 1 },
                    YToolTipLabelFormatter = (chartPoint) => $"{chartPoint.Coordinate.SecondaryValue.ToString("F2")}, {chartPoint.Coordinate.PrimaryValue.ToString("F0")}"
                };

                // Create threshold line series:
                var thresholdSeries = new LineSeries<ObservablePoint>();
                if (Settings.CurrentScanMode == ScanMode.FullRange)
                {
                    // The casts truncate fractional MHz, so 470.9 becomes 470. A null setting
                    // throws, and the catch below logs it, so the chart is not updated.
                    CreateThresholdLineSeries(ref thresholdSeries, (int)Settings.CurrentStartFreqMHz!, (int)Settings.CurrentStopFreqMHz!);
                }
                else if (ScanMode.MonitoredFreqs == Settings.CurrentScanMode)
                {
                    CreateThresholdLineSeries(ref thresholdSeries, (int)Settings.MonitoredStartFreqMHz!, (int)Settings.MonitoredStopFreqMHz!);
                }
                else if (ScanMode.MonitoredBands == Settings.CurrentScanMode)
                {
                    CreateThresholdLineSeries(ref thresholdSeries, (int)Settings.MonitoredStartFreqMHz!, (int)Settings.MonitoredStopFreqMHz!);
                }
                else
                {
                    // Any other scan mode has no threshold range, so the chart is left unchanged.
                    return;
                }

                // Series are listed in order: thresholded trace, raw trace, then threshold line.
                lvChart.Series = new ISeries[]
                {
                    activeSeries,
                    unfilteredSeries,
                    thresholdSeries
                };
            }
            catch (Exception ex)
            {
                // Any failure is logged with this file and line, and the method returns without
                // changing the chart.
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return;
            }
        }

        /// <summary>
        /// Pairs frequencies[i] with amplitudes[i] for each index of the frequency list. If the
        /// amplitude list is shorter, the indexing throws and the method returns null, which makes
        /// UpdateTraces skip the redraw.
        /// </summary>
        private static ObservablePoint[]? CalcValues(List<double> frequencies, List<double> amplitudes, bool applyThreshold)
        {
            int count = frequencies.Count;
            var points = new ObservablePoint[count];
            try
            {
                for (int i = 0; i < count; i++)
                {
                    double frequency = frequencies[i];
                    double amplitude = amplitudes[i];
                    // When applyThreshold is set, a reading below the threshold is drawn at the
                    // -120 dBm floor. With a threshold of -90, a reading of -95 plots at -120 and
                    // -80 stays at -80. A reading exactly at the threshold is kept.
                    if (applyThreshold && amplitude < Settings.CurrentThresholdDBM)
                    {
                        amplitude = -120.0;
                    }
                    points[i] = new ObservablePoint(frequency, amplitude);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return points;
        }
    }
}
