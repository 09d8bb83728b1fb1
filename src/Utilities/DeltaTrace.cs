/*
 * Draws a spectrum comparison on a LiveCharts Avalonia chart: a cached reference trace, the
 * current averaged trace, and difference bars between the two at each frequency. PrepSpectrumTrace
 * sets up the axes and empties the cached reference, so the next Update captures a new one. Update
 * reads the lists in Models.Chart and condenses them through DataCondensor. It adds 120 to each
 * amplitude so the values fit the 20 to 65 vertical range, then replaces the chart's series with
 * four new ones. The two static lists keep the reference between calls and are shared by every
 * chart passed in.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace TouchstonePro.Utilities
{
    /// <summary>
    /// Both public methods are static and share the reference cache below, so every chart drawn
    /// through this class compares against the same baseline.
    /// </summary>
    public class DeltaTrace
    {
        /// <summary>
        /// Shared colours for axis names, labels and ticks.
        /// </summary>
        static readonly SKColor s_gray = new(195, 195, 195);
        static readonly SKColor s_gray1 = new(160, 160, 160);
        static readonly SKColor s_gray2 = new(90, 90, 90);
        static readonly SKColor s_dark3 = new(60, 60, 60);
        static readonly SKColor s_crosshair = new(255, 171, 145);

        /// <summary>
        /// Condensed reference amplitudes and frequencies kept between Update calls. An empty
        /// amplitude list tells Update to capture a new reference.
        /// </summary>
        static List<double> _referenceTraceAmplitudesDBM = new();
        static List<double> _referenceFrequenciesMHz = new();

        public static bool PrepSpectrumTrace(CartesianChart lvChart)
        {
            // A null easing function turns off the chart's transition animation, so each refresh
            // swaps the traces without tweening.
            lvChart.EasingFunction = null;

            lvChart.Background = new Avalonia.Media.SolidColorBrush(new Avalonia.Media.Color(0, 11, 11, 11), 1);
            // Empty these out so they will we refreshed the next time the chart is displayed.
            _referenceTraceAmplitudesDBM.Clear();

            // Define the horizontal axis (frequency)
            var xAxis = new Axis
            {
                MinLimit = Models.Settings.CurrentStartFreqMHz,
                MaxLimit = Models.Settings.CurrentStopFreqMHz,
                Name = "Frequency (MHz)",
                NamePaint = new SolidColorPaint(s_gray1),
                TextSize = 12,
                Padding = new Padding(35, 15, 5, 5),

                LabelsPaint = new SolidColorPaint(s_gray),
                SeparatorsPaint = new SolidColorPaint(SKColors.Transparent) { StrokeThickness = 0.25f },
                ZeroPaint = new SolidColorPaint(s_gray1) { StrokeThickness = 2 },
                TicksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1.5f },
                SubticksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1 },
            };

            // The range 20 to 65 is in shifted units, because Update adds 120 to each dBm value:
            // -100 dBm plots at 20 and -55 dBm at 65. Labels and ticks are painted transparent
            // because those shifted numbers are not real dBm.
            var yAxis = new Axis
            {            
                MinLimit = 20,
                MaxLimit = 65,
                Name = "Relative Signal Strength",

                NamePaint = new SolidColorPaint(s_gray1),
                TextSize = 12,
                Padding = new Padding(5, 0, 15, 0),

                LabelsPaint = new SolidColorPaint(SKColors.Transparent),
                SeparatorsPaint = new SolidColorPaint(SKColors.Transparent) { StrokeThickness = 0.25f },
                ZeroPaint = new SolidColorPaint(SKColors.Transparent) { StrokeThickness = 2 },
                TicksPaint = new SolidColorPaint(SKColors.Transparent) { StrokeThickness = 1.5f },
                SubticksPaint = new SolidColorPaint(SKColors.Transparent) { StrokeThickness = 1 }
            };

            // Update horizontal (frequency) labels and name
            xAxis.NameTextSize = 14;
            // Replaces the name paint set in the initializer with a Roboto face, and the line
            // above sets it to 14 points.
            xAxis.NamePaint = new SolidColorPaint(s_gray)
            {
                FontFamily = "Roboto",
                SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
            };

            // Update vertical (amplitude) labels and name
            yAxis.NameTextSize = 14;
            yAxis.NamePaint = new SolidColorPaint(s_gray)
            {
                FontFamily = "Roboto",
                SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
            };

            // Each call assigns new single-axis lists, so calling this again discards any earlier
            // axis settings.
            lvChart.XAxes = new List<Axis> { xAxis };
            lvChart.YAxes = new List<Axis> { yAxis };

            // Returns true on every path.
            return true;
        }

        /// <summary>
        /// Update this chart to the latest live data
        /// </summary>
        public static void Update(CartesianChart lvChart)
        {
            // With no averaged data yet there is nothing to compare, so the chart keeps the series
            // it already shows.
            if (Models.Chart.AveragedTraceAmplitudesDBM.Count == 0)
            {
                return;
            }

            try
            {
                // The reference is captured only when the cache is empty, which is the first
                // Update after PrepSpectrumTrace. A stored reference from Models.Chart is used
                // when present. Without one, the current averaged trace becomes the baseline, so
                // every delta bar starts at zero height.
                if (_referenceTraceAmplitudesDBM.Count == 0)
                {
                    if (Models.Chart.ReferenceFrequenciesMHz.Count > 0)
                    {
                        _referenceTraceAmplitudesDBM.Clear();
                        _referenceFrequenciesMHz.Clear();
                        // Reference and live data both go through the same DataCondensor call with
                        // 112, so the index-by-index comparison below pairs points that were
                        // condensed alike.
                        _referenceTraceAmplitudesDBM = DataCondensor.AmplitudesDBM(Models.Chart.ReferenceTraceAmplitudesDBM, 112);
                        _referenceFrequenciesMHz = DataCondensor.AmplitudesDBM(Models.Chart.ReferenceFrequenciesMHz, 112);
                    }
                    else
                    {
                        _referenceTraceAmplitudesDBM.Clear();
                        _referenceFrequenciesMHz.Clear();
                        _referenceTraceAmplitudesDBM = DataCondensor.AmplitudesDBM(Models.Chart.AveragedTraceAmplitudesDBM, 112);
                        _referenceFrequenciesMHz = DataCondensor.AmplitudesDBM(Models.Chart.AveragedFrequenciesMHz, 112);
                    }
                }

                // Live data is condensed with the same 112 as the cached reference. Amplitudes use
                // AmplitudesDBM and frequencies use FreqsMHz.
                var aveDBM = DataCondensor.AmplitudesDBM(Models.Chart.AveragedTraceAmplitudesDBM, 112);
                var aveFreqs = DataCondensor.FreqsMHz(Models.Chart.AveragedFrequenciesMHz, 112);

                var referenceTrace = new LineSeries<ObservablePoint>();
                var liveTrace = new LineSeries<ObservablePoint>();
                var lowerGreen = new ColumnSeries<ObservablePoint>();
                var upperRed = new ColumnSeries<ObservablePoint>();

                try
                {
                    // The loop length comes from the reference, but the x positions come from the
                    // live frequency list, so the grey trace is drawn at the live frequencies. If
                    // the reference has more points than aveFreqs, the indexing throws, the inner
                    // catch returns, and the chart keeps its previous series.
                    var count = _referenceTraceAmplitudesDBM.Count;
                    var points = new ObservablePoint[count];

                    try
                    {
                        for (var ndx = 0; ndx < count; ndx++)
                        {
                            var xx = aveFreqs[ndx];
                            // Adding 120 lifts dBm into the axis range; for example, -80 dBm plots
                            // at 40.
                            var yy = _referenceTraceAmplitudesDBM[ndx] + 120;
                            points[ndx] = new ObservablePoint(xx, yy);
                        }
                    }
                    catch (Exception)
                    {
                        // Returns without logging and without touching lvChart.Series.
                        return;
                    }

                    referenceTrace.Values = points;
                    referenceTrace.Fill = new SolidColorPaint(new SKColor(150, 150, 150, 80));
                    referenceTrace.GeometryFill = null;
                    referenceTrace.GeometryStroke = null;
                    referenceTrace.Stroke = new SolidColorPaint(new SKColor(150, 150, 150, 80)) { StrokeThickness = 1f };

                    // An empty tooltip keeps the reference out of the hover readout, so only the
                    // live trace reports values.
                    referenceTrace.YToolTipLabelFormatter = (chartPoint) =>
                    {
                        return "";
                    };
                }
                catch (Exception ex)
                {
                    // Errors outside the loop are logged with file and line, and the refresh stops
                    // there.
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                    return;
                }

                // Add the averaged values to a chart data series
                try
                {
                    var count = aveFreqs.Count;
                    var points = new ObservablePoint[count];

                    try
                    {
                        for (var ndx = 0; ndx < count; ndx++)
                        {
                            var xx = aveFreqs[ndx];
                            var yy = aveDBM[ndx] + 120;
                            points[ndx] = new ObservablePoint(xx, yy);
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    liveTrace.Values = points;
                    liveTrace.Fill = null;
                    liveTrace.GeometryFill = null;
                    liveTrace.GeometryStroke = null;
                    liveTrace.Stroke = new SolidColorPaint(SKColors.Lime) { StrokeThickness = 1f };

                    // SecondaryValue is the x coordinate, the frequency shown with two decimals.
                    // PrimaryValue is the shifted y value, shown with none. A point at 145.5 MHz
                    // and -80 dBm shows as "145.50, 40".
                    liveTrace.YToolTipLabelFormatter = (chartPoint) =>
                    {
                        return chartPoint.Coordinate.SecondaryValue.ToString("F2") + ", " + chartPoint.Coordinate.PrimaryValue.ToString("F0");
                    };
                }
                catch (Exception ex)
                {
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);

                    return;
                }

                // Add the Lower chart data series
                try
                {
                    var count = aveFreqs.Count;
                    var points = new ObservablePoint[count];

                    try
                    {
                        for (var ndx = 0; ndx < count; ndx++)
                        {
                            var xx = aveFreqs[ndx];
                            // A positive delta means the live trace is above the reference. For
                            // example, live -70 and reference -75 give a delta of 5, so the green
                            // bar is 25 high and the red series gets 0 at that frequency.
                            var delta = aveDBM[ndx] - _referenceTraceAmplitudesDBM[ndx];
                            var barHeight = 0.0;

                            if (delta > 0)
                            {
                                // Adding 20 starts the bar at the axis floor of 20, so its visible
                                // height above the floor equals the change in dB. A height of 0
                                // lies below the floor and is not seen.
                                barHeight = System.Math.Abs(delta) + 20;
                            }
                            else
                            {
                                barHeight = 0;
                            }

                            points[ndx] = new ObservablePoint(xx, barHeight);
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    lowerGreen.Values = points;
                    lowerGreen.Fill = null;
                    // A maximum width of zero with no fill leaves only the stroke, so each bar
                    // appears as a thin vertical line.
                    lowerGreen.MaxBarWidth = 0;
                    lowerGreen.Stroke = new SolidColorPaint(SKColors.Lime) { StrokeThickness = 1 };

                    lowerGreen.YToolTipLabelFormatter = (chartPoint) =>
                    {
                        return "";
                    };
                }
                catch (Exception ex)
                {
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                    return;
                }

                // Add the Upper chart data series
                try
                {
                    var count = aveFreqs.Count;
                    var points = new ObservablePoint[count];
                    try
                    {
                        for (var ndx = 0; ndx < count; ndx++)
                        {
                            var xx = aveFreqs[ndx];
                            var delta = aveDBM[ndx] - _referenceTraceAmplitudesDBM[ndx];
                            double barHeight;

                            // This mirrors the green series: only drops below the reference get a
                            // bar. For example, live -82 and reference -75 give a delta of -7 and
                            // a red bar 27 high.
                            if (delta < 0)
                            {
                                barHeight = System.Math.Abs(delta) + 20;
                            }
                            else
                            {
                                barHeight = 0;
                            }

                            points[ndx] = new ObservablePoint(xx, barHeight);
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    upperRed.Values = points;
                    upperRed.MaxBarWidth = 0;
                    upperRed.Fill = null;
                    upperRed.Stroke = new SolidColorPaint(SKColors.IndianRed) { StrokeThickness = 1 };

                    upperRed.YToolTipLabelFormatter = (chartPoint) =>
                    {
                        return "";
                    };
                }
                catch (Exception ex)
                {
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                    return;
                }

                // Each successful call replaces the old series array with a new one in this order:
                // reference, live, green bars, red bars.
                lvChart.Series = new ISeries[]
                {
                    referenceTrace,
                    liveTrace,
                    lowerGreen,
                    upperRed,
                };
            }
            catch (Exception ex)
            {
                // Catches failures from the condensing calls and anything else outside the inner
                // handlers, logs them, and leaves the chart as it was.
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return;
            }

            return;
        }

        /// <summary>
        /// Formats a value with three decimals; for example, 145.5 becomes "145.500".
        /// </summary>
        private Func<double, string> formatFunc = (x) => string.Format("{0:0.000}", x);
    }
}
