/*
 * Keeps a scrolling heatmap of amplitude history on a LiveCharts Cartesian chart, newest row at
 * the top. Prep rebuilds the shared static matrix as 200 rows of 112 cells set to -100, hides the
 * axis labels, and draws it. Show condenses the averaged trace amplitudes to 112 values, pushes
 * them in as row 0 while dropping the oldest row, and redraws. UpdateHeatmap rebuilds the whole
 * series from the matrix on every call. Prep must run before Show, because Show removes index 199
 * and every row needs 112 cells.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System;
using System.Collections.Generic;
using static LiveChartsCore.SkiaSharpView.LiveChartsSkiaSharp;


namespace TouchstonePro.Utilities
{
    public class Waterfall
    {
        static readonly SKColor s_gray = new SKColor(195, 195, 195);
        static readonly SKColor s_gray1 = new SKColor(160, 160, 160);
        static readonly SKColor s_gray2 = new SKColor(90, 90, 90);
        static readonly SKColor s_dark3 = new SKColor(60, 60, 60);
        static readonly SKColor s_crosshair = new SKColor(255, 171, 145);
        /// <summary>
        /// Number of history rows; it fixes both the matrix height and the size of the point array.
        /// </summary>
        static int ROWS_HEATMAP = 200;
        /// <summary>
        /// Shared by all three methods; index 0 holds the newest row and index 199 the oldest.
        /// </summary>
        static List<List<double>> s_aadMaxMatrix = new List<List<double>>();
        public static bool Prep(CartesianChart lvChart)
        {
            // Must equal the column count used in Show, since UpdateHeatmap reads this many cells
            // from every row.
            int iNCOLS = 112;
            try
            {
                // Clearing first means a repeated Prep call starts over instead of adding more
                // rows.
                s_aadMaxMatrix.Clear();

                for (int i = 0; i < ROWS_HEATMAP; i++)
                {
                    List<double> adTemp = new List<double>();
                    s_aadMaxMatrix.Add(adTemp);
                }

                // Populate matrix with fill in values
                for (int iRow = 0; iRow < ROWS_HEATMAP; iRow++)
                {
                    for (int iCol = 0; iCol < iNCOLS; iCol++)
                    {
                        s_aadMaxMatrix[iRow].Add(-100);
                    }
                }

                var xAxis = new Axis
                {
                    LabelsPaint = new SolidColorPaint(SKColors.Transparent),
                    Padding = new Padding(5, 0, 5, 0),
                };

                var yAxis = new Axis
                {
                    LabelsPaint = new SolidColorPaint(SKColors.Transparent)
                };
                lvChart.XAxes = new List<Axis>() { xAxis };
                lvChart.YAxes = new List<Axis>() { yAxis };

                UpdateHeatmap(lvChart, iNCOLS);
            }
            catch (Exception e)
            {
                // Logs the error and reports failure, possibly leaving the matrix only partly
                // filled.
                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                return false;
            }
            return true;
        }
        public static bool Show(CartesianChart lvChart)
        {
            int iNCOLS = 112;
            // With no trace data, Show returns false and leaves both the matrix and the chart
            // unchanged.
            if (Models.Chart.AveragedTraceAmplitudesDBM.Count == 0) return false;

            var adMags = DataCondensor.AmplitudesDBM(Models.Chart.AveragedTraceAmplitudesDBM, iNCOLS);
            var adFreqsMHz = DataCondensor.FreqsMHz(Models.Chart.AveragedFrequenciesMHz, iNCOLS);

            try
            {
                List<double> adNewData = new List<double>();
                for (int iCol = 0; iCol < iNCOLS; iCol++)
                {
                    adNewData.Add(adMags[iCol]);
                }
                // Removing the last row and then inserting at 0 keeps the count at 200: the old
                // row 0 moves to index 1 and the old row 199 is dropped. Without a prior Prep,
                // RemoveAt throws and Show returns false.
                s_aadMaxMatrix.RemoveAt(ROWS_HEATMAP - 1);
                s_aadMaxMatrix.Insert(0, adNewData);

                UpdateHeatmap(lvChart, iNCOLS);
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                return false;
            }

            return true;
        }
        static bool UpdateHeatmap(CartesianChart lvChart, int iNCOLS)
        {
            // 112 × 200 = 22400 points, filled row by row through iLoop.
            var values = new WeightedPoint[iNCOLS * ROWS_HEATMAP];
            int iX = 0;
            int iY = 0;
            int iPower = 0;
            int iLoop = 0;

            try
            {
                // With no easing, each redraw appears at once and is not animated.
                lvChart.EasingFunction = null;

                var series = new HeatSeries<WeightedPoint>
                {
                    HeatMap = new[]
                    {
                        LiveChartsSkiaSharp.AsLvcColor(new SKColor(0, 0, 0)),
                        LiveChartsSkiaSharp.AsLvcColor(new SKColor(32, 42, 68)),
                        LiveChartsSkiaSharp.AsLvcColor(new SKColor(0, 0, 255)),
                        LiveChartsSkiaSharp.AsLvcColor(new SKColor(0, 255, 0)),
                        LiveChartsSkiaSharp.AsLvcColor(new SKColor(254, 219, 0)),
                        LiveChartsSkiaSharp.AsLvcColor(new SKColor(255, 0, 0)),
                    }
                };

                for (int iRow = 0; iRow < ROWS_HEATMAP; iRow++)
                {
                    for (int iCol = 0; iCol < iNCOLS; iCol++)
                    {
                        iX = iCol;
                        // Flips the row index so that row 0 gets y = 199 and row 199 gets y = 0.
                        iY = ROWS_HEATMAP - 1 - iRow;   // row 0 (newest) at the top
                        // The cast truncates toward zero, so -73.6 becomes a weight of -73.
                        iPower = (int)s_aadMaxMatrix[iRow][iCol];
                        values[iLoop++] = new WeightedPoint(iX, iY, iPower);
                    }
                }

                series.Values = values;
                // Negative padding grows each cell past its slot, so neighboring cells leave no
                // gap.
                series.PointPadding = new Padding(-1, -1, -1, -1);
                // The whole series is replaced on every call and is never updated in place.
                lvChart.Series = new HeatSeries<WeightedPoint>[] { series };
            }
            catch (Exception)
            {
                // Failures here are not logged, and Prep and Show ignore this return value.
                return false;
            }
            return true;
        }
    }
}
