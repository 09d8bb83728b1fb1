/*
 * Draws two LiveCharts views of the averaged spectrum trace: a fading 60-row by 112-column heat
 * map of where amplitudes have landed, and a lime line trace with a threshold line. PrepDensityMap
 * zeroes the shared static matrix and hides all axis paint. ShowDensityMap condenses the latest
 * averaged trace to 112 points, decays every cell, stamps the new hits, and then has
 * UpdateDensityMap rebuild a heat series from the matrix. PrepSpectrumTrace sets up labelled axes,
 * and UpdateSpectrumTrace replaces the line chart's series on each call. The matrix and the update
 * counter are static, so every chart passed in shares them, and PrepDensityMap must run before
 * ShowDensityMap.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;

using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;

using SkiaSharp;

using TouchstonePro.Models;
using Chart = TouchstonePro.Models.Chart;

namespace TouchstonePro.Utilities
{
    public class DensityChart
    {
        private static readonly SKColor s_gray = new SKColor(195, 195, 195);
        private static readonly SKColor s_gray1 = new SKColor(160, 160, 160);
        private static readonly SKColor s_gray2 = new SKColor(90, 90, 90);
        private static readonly SKColor s_dark3 = new SKColor(60, 60, 60);
        private static readonly SKColor s_crosshair = new SKColor(255, 171, 145);
        /// <summary>
        /// Matrix shape: 60 amplitude rows by 112 frequency columns, with one column per condensed
        /// trace point.
        /// </summary>
        static int ROWS_DENSITY = 60;
        static int COLS_DENSITY = 112;
        /// <summary>
        /// Indexed [row][column]. It holds no rows until PrepDensityMap fills it, so ShowDensityMap
        /// called earlier throws on indexing, and its catch returns false.
        /// </summary>
        static List<List<double>> s_aadDensityMatrix = new List<List<double>>();
        /// <summary>
        /// Clamp range in dBm for density amplitudes. AMPLITUDE_LOWER also sets the offset in the
        /// row mapping.
        /// </summary>
        static int AMPLITUDE_UPPER = -60;
        static int AMPLITUDE_LOWER = -120;
        /// <summary>
        /// While this is zero, UpdateDensityMap only increments it and returns. That skips the
        /// first render of the whole process, which is normally the one PrepDensityMap triggers.
        /// </summary>
        public static int Counter_DensityUpdates = 0;

        public static bool PrepDensityMap(CartesianChart lvChart)
        {
            try
            {
                // Turning easing off makes each new series appear at once instead of animating
                // from the previous one.
                lvChart.EasingFunction = null;

                // Alpha is the first argument and is zero, so the background is fully transparent.
                lvChart.Background = new SolidColorBrush(Color.FromArgb(0, 11, 11, 11));

                // Clearing and refilling with zeros erases all accumulated history, so calling
                // this again restarts the fade display from blank.
                s_aadDensityMatrix.Clear();
                for (int i = 0; i < ROWS_DENSITY; ++i)
                {
                    List<double> ad = new List<double>();
                    s_aadDensityMatrix.Add(ad);
                }

                for (int j = 0; j < ROWS_DENSITY; ++j)
                {
                    for (int k = 0; k < COLS_DENSITY; ++k)
                    {
                        s_aadDensityMatrix[j].Add(0.0);
                    }
                }

                // Every axis paint is transparent, so only the heat cells are visible and the axes
                // just reserve padding.
                Axis r_xa = new Axis();
                r_xa.Name = "X-Axis";
                r_xa.NamePaint = new SolidColorPaint(SKColors.Transparent);
                r_xa.TextSize = 14;
                r_xa.Padding = new LiveChartsCore.Drawing.Padding(5, 0, 10, 0);
                r_xa.LabelsPaint = new SolidColorPaint(SKColors.Transparent);
                r_xa.SeparatorsPaint = new SolidColorPaint { Color = SKColors.Transparent, StrokeThickness = 0.25f };
                r_xa.ZeroPaint = new SolidColorPaint { Color = SKColors.Transparent, StrokeThickness = 2 };
                r_xa.TicksPaint = new SolidColorPaint { Color = SKColors.Transparent, StrokeThickness = 1.5f };
                r_xa.SubticksPaint = new SolidColorPaint { Color = SKColors.Transparent, StrokeThickness = 1 };
                Axis x_axis = r_xa;

                Axis r_ya = new Axis();
                r_ya.Name = "Y-Axis";
                r_ya.NamePaint = new SolidColorPaint(SKColors.Transparent);
                r_ya.TextSize = 0;
                r_ya.Padding = new LiveChartsCore.Drawing.Padding(5, 30, 15, 0);
                r_ya.LabelsPaint = new SolidColorPaint(SKColors.Transparent);
                r_ya.SeparatorsPaint = new SolidColorPaint { Color = SKColors.Transparent, StrokeThickness = 0.25f };
                r_ya.ZeroPaint = new SolidColorPaint { Color = SKColors.Transparent, StrokeThickness = 2 };
                r_ya.TicksPaint = new SolidColorPaint { Color = SKColors.Transparent, StrokeThickness = 1.5f };
                r_ya.SubticksPaint = new SolidColorPaint { Color = SKColors.Transparent, StrokeThickness = 1 };
                Axis y_axis = r_ya;

                lvChart.XAxes = new List<Axis> { x_axis };
                lvChart.YAxes = new List<Axis> { y_axis };

                // The return value is ignored, so this method reports true even when the first
                // render is skipped by the counter.
                UpdateDensityMap(lvChart);
            }
            catch (Exception exception)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), exception.Message);
                return false;
            }
            // show everything
            return true;
        }
        
        public static bool PrepSpectrumTrace(CartesianChart lvChart)
        {
            lvChart.EasingFunction = null;

            lvChart.Background = new SolidColorBrush(Color.FromArgb(0, 11, 11, 11));

            Axis r_xa = new Axis();
            // The limits are read once, here. A later change to the start or stop frequency shows
            // only after this method runs again.
            r_xa.MinLimit = Models.Settings.CurrentStartFreqMHz;
            r_xa.MaxLimit = Models.Settings.CurrentStopFreqMHz;
            r_xa.Name = "Frequency (MHz)";
            r_xa.NamePaint = new SolidColorPaint(s_gray1);
            r_xa.TextSize = 12;
            r_xa.Padding = new LiveChartsCore.Drawing.Padding(5, 15, 5, 5);
            r_xa.LabelsPaint = new SolidColorPaint(s_gray);
            r_xa.SeparatorsPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 0.25f };
            r_xa.ZeroPaint = new SolidColorPaint { Color = s_gray1, StrokeThickness = 2 };
            r_xa.TicksPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 1.5f };
            r_xa.SubticksPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 1 };
            Axis x_axis = r_xa;

            Axis r_ya = new Axis();
            r_ya.MinLimit = Subscan.Defaultscale_MinY;
            r_ya.MaxLimit = Subscan.Defaultscale_MaxY;
            r_ya.Name = "Signal Strength (dBm)";
            r_ya.NamePaint = new SolidColorPaint(s_gray1);
            r_ya.TextSize = 12;
            r_ya.Padding = new LiveChartsCore.Drawing.Padding(5, 0, 15, 0);
            r_ya.LabelsPaint = new SolidColorPaint(s_gray);
            r_ya.SeparatorsPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 0.25f };
            r_ya.ZeroPaint = new SolidColorPaint { Color = s_gray1, StrokeThickness = 2 };
            r_ya.TicksPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 1.5f };
            r_ya.SubticksPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 1 };

            Axis y_axis = r_ya;
            // This replaces the plain gray NamePaint set above with a Roboto, upright paint of the
            // same color.
            x_axis.NameTextSize = 14;
            x_axis.NamePaint = new SolidColorPaint()
            {
                Color = s_gray,
                FontFamily = "Roboto",
                SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright),
            };
            y_axis.NameTextSize = 14;
            y_axis.NamePaint = new SolidColorPaint()
            {
                Color = s_gray,
                FontFamily = "Roboto",
                SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright),
            };

            lvChart.XAxes = new List<Axis> { x_axis };
            lvChart.YAxes = new List<Axis> { y_axis };

            return true;
        }

        
   
        /// <summary>
        /// Call this once per averaged trace. It returns false when there is no data or on any
        /// exception. An amplitude that maps outside the matrix is skipped.
        /// </summary>
        public static bool ShowDensityMap(CartesianChart lvChart)
        {
            // Fixed at 112 to match COLS_DENSITY, so each condensed point lands in its own matrix
            // column.
            Int32 nTraceFreqs = 112;
            Int32 nRow = 0;
            Int32 nCol = 0;
            Double[] adAmps = new Double[nTraceFreqs];

            try
            {
                if (Chart.AveragedTraceAmplitudesDBM.Count == 0)
                    return false; // reset in progress
                
                // If the condensed list holds fewer than 112 values, list[i] below throws and the
                // catch returns false without touching the chart.
                List<double> list = DataCondensor.AmplitudesDBM(Chart.AveragedTraceAmplitudesDBM,nTraceFreqs);
                List<double> list1 = DataCondensor.FreqsMHz(Chart.AveragedFrequenciesMHz, nTraceFreqs);
                
                // crop to upper and lower limits
                for (Int32 i = 0; i < nTraceFreqs; i++)
                {
                    Double dAmp = list[i];
                    adAmps[i] = dAmp;
                    // Example: -130.4 becomes -120 and -45 becomes -60. Values inside the range
                    // are copied unchanged.
                    if (dAmp < AMPLITUDE_LOWER) adAmps[i] = AMPLITUDE_LOWER;
                    else if (dAmp > AMPLITUDE_UPPER) adAmps[i] = AMPLITUDE_UPPER;
                }
                
                // to show them fade away in time, each density slot fades to zero slowly
                for (nRow = 0; nRow < ROWS_DENSITY; ++nRow)
                {
                    for (nCol = 0; nCol < COLS_DENSITY; ++nCol)
                    {
                        // A cell hit once gets +8, so with no further hits it fades to zero after
                        // four calls.
                        s_aadDensityMatrix[nRow][nCol] -= 2;
                        if (s_aadDensityMatrix[nRow][nCol] < 0) s_aadDensityMatrix[nRow][nCol] = 0;
                    }
                }
                
                // Column 0 is never stamped by this loop; it changes only through decay and the
                // left tail of column 1.
                for (nCol = 1; nCol < COLS_DENSITY; ++nCol)
                {
                    // The cast truncates toward zero, so -75.7 becomes -75, which maps to row 35
                    // below.
                    Int32 nAmp = (Int32)adAmps[nCol];
                    if (nAmp < AMPLITUDE_LOWER)
                        nAmp = AMPLITUDE_LOWER;
                    else if (nAmp > AMPLITUDE_UPPER)
                        nAmp = AMPLITUDE_UPPER;
                    // Readings under the user threshold add nothing, so that column only decays
                    // this round.
                    if (nAmp < Models.Settings.CurrentThresholdDBM)
                        continue;

                    // Maps the clamped amplitude to a row: nAmp + 120 - 10. -110 dBm gives row
                    // 0, -80 gives row 30, and -60 gives row 50. Anything below -110 lies under
                    // the matrix and is skipped here, like a reading below the threshold.
                    nRow = nAmp + -1*AMPLITUDE_LOWER - 10;
                    // Rows below zero come from amplitudes under -110 dBm after the clamp.
                    if (nRow < 0)
                        continue; // raise this floor so not below zero!
                    // The band reaches nRow+2, so a row at 58 or above would index past the last
                    // row. With the clamp at -60 the highest row is 50, and 52 stays inside.
                    if(nRow + 2 >= ROWS_DENSITY)
                        continue; // raise this ceiling!

                    // Each hit marks a vertical band of rows nRow-2 to nRow+2 with +8 each. It
                    // also marks a horizontal tail on row nRow: +6, +4 and +2 at one, two and
                    // three columns away. The row and column guards keep the band inside row 0
                    // and the tail inside 0 to 111.
                    s_aadDensityMatrix[nRow][nCol] = s_aadDensityMatrix[nRow][nCol] + 8;
                    // Unguarded because the check above already keeps nRow+2 below 60.
                    s_aadDensityMatrix[nRow+2][nCol] = s_aadDensityMatrix[nRow+2][nCol] + 8;
                    s_aadDensityMatrix[nRow+1][nCol] = s_aadDensityMatrix[nRow+1][nCol] + 8;
                    if (nRow > 0)
                        s_aadDensityMatrix[nRow-1][nCol] = s_aadDensityMatrix[nRow-1][nCol] + 8;
                    if (nRow > 1)
                        s_aadDensityMatrix[nRow-2][nCol] = s_aadDensityMatrix[nRow-2][nCol] + 8;
                    if (nCol > 1)
                        s_aadDensityMatrix[nRow][nCol - 1] = s_aadDensityMatrix[nRow][nCol - 1] + 6;
                    if (nCol > 2)
                        s_aadDensityMatrix[nRow][nCol - 2] = s_aadDensityMatrix[nRow][nCol - 2] + 4;
                    if (nCol > 3)
                        s_aadDensityMatrix[nRow][nCol - 3] = s_aadDensityMatrix[nRow][nCol - 3] + 2;
                    // The right tail is written only while the column plus its offset stays below
                    // 111. Example: a hit at column 109 adds +6 at 110 and skips +4 and +2.
                    if (nCol < COLS_DENSITY-1-1)
                        s_aadDensityMatrix[nRow][nCol + 1] = s_aadDensityMatrix[nRow][nCol + 1] + 6;
                    if (nCol < COLS_DENSITY-1-2)
                        s_aadDensityMatrix[nRow][nCol + 2] = s_aadDensityMatrix[nRow][nCol + 2] + 4;
                    if (nCol < COLS_DENSITY-1-3)
                        s_aadDensityMatrix[nRow][nCol + 3] = s_aadDensityMatrix[nRow][nCol + 3] + 2;
                }
                
                // The matrix keeps its decay and new hits even if rendering fails, because
                // UpdateDensityMap catches and reports on its own.
                UpdateDensityMap(lvChart);
            }
            catch (Exception exception)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), exception.Message);
                return false;
            }

            // show everything
            return true;
        }

        static bool UpdateDensityMap(CartesianChart lvChart)
        {
            // The Weighted Point in a heat map represents the pixel for that color in the heat map
            WeightedPoint[] aoWP = new WeightedPoint[COLS_DENSITY * ROWS_DENSITY];
            var nCol = 0;
            var nRow = 0;
            // The write position runs row by row, so cell [row][col] lands at row*112 + col.
            var ptr = 0;
            
            try
            {
                if (Counter_DensityUpdates == 0)
                {
                    ++Counter_DensityUpdates; // de-shadow the plot but skip first time
                    return false;
                }
            
                lvChart.EasingFunction = null;

                // Define a new series
                var heatSeries = new HeatSeries<WeightedPoint>();

                // define the gradient...
                heatSeries.HeatMap = new LvcColor[]
                {
/*0*/               new SKColor(000,000,000).AsLvcColor(), // Black
/*1*/               new SKColor(32,42,68).AsLvcColor(), // Cadet blue
/*2*/               new SKColor(000,000,255).AsLvcColor(), // Blue
/*3*/               new SKColor(000,255,000).AsLvcColor(), // Green
/*4*/               new SKColor(254,219,000).AsLvcColor(), // yellow
/*5*/               new SKColor(255,000,000).AsLvcColor(), // Red

                };

                for (nRow = 0; nRow < ROWS_DENSITY; nRow += 1)
                {
                    for (nCol = 0; nCol < COLS_DENSITY; nCol += 1)
                    {
                        // The weight is the cell value truncated to int, with X as the column and
                        // Y as the row. A cell that has decayed to 1.5 therefore weighs 1.
                        aoWP[ptr++] = new WeightedPoint(nCol, nRow, (int)s_aadDensityMatrix[nRow][nCol]);
                    }
                }

                heatSeries.Values = aoWP;
                // Padding of -1 is applied on all four sides of every heat cell.
                heatSeries.PointPadding = new LiveChartsCore.Drawing.Padding(-1, -1, -1, -1);
                // The chart gets a fresh series on every call instead of an update to the values
                // of an old one.
                lvChart.Series = new HeatSeries<WeightedPoint>[] { heatSeries };
            }
            catch (Exception exception)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), exception.Message);
                return false;
            }
            // show everything
            return true;
        }

        public static void UpdateSpectrumTrace(CartesianChart lvChart)
        {
            try
            {
                if (Chart.AveragedTraceAmplitudesDBM.Count == 0)
                    return; // reset in progress

                // Both lists are condensed to 112 points, the same width the density map uses, and
                // are paired by index below.
                List<double> list = DataCondensor.AmplitudesDBM(Chart.AveragedTraceAmplitudesDBM, 112);
                List<double> list1 = DataCondensor.FreqsMHz(Chart.AveragedFrequenciesMHz, 112);

                var spectrum = new LineSeries<ObservablePoint>();

                try
                {
                    // The loop runs over the frequency count, so an amplitude list shorter than
                    // the frequency list throws in the loop. The chart then keeps its old series.
                    int size = list1.Count;
                    var spectrumPoints = new ObservablePoint[size];

                    try
                    {
                        for (int i = 0; i < size; i++)
                        {
                            double x = list1[i];
                            double y = list[i];
                            spectrumPoints[i] = new ObservablePoint(x, y);
                        }
                    }
                    catch (Exception)
                    {
                        return; // lock problems
                    }

                    spectrum.Values = spectrumPoints;
                    // With no fill and no point geometry, only the one-pixel lime stroke is drawn.
                    spectrum.Fill = null;
                    spectrum.GeometryFill = null;
                    spectrum.GeometryStroke = null;
                    spectrum.Stroke = new SolidColorPaint(SKColors.Lime) { StrokeThickness = 1 };
                    // The tooltip shows frequency to two decimals and amplitude as a whole number,
                    // for example "433.92, -72".
                    spectrum.YToolTipLabelFormatter =
                     (chartPoint) => $"{chartPoint.Coordinate.SecondaryValue:F2}, {chartPoint.Coordinate.PrimaryValue:F0}";
                }
                catch (Exception exception)
                {
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), exception.Message);
                    return;
                }

                //-----------------------------------------------------------------
                /// must have at least two frequencies
                //-----------------------------------------------------------------
                var thresholdLine = new LineSeries<ObservablePoint>();
                try
                {
                    // Specific-span mode draws the threshold across the current start and stop
                    // frequencies. Both monitored modes use the monitored start and stop instead.
                    // The casts truncate, so 433.9 MHz becomes 433.
                    if (Models.ScanMode.SpecificFreqSpan == Models.Settings.CurrentScanMode)
                        Charts.CreateThresholdLineSeries(ref thresholdLine, (int)Models.Settings.CurrentStartFreqMHz, (int)Models.Settings.CurrentStopFreqMHz);

                    else if (Models.ScanMode.MonitoredFreqs == Models.Settings.CurrentScanMode)
                        Charts.CreateThresholdLineSeries(ref thresholdLine, (int)Models.Settings.MonitoredStartFreqMHz, (int)Models.Settings.MonitoredStopFreqMHz);

                    else if (Models.ScanMode.MonitoredBands == Models.Settings.CurrentScanMode)
                        Charts.CreateThresholdLineSeries(ref thresholdLine, (int)Models.Settings.MonitoredStartFreqMHz, (int)Models.Settings.MonitoredStopFreqMHz);

                    else // Live mode
                        return;
                }
                catch (Exception exception)
                {
                    Support.MyException(Support.__FILE__(), Support.__LINE__(), exception.Message);
                    return;
                }

                //-----------------------------------------------------------------
                lvChart.Series = new ISeries[]
                {
                    spectrum,
                    thresholdLine,
                };
            }
            catch (Exception exception)
            {
                // Failures here are reported and swallowed, and the method returns nothing either
                // way, so callers cannot tell whether the chart changed.
                Support.MyException(Support.__FILE__(), Support.__LINE__(), exception.Message);
            }
        }

    }
}
