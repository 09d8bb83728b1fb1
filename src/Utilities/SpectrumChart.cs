/*
 * Builds the series, axes and overlay labels of a LiveCharts CartesianChart that plots spectrum
 * traces as frequency in MHz against signal strength in dBm. The data comes from static model
 * state: the Chart trace lists, the Subscan accumulator and scale limits, and the Settings
 * frequencies and scan mode. Update, ShowEmpty and Show each call Prep first, which resets the
 * chart and installs fresh axes from the two axis factories. Each of them then builds its series
 * and assigns lvChart.Series as the last step. If a step throws or the scan mode is not
 * recognised, the method returns early and the chart keeps its previous Series, though Prep has
 * already replaced the axes.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LiveChartsCore.SkiaSharpView.Avalonia;
using Avalonia.Media;
using TouchstonePro.Utilities;
using TouchstonePro.Models;

namespace TouchstonePro.Utilities
{
    /// <summary>
    /// Holds only static members, so every call reads the shared Settings, Chart and Subscan state
    /// at the moment it runs. Two overlapping calls on one chart both write the same chart
    /// properties.
    /// </summary>
    public class SpectrumChart
    {
        /// <summary>
        /// Light gray used for axis names, axis labels, separators and ticks.
        /// </summary>
        private static readonly SKColor s_gray = new SKColor(195, 195, 195);
        /// <summary>
        /// Mid gray used for the zero line and for the axis-name paint that the factories set
        /// before Prep replaces it.
        /// </summary>
        private static readonly SKColor s_gray1 = new SKColor(160, 160, 160);
        private static readonly SKColor s_gray2 = new SKColor(90, 90, 90);
        private static readonly SKColor s_dark3 = new SKColor(60, 60, 60);
        private static readonly SKColor s_crosshair = new SKColor(255, 171, 145);

        /// <summary>
        /// Formats a value with exactly three decimals, so 2412.5 becomes "2412.500". The decimal
        /// separator follows the current culture.
        /// </summary>
        static Func<double, string> formatFuncX = x =>
        {
            return string.Format("{0:0.000}", x);
        };

        /// <summary>
        /// Lets callers await a refresh with an explicit max-hold flag. Any exception that reaches
        /// this wrapper goes to Support.MyException instead of to the caller's await.
        /// </summary>
        public static async Task Update2(CartesianChart lvChart, 
            bool bShowAccumulatingSubscans,
            bool bShowLastTrace,
            bool bShowAverageTrace,
            bool bShowMaxholdTrace)
        {
            try
            {
                // Update contains no await of its own, so the whole chart rebuild runs on the
                // calling thread before this await resumes.
                await Update(lvChart, bShowAccumulatingSubscans, bShowLastTrace, bShowAverageTrace, bShowMaxholdTrace);
            }
            catch (System.Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
            }
            return;
        }
        
        /// <summary>
        /// Rebuilds the chart from the current model state. The four flags decide which trace
        /// series receive points and which series array is assigned. A series whose flag is off is
        /// still created but stays without values. The max-hold flag defaults to false, so callers
        /// that leave it out never see the max-hold trace.
        /// </summary>
        public static async Task Update(CartesianChart lvChart,
            bool bShowAccumulatingSubscans,
            bool bShowLastTrace,
            bool bShowAverageTrace,
            bool bShowMaxholdTrace = false)
        {
            try
            {
                // Prep runs first so the axes reflect the current start/stop frequencies and scale
                // mode before any series is attached. Prep's return value is not checked, so an
                // exception from Prep is caught by the outer catch.
                Prep(lvChart);

                List<ChartElement> visuals = new List<ChartElement>();

                // Legend text placed in chart coordinates near the right edge. With a stop
                // frequency of 6000 MHz it sits at X = 5995, Y = -67 dBm, then Translate moves it
                // 35 pixels up. Its Lime paint matches the average trace stroke, and ZIndex 11
                // draws it above the series.
                visuals.Add(new LabelVisual
                {
                    Text = "--Averaged--",
                    X = Settings.CurrentStopFreqMHz.Value - 5, Y = -67,
                    TextSize = 12,
                    Paint = new SolidColorPaint(SKColors.Lime) {ZIndex=11 },
                    Padding = new LiveChartsCore.Drawing.Padding(12),
                    LocationUnit = MeasureUnit.ChartValues,
                    Translate = new LvcPoint(0, -35)

                });

                // Second legend entry, 5 dBm below the first at Y = -72, coloured IndianRed to
                // match the max-hold stroke.
                visuals.Add(new LabelVisual
                {
                    Text = "--MaxHold--",
                    X = Settings.CurrentStopFreqMHz.Value - 5, Y = -72,
                    TextSize = 12,
                    Paint = new SolidColorPaint(SKColors.IndianRed) { ZIndex = 11 },
                    Padding = new LiveChartsCore.Drawing.Padding(12),
                    LocationUnit = MeasureUnit.ChartValues,
                    Translate = new LvcPoint(0, -35)

                });

                lvChart.VisualElements = visuals; // NOTE: This needs to be added here, and not in Prep(), for some reason.

                // Declared outside the try so that it exists, empty, in the series arrays below
                // even when the flag is off.
                LineSeries<ObservablePoint> lineSeriesAccumulatingSubscans = new LineSeries<ObservablePoint>();
                try
                {
                    if(bShowAccumulatingSubscans)
                    {
                        // Count_Accumulator sets how many entries of AccumulatorX and AccumulatorY
                        // are read. If either array is shorter, the index throws and the catch
                        // below ends the update.
                        int nCountAccumulated = Subscan.Count_Accumulator;
                        ObservablePoint[] pointsAccumulatedSubscans = new ObservablePoint[nCountAccumulated];
                        for (int n = 0; n < nCountAccumulated; n++)
                        {
                            pointsAccumulatedSubscans[n] = new ObservablePoint(
                                Subscan.AccumulatorX[n],
                                Subscan.AccumulatorY[n]
                            );
                        }
                        lineSeriesAccumulatingSubscans.Values = pointsAccumulatedSubscans;
                        lineSeriesAccumulatingSubscans.Fill = null;
                        lineSeriesAccumulatingSubscans.GeometryFill = null;
                        lineSeriesAccumulatingSubscans.GeometryStroke = null;
                        // Gray with alpha 80 of 255, so the accumulating subscans draw as a faint
                        // background behind the solid traces.
                        lineSeriesAccumulatingSubscans.Stroke = new SolidColorPaint(new SKColor(160, 160, 160, 80)) { StrokeThickness = 1 };
                        // In a cartesian series SecondaryValue is X and PrimaryValue is Y. A point
                        // at 2412.345 MHz and -67.8 dBm therefore shows as "2412.35, -68". The
                        // other trace series below use the same formatter.
                        lineSeriesAccumulatingSubscans.YToolTipLabelFormatter =
                            (chartPoint) =>
                                chartPoint.Coordinate.SecondaryValue.ToString("F2") + ", " + chartPoint.Coordinate.PrimaryValue.ToString("F0");
                    }
                }
                catch(System.Exception ex)
                {
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                    // Returning here skips the Series assignment, so the chart shows the new axes
                    // and labels with the old series.
                    return;
                }

                LineSeries<ObservablePoint> lineSeriesLastTrace = new LineSeries<ObservablePoint>();
                try
                {
                    if(bShowLastTrace)
                    {
                       // There is no count check here. An empty TraceFrequenciesMHz list gives an
                       // empty array, and the series draws nothing.
                       int nCount = TouchstonePro.Models.Chart.TraceFrequenciesMHz.Count;
                       // Frequencies and amplitudes are parallel lists paired by index. The
                       // amplitude list must have at least as many entries as the frequency list,
                       // or the loop throws.
                       ObservablePoint[] points = new ObservablePoint[nCount];
                       for (int n = 0; n < nCount; n++)
                       {
                                points[n] = new ObservablePoint(
                                    TouchstonePro.Models.Chart.TraceFrequenciesMHz[n],
                                    TouchstonePro.Models.Chart.TraceAmplitudesDBM[n]
                                );
                       }
                         lineSeriesLastTrace.Values = points;
                         lineSeriesLastTrace.Fill = null;
                         lineSeriesLastTrace.GeometryFill = null;
                        lineSeriesLastTrace.GeometryStroke = null;
                        lineSeriesLastTrace.Stroke = new SolidColorPaint(SKColors.Green) { StrokeThickness = 1 };
                        lineSeriesLastTrace.YToolTipLabelFormatter =
                            (chartPoint) =>
                                chartPoint.Coordinate.SecondaryValue.ToString("F2") + ", " + chartPoint.Coordinate.PrimaryValue.ToString("F0");
                    }
                }
                catch(System.Exception ex)
                {
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                    return;
                }

                LineSeries<ObservablePoint> lineSeriesAverage = new LineSeries<ObservablePoint>();
                try
                {
                // The count is read before the flag test. When it is zero, the average series
                // stays without values even if bShowAverageTrace is set.
                int nCount = TouchstonePro.Models.Chart.AveragedFrequenciesMHz.Count;
                if (bShowAverageTrace && nCount > 0)
                {
                    ObservablePoint[] points = new ObservablePoint[nCount];
                    // This inner catch reports a failure in the point copy separately from a
                    // failure in the series setup below it. Both end the update the same way.
                    try
                    {
                        for (int n = 0; n < nCount; n++)
                        {
                            points[n] = new ObservablePoint(
                                TouchstonePro.Models.Chart.AveragedFrequenciesMHz[n],
                                TouchstonePro.Models.Chart.AveragedTraceAmplitudesDBM[n]
                            );
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                        return;
                    }
                        lineSeriesAverage.Values = points;
                        lineSeriesAverage.Fill = null;
                        lineSeriesAverage.GeometryFill = null;
                        lineSeriesAverage.GeometryStroke = null;
                        lineSeriesAverage.Stroke = new SolidColorPaint(SKColors.Lime) { StrokeThickness = 1 };
                        lineSeriesAverage.YToolTipLabelFormatter =
                            (chartPoint) =>
                                chartPoint.Coordinate.SecondaryValue.ToString("F2") + ", " + chartPoint.Coordinate.PrimaryValue.ToString("F0");
                }
            }
            catch(System.Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return;
            }

            LineSeries<ObservablePoint> lineSeriesMaxHold = new LineSeries<ObservablePoint>();
            try
            {
                // As with the average trace, max-hold gets values only when its flag is set and at
                // least one frequency is stored.
                int nCount = TouchstonePro.Models.Chart.MaxholdFrequenciesMHz.Count;
                if (bShowMaxholdTrace && nCount > 0)
                {
                    ObservablePoint[] points = new ObservablePoint[nCount];
                    try
                    {
                        for (int n = 0; n < nCount; n++)
                        {
                            points[n] = new ObservablePoint(
                                TouchstonePro.Models.Chart.MaxholdFrequenciesMHz[n],
                                TouchstonePro.Models.Chart.MaxholdTraceAmplitudesDBM[n]
                            );
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                        return;
                    }
                    lineSeriesMaxHold.Values = points;
                    lineSeriesMaxHold.Fill = null;
                    lineSeriesMaxHold.GeometryFill = null;
                    lineSeriesMaxHold.GeometryStroke = null;
                    lineSeriesMaxHold.Stroke = new SolidColorPaint(SKColors.IndianRed) { StrokeThickness = 1 };
                    lineSeriesMaxHold.YToolTipLabelFormatter =
                        (chartPoint) =>
                            chartPoint.Coordinate.SecondaryValue.ToString("F2") + ", " + chartPoint.Coordinate.PrimaryValue.ToString("F0");
                }
            }
            catch (System.Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return;
            }

            LineSeries<ObservablePoint> lineSeriesThreshold = new LineSeries<ObservablePoint>();
            try
            {
                    // The threshold line spans the current scan range in broadband mode, and the
                    // monitored range in the two monitored modes. The (int) casts truncate, so
                    // 2400.9 MHz becomes 2400. Settings values that are nullable throw on .Value
                    // when null, which is caught below.
                    if (ScanMode.BroadBand == Settings.CurrentScanMode)
                    {
                        Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.CurrentStartFreqMHz.Value, (int)Settings.CurrentStopFreqMHz.Value);
                    }
                    else if (ScanMode.MonitoredFreqs == Settings.CurrentScanMode)
                    {
                        Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.MonitoredStartFreqMHz.Value, (int)Settings.MonitoredStopFreqMHz.Value);
                    }
                    else if (ScanMode.MonitoredBands == Settings.CurrentScanMode)
                    {
                        Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.MonitoredStartFreqMHz.Value, (int)Settings.MonitoredStopFreqMHz.Value);
                    }
                    else
                    {
                        // An unrecognised scan mode ends the update silently: nothing is logged
                        // and lvChart.Series keeps its previous value.
                        return;
                    }
            }
            catch (System.Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return;
            }

            LineSeries<ObservablePoint> lineSeriesLowBandEdge = new LineSeries<ObservablePoint>();
            try
            {
                int nCount = Subscan.Count_Accumulator;
                // The edge marker is drawn only when subscans are shown, at least 112 points have
                // accumulated and the resolution mode is HiRes. The minimum count also guarantees
                // that the nCount-2 and nCount-1 indices below are valid.
                if (bShowAccumulatingSubscans && nCount >= 112 && ResolutionMode.HiRes == Settings.CurrentResolutionMode)
                {
                    // The Y limits are chosen exactly as in NewYAxis_WithoutCrosshairs, so the
                    // marker runs from the bottom to the top of the visible axis.
                    double MinY = Subscan.Defaultscale_MinY;
                    double MaxY = Subscan.Defaultscale_MaxY;
                    if (TouchstonePro.Models.Subscan.ApplyAutoscaling)
                    {
                        MinY = Subscan.Autoscale_MinY;
                        MaxY = Subscan.Autoscale_MaxY;
                    }

                    // The segment joins (X[n-2], MinY) to (X[n-1], MaxY). With X values of 2480.0
                    // and 2480.5 it is a steep diagonal across the full height, and when the two X
                    // values are equal it is vertical.
                    ObservablePoint[] points = new ObservablePoint[2];
                        points[0] = new ObservablePoint(
                            TouchstonePro.Models.Subscan.AccumulatorX[nCount-2],
                            MinY
                        );
                        points[1] = new ObservablePoint(
                            TouchstonePro.Models.Subscan.AccumulatorX[nCount-1],
                            MaxY
                        );
                    lineSeriesLowBandEdge.Values = points;
                    lineSeriesLowBandEdge.Fill = null;
                    lineSeriesLowBandEdge.GeometryFill = null;
                    lineSeriesLowBandEdge.GeometryStroke = null;
                    // Half-pixel white stroke keeps the marker thin against the faint gray
                    // subscans.
                    lineSeriesLowBandEdge.Stroke = new SolidColorPaint(SKColors.White) { StrokeThickness = .5f };
                    lineSeriesLowBandEdge.YToolTipLabelFormatter =
                        (chartPoint) =>
                            chartPoint.Coordinate.SecondaryValue.ToString("F2") + ", " + chartPoint.Coordinate.PrimaryValue.ToString("F0");
                }
            }
            catch(System.Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return;
            }

            ScatterSeries<WeightedPoint> lineSeriesMonitoredSet = new ScatterSeries<WeightedPoint>();
            ScatterSeries<WeightedPoint> lineSeriesPrimarySet = new ScatterSeries<WeightedPoint>();
            ScatterSeries<WeightedPoint> lineSeriesSecondarySet = new ScatterSeries<WeightedPoint>();
            try
            {
                // The three scatter series are passed by ref and filled by the Charts helper.
                // Which dots they hold is decided there, not here.
                Charts.CreateFrequencySetCollectionSeriesPoints(ref lineSeriesMonitoredSet, ref lineSeriesPrimarySet, ref lineSeriesSecondarySet);
            }
            catch(System.Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return;
            }

                    try
                    {
                        // The array chosen depends on which display flags are set. Each array lists
                        // the series in a fixed order, with the threshold line and frequency-set dots
                        // after the traces. The max-hold series is in every array; it stays empty
                        // unless bShowMaxholdTrace is set.
                        if(!(bShowAccumulatingSubscans && bShowLastTrace && bShowAverageTrace))
                        {
                            // Reached only when at least one of subscans, last trace and average
                            // is off. Branches are tested in order, and the first match wins.
                            if(bShowAccumulatingSubscans && bShowLastTrace)
                            {
                                // Subscans with the last trace. The low-band-edge series is listed
                                // whenever subscans are listed, and it stays empty unless its own
                                // HiRes and count conditions held above.
                                lvChart.Series = new ISeries[] { lineSeriesAccumulatingSubscans, lineSeriesLowBandEdge, lineSeriesLastTrace, lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                            }
                            else if(bShowAccumulatingSubscans && bShowAverageTrace && bShowMaxholdTrace)
                            {
                                lvChart.Series = new ISeries[] { lineSeriesAccumulatingSubscans, lineSeriesLowBandEdge, lineSeriesAverage, lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                            }
                            else if(bShowAccumulatingSubscans && bShowAverageTrace)
                            {
                                lvChart.Series = new ISeries[] { lineSeriesAccumulatingSubscans, lineSeriesLowBandEdge, lineSeriesAverage, lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                            }
                            else if(bShowLastTrace && bShowAverageTrace)
                            {
                                // Without subscans the low-band-edge series is left out. It could
                                // not hold points here anyway, because its condition requires
                                // bShowAccumulatingSubscans.
                                lvChart.Series = new ISeries[] { lineSeriesLastTrace, lineSeriesAverage, lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                            }
                            else if(bShowAccumulatingSubscans)
                            {
                                lvChart.Series = new ISeries[] { lineSeriesAccumulatingSubscans, lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                            }
                            else if(bShowLastTrace)
                            {
                                lvChart.Series = new ISeries[] { lineSeriesLastTrace, lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                            }
                            else if(bShowAverageTrace)
                            {
                                lvChart.Series = new ISeries[] { lineSeriesAverage, lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                            }
                            else
                            {
                                // All three main flags are off, so at most the max-hold trace plus
                                // the threshold and frequency-set series are drawn.
                                lvChart.Series = new ISeries[] { lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                            }
                        }
                        else
                        {
                            // All three main flags are set, so every series is assigned whatever
                            // bShowMaxholdTrace is. The max-hold series is still empty unless its
                            // flag was set and data existed.
                            lvChart.Series = new ISeries[] { lineSeriesAccumulatingSubscans, lineSeriesLowBandEdge, lineSeriesLastTrace, lineSeriesAverage, lineSeriesMaxHold, lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                        }
                    }
                    catch(System.Exception ex)
                    {
                        Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                        return;
                    }

                }
                catch (System.Exception ex)
                {
                    // This outer catch covers Prep, the legend labels and the assignment of
                    // lvChart.VisualElements.
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                    return;
                }
            return;
        }

        /// <summary>
        /// Clears the traces and shows only the threshold line and, optionally, the frequency-set
        /// dots. Returns false for an unrecognised scan mode or any exception, and true once Series
        /// is assigned. Unlike Update, it leaves VisualElements alone, so legend labels set by an
        /// earlier Update remain.
        /// </summary>
        public static bool ShowEmpty(CartesianChart lvChart, bool bShowMonitoredDots = true)
        {
            try
            {
                Prep(lvChart);

                LineSeries<ObservablePoint> lineSeriesThreshold = new LineSeries<ObservablePoint>();
                // Uses the same scan-mode-to-range choice as Update. The start/stop values are
                // truncated to whole MHz by the casts.
                if (ScanMode.BroadBand == Settings.CurrentScanMode)
                {
                    Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.CurrentStartFreqMHz.Value, (int)Settings.CurrentStopFreqMHz.Value);
                }
                else if (ScanMode.MonitoredFreqs == Settings.CurrentScanMode)
                {
                    Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.MonitoredStartFreqMHz.Value, (int)Settings.MonitoredStopFreqMHz.Value);
                }
                else if (ScanMode.MonitoredBands == Settings.CurrentScanMode)
                {
                    Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.MonitoredStartFreqMHz.Value, (int)Settings.MonitoredStopFreqMHz.Value);
                }
                else
                {
                    // Prep has already replaced the axes, so a false return still leaves the chart
                    // with the new axes and the old series.
                    return false;
                }

                ScatterSeries<WeightedPoint> lineSeriesMonitoredSet = new ScatterSeries<WeightedPoint>();
                ScatterSeries<WeightedPoint> lineSeriesPrimarySet = new ScatterSeries<WeightedPoint>();
                ScatterSeries<WeightedPoint> lineSeriesSecondarySet = new ScatterSeries<WeightedPoint>();
                // The dot series are built even when bShowMonitoredDots is false, so a failure in
                // the helper still ends the method with false.
                Charts.CreateFrequencySetCollectionSeriesPoints(ref lineSeriesMonitoredSet, ref lineSeriesPrimarySet, ref lineSeriesSecondarySet);

                if (!bShowMonitoredDots)
                {
                    // Replacing Series with only the threshold line removes every trace and dot
                    // from the chart.
                    lvChart.Series = new ISeries[] { lineSeriesThreshold };
                }
                else
                {
                    lvChart.Series = new ISeries[] { lineSeriesThreshold, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesSecondarySet };
                }
            }
            catch(System.Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Draws the latest trace with the threshold line and frequency-set dots, ignoring the
        /// subscan, average and max-hold data. Returns false for an unrecognised scan mode or any
        /// exception, and true after Series is assigned.
        /// </summary>
        public static bool Show(CartesianChart lvChart)
        {
            try
            {
                Prep(lvChart);

                // Points are copied before the scan mode is checked. For an unrecognised mode the
                // copy is discarded and false is returned.
                int nCount = TouchstonePro.Models.Chart.TraceFrequenciesMHz.Count;
                ObservablePoint[] points = new ObservablePoint[nCount];
                for (int n = 0; n < nCount; n++)
                {
                    points[n] = new ObservablePoint(
                        TouchstonePro.Models.Chart.TraceFrequenciesMHz[n],
                        TouchstonePro.Models.Chart.TraceAmplitudesDBM[n]
                    );
                }

                LineSeries<ObservablePoint> lineSeriesThreshold = new LineSeries<ObservablePoint>();
                if (ScanMode.BroadBand == Settings.CurrentScanMode)
                {
                    Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.CurrentStartFreqMHz.Value, (int)Settings.CurrentStopFreqMHz.Value);
                }
                else if (ScanMode.MonitoredFreqs == Settings.CurrentScanMode)
                {
                    Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.MonitoredStartFreqMHz.Value, (int)Settings.MonitoredStopFreqMHz.Value);
                }
                else if (ScanMode.MonitoredBands == Settings.CurrentScanMode)
                {
                    Charts.CreateThresholdLineSeries(ref lineSeriesThreshold, (int)Settings.MonitoredStartFreqMHz.Value, (int)Settings.MonitoredStopFreqMHz.Value);
                }
                else
                {
                    return false;
                }

                LineSeries<ObservablePoint> lineSeriesLastTrace = new LineSeries<ObservablePoint>();
                lineSeriesLastTrace.Values = points;
                lineSeriesLastTrace.Fill = null;
                lineSeriesLastTrace.GeometryFill = null;
                lineSeriesLastTrace.GeometryStroke = null;
                // White stroke with the library's default tooltip formatter, unlike the green
                // trace with the custom tooltip in Update.
                lineSeriesLastTrace.Stroke = new SolidColorPaint(SKColors.White) { StrokeThickness = 1 };

                ScatterSeries<WeightedPoint> lineSeriesMonitoredSet = new ScatterSeries<WeightedPoint>();
                ScatterSeries<WeightedPoint> lineSeriesPrimarySet = new ScatterSeries<WeightedPoint>();
                ScatterSeries<WeightedPoint> lineSeriesSecondarySet = new ScatterSeries<WeightedPoint>();
                Charts.CreateFrequencySetCollectionSeriesPoints(ref lineSeriesMonitoredSet, ref lineSeriesPrimarySet, ref lineSeriesSecondarySet);
                
                // The threshold line sits between the primary and secondary dot series here,
                // whereas Update and ShowEmpty list it before all three.
                lvChart.Series = new ISeries[] { lineSeriesLastTrace, lineSeriesMonitoredSet, lineSeriesPrimarySet, lineSeriesThreshold, lineSeriesSecondarySet };
            }
            catch(System.Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the chart surface and installs new axes built from the current settings, so every
        /// call picks up changed frequency limits or scaling. It always returns true. Exceptions
        /// are not caught here and reach the caller's handler.
        /// </summary>
        public static bool Prep(CartesianChart lvChart)
        {
            // A null easing function turns off animated transitions, so a rebuilt chart is redrawn
            // directly in its new state.
            lvChart.EasingFunction = null;
            // Avalonia's Color constructor takes alpha first, so this colour has alpha 0 with RGB
            // 11,11,11, applied at brush opacity 1.0.
            lvChart.Background = new SolidColorBrush(new Color(0, 11, 11, 11), 1.0);

            var xAxis = NewXAxis_WithoutCrosshairs();
            var yAxis = NewYAxis_WithoutCrosshairs();

            // The name text size and paint set here replace what the factories set. The axis title
            // ends up in s_gray Roboto, upright and normal weight, instead of s_gray1.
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

            // New axis lists are assigned on each call rather than modifying the existing axes, so
            // limits from an earlier call do not carry over.
            lvChart.XAxes = new List<Axis> { xAxis };
            lvChart.YAxes = new List<Axis> { yAxis };
            return true;
        }

        /// <summary>
        /// Builds the frequency axis, whose limits follow Settings.CurrentStartFreqMHz and
        /// CurrentStopFreqMHz. This applies even in monitored modes, where the threshold line uses
        /// the monitored range instead.
        /// </summary>
        public static Axis NewXAxis_WithoutCrosshairs()
        {
            return new Axis
            {
                MinLimit = Settings.CurrentStartFreqMHz,
                MaxLimit = Settings.CurrentStopFreqMHz,

                Name = "Frequency (MHz)",
                NamePaint = new SolidColorPaint(s_gray1),

                TextSize = 12,
                Padding = new LiveChartsCore.Drawing.Padding(5, 15, 5, 5),
                LabelsPaint = new SolidColorPaint(s_gray),
                SeparatorsPaint = new SolidColorPaint(s_gray) { StrokeThickness = .25f },
                ZeroPaint = new SolidColorPaint(s_gray1) { StrokeThickness = 2 },
                TicksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1.5f },
                SubticksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1 },
            };
        }

        /// <summary>
        /// Builds the amplitude axis. Its limits are the Subscan autoscale pair when
        /// ApplyAutoscaling is set, and the default-scale pair otherwise. The low-band-edge marker
        /// in Update uses the same choice so that it spans this axis.
        /// </summary>
        public static Axis NewYAxis_WithoutCrosshairs()
        {
            double MinY = Subscan.Defaultscale_MinY;
            double MaxY = Subscan.Defaultscale_MaxY;
            if (TouchstonePro.Models.Subscan.ApplyAutoscaling)
            {
                MinY = Subscan.Autoscale_MinY;
                MaxY = Subscan.Autoscale_MaxY;
            }
            return new Axis
            {
                   MinLimit = MinY,
                   MaxLimit = MaxY,

                   Name = "Signal Strength (dBm)",
                   NamePaint = new SolidColorPaint(s_gray1),
                   TextSize = 12,
                   Padding = new LiveChartsCore.Drawing.Padding(5, 0, 15, 0),
                   LabelsPaint = new SolidColorPaint(s_gray),
                   SeparatorsPaint = new SolidColorPaint(s_gray) { StrokeThickness = .25f },
                   ZeroPaint = new SolidColorPaint(s_gray1) { StrokeThickness = 2 },
                   TicksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1.5f },
                   SubticksPaint = new SolidColorPaint(s_gray) { StrokeThickness = 1 },
             };
        }
    }
}
