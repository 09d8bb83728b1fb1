using System;
using System.Collections.Generic;
using System.Linq;

using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing;

using Avalonia;


using TouchstonePro.Models;
using Chart = TouchstonePro.Models.Chart;

namespace TouchstonePro.Utilities;

/// <summary>
/// Heat map of recent sweeps. The shared matrix always holds ROWS_HEATMAP rows of equal width.
/// PrepHeatmap must run before ShowHeatmap so that RemoveAt has a last row to remove.
/// </summary>
public class ThresholdHeatmap
{
    // DATA STRUCTURES
    // |--------------|
    // Each row in the list of lists is one sweep spanning the entire
    // frequency range. Hence, there will be a fixed number of columns.
    // The rows hold the most recent sweeps, newest at the top.

    static int ROWS_HEATMAP = 200;               // number of past sweeps shown simultaneously

    static List<List<double>> s_aadMaxMatrix = new List<List<double>>();

    // Learn more here...
    // https://livecharts.dev/docs/Avalonia/2.0.0-rc2/Sketches.Heat

    static public bool PrepHeatmap(CartesianChart lvChart)
    {
        int iHMapSamples = 112;   // each column is a frequency across the entire span

        try
        {
            // Program data structures //

            s_aadMaxMatrix.Clear();  // clear s_aadMaxMatrix to start fresh

            // Every row has to exist with all its columns before UpdateHeatmap reads
            // s_aadMaxMatrix[y][x], or that read would throw.
            for (int iRow = 0; iRow < ROWS_HEATMAP; iRow++)
            {
                s_aadMaxMatrix.Add(new List<double>());
            }

            for (int i = 0; i < ROWS_HEATMAP; i++)
            {
                for (int j = 0; j < iHMapSamples; j++)              // alter columns
                {
                    // Starting every cell at -120 makes an empty history draw as black, the same
                    // colour as a reading below the threshold.
                    s_aadMaxMatrix[i].Add(-120.0);            // picked near the lowest possible
                }
            }

            var yAxis = new Axis
            {
                LabelsPaint = new SolidColorPaint(SKColors.Transparent)
            };

            var xAxis = new Axis
            {
                LabelsPaint = new SolidColorPaint(SKColors.Transparent),
                Padding = new Padding(5, 0, 5, 0)
            };

            lvChart.XAxes = new List<Axis> { xAxis };
            lvChart.YAxes = new List<Axis> { yAxis };

            UpdateHeatmap(lvChart, iHMapSamples);
        }
        catch (Exception ex)
        {
            Support.MyException(Support.__FILE__("TouchstonePro/Utilities/Charts/ThresholdHeatmap.cs"), Support.__LINE__(64), ex.Message);
            return false;
        }

        return true;
    }

    static public bool ShowHeatmap(CartesianChart lvChart)
    {
        int iHMapSamples = 112;   // each column is a frequency across the entire span

        // With no averaged trace yet there is nothing to condense, so the grid is left as it is.
        if (Chart.AveragedTraceAmplitudesDBM.Count == 0) { return false; }

        // The trace is condensed to 112 values so that each matches one column. Indexing
        // amplitudesDBM[j] assumes at least that many come back.
        List<double> amplitudesDBM = DataCondensor.AmplitudesDBM(
            Chart.AveragedTraceAmplitudesDBM, iHMapSamples);

        DataCondensor.FreqsMHz(
            Chart.AveragedFrequenciesMHz, iHMapSamples);

        try
        {
            List<double> row = new List<double>();
            for (int j = 0; j < iHMapSamples; j++) // columns
            {
                double amplitude;

                amplitude = amplitudesDBM[j];

                // important - a given pixel gets a RED stain if the test
                // point that would show up at that pixel is strong enough
                // to be a valid signal...

                if (amplitude < Settings.CurrentThresholdDBM)
                    amplitude = -120.0;

                row.Add(amplitude);
            }

            // replace the first row //

            s_aadMaxMatrix.RemoveAt(ROWS_HEATMAP - 1);  // remove last list from here
            // Inserting at index 0 and dropping the last row keeps the matrix at exactly
            // ROWS_HEATMAP rows, so the newest sweep is row 0 and the oldest falls off the end.
            s_aadMaxMatrix.Insert(0, row);               // put new list at the top

            UpdateHeatmap(lvChart, iHMapSamples);
        }

        catch (Exception ex)
        {
            Support.MyException(Support.__FILE__("TouchstonePro/Utilities/Charts/ThresholdHeatmap.cs"), Support.__LINE__(103), ex.Message);
            return false;
        }

        return true;
    }

    static bool UpdateHeatmap(CartesianChart lvChart, int iNCOLS)
    {
        // Points are laid out row by row, so the point for row y, column x sits at y * iNCOLS + x.
        // With 112 columns and 200 rows that is 22,400 points.
        var values = new WeightedPoint[iNCOLS * ROWS_HEATMAP];

        int x = 0;
        int y = 0;
        int w = 0, iValueIndex = 0;

        try
        {
            // Clearing the easing function stops an animation from running each time a new row is
            // accepted and the whole series is replaced.
            lvChart.EasingFunction = null;         // avoids transitions every time a new row is accepted

            var hs = new HeatSeries<WeightedPoint>
            {
                // Data for a heatmap is a series of weighted points
                // A heatmap always maps the weights to a given color

                // Linear interpolation, this is the default.

                // The black-half is pretty imperfect !!!
                // https://stackoverflow.com/questions/76849066/how-to-configure-the-gradient-of-a-heatseries-in-livecharts2

                HeatMap = new[]
                {
                        LiveChartsSkiaSharp.AsLvcColor(new SKColor(  0, 0,0)),
                        LiveChartsSkiaSharp.AsLvcColor(new SKColor(255, 0, 0))
                }
            };

            // Values in a Heatmap are a series of weighted points

            for (y = 0; y < ROWS_HEATMAP; y++)
            {
                for (x = 0; x < iNCOLS; x++)
                {
                    // each of 112 columns with a few number of rows filled. The number of rows is the number of past
                    // sweeps being shown simultaneously

                    // x, y, heat-value
                    w = (int)s_aadMaxMatrix[y][x];

                    // The weight is truncated to an int, so fractional dBm values are lost. Every
                    // reading below the threshold lands on -120, which is the darkest colour in
                    // the gradient.
                    values[iValueIndex++] = new WeightedPoint(x, ROWS_HEATMAP - 1 - y, w);   // row 0 (newest) at the top
                }
            }

            /*Values in a Heatmap are a series of weighted points*/
            hs.Values = values;

            // Negative padding makes neighbouring cells overlap by a pixel, so no background shows
            // between data pixels.
            hs.PointPadding = new(-1, -1, -1, -1);        // we do not want a gap or white space between successive data pixels


            lvChart.Series = new HeatSeries<WeightedPoint>[] { hs };
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }
}
