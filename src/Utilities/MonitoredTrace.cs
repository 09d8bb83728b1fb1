/*
 * Builds and refreshes a LiveCharts cartesian chart that plots the accumulated subscan spectrum
 * for the monitored views. PrepSpectrumTrace styles the chart and installs a frequency axis and a
 * signal-strength axis whose limits come from Settings and Subscan. UpdateSpectrumTrace, called
 * afterwards and on each refresh, rebuilds the series from Subscan's accumulator arrays and pairs
 * the trace with a threshold line. Exceptions go to Support.MyException instead of propagating, so
 * a failed update leaves the chart's previous series showing.
 */
using System;
using System.Collections.Generic;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;
using TouchstonePro.Models;
using Avalonia.Media;
using Avalonia.Data.Converters;
using LiveChartsCore.SkiaSharpView.Avalonia;

namespace TouchstonePro.Utilities;

/// <summary>
/// Has only static members, so callers use it without creating an instance.
/// </summary>
public class MonitoredTrace
{
    #region constants
    /// <summary>
    /// Axis colors: s_gray is the lighter shade, used for labels, separators and ticks, and s_gray1
    /// for the zero lines.
    /// </summary>
    private static readonly SKColor s_gray = new(195, 195, 195);
    private static readonly SKColor s_gray1 = new(160, 160, 160);
    private static readonly SKColor s_gray2 = new(90, 90, 90);
    private static readonly SKColor s_dark3 = new(60, 60, 60);
    private static readonly SKColor s_crosshair = new(255, 171, 145);


    private static int AMPLITUDE_UPPER = -60;
    private static int AMPLITUDE_LOWER = -120;
    #endregion constants

    /// <summary>
    /// Turns off easing so redraws don't animate and sets a background whose alpha is 0, which
    /// makes it fully transparent. It then replaces the axes with one X axis over the monitored
    /// start and stop frequencies and one Y axis on Subscan's default scale. It always returns
    /// true; a failure throws to the caller instead.
    /// </summary>
    public static bool PrepSpectrumTrace(CartesianChart lvChart)
    {
        #region cosmetics
        lvChart.EasingFunction = null;
        lvChart.Background = new SolidColorBrush(new Color(0, 11, 11, 11));

        var xAxis = new Axis
        {
            MinLimit = Settings.MonitoredStartFreqMHz,
            MaxLimit = Settings.MonitoredStopFreqMHz,
            Name = "Frequency (MHz)",
            NamePaint = new SolidColorPaint(s_gray1),
            TextSize = 12,
            Padding = new LiveChartsCore.Drawing.Padding(5, 15, 5, 5),
            LabelsPaint = new SolidColorPaint(s_gray),
            SeparatorsPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 0.25f },
            ZeroPaint = new SolidColorPaint(s_gray1) { StrokeThickness = 2 },
            TicksPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 1.5f },
            SubticksPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 1 }

        };

        var yAxis = new Axis
        {
            MinLimit = Subscan.Defaultscale_MinY,
            MaxLimit = Subscan.Defaultscale_MaxY,
            Name = "Signal Strength (dBm)",
            NamePaint = new SolidColorPaint(s_gray1),
            TextSize = 12,
            Padding = new LiveChartsCore.Drawing.Padding { Left = 5, Right = 15, Top = 0, Bottom = 0 },
            LabelsPaint = new SolidColorPaint(s_gray),
            SeparatorsPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 0.25f },
            ZeroPaint = new SolidColorPaint(s_gray1) { StrokeThickness = 2 },
            TicksPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 1.5f },
            SubticksPaint = new SolidColorPaint { Color = s_gray, StrokeThickness = 1 }
        };

        // These assignments override the NamePaint set in the initializers, so axis titles are
        // drawn in s_gray with Roboto rather than in s_gray1.
        xAxis.NameTextSize = 14;

        xAxis.NamePaint = new SolidColorPaint()
        {
            Color = s_gray,
            FontFamily = "Roboto",
            SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
        };

        yAxis.NameTextSize = 14;

        yAxis.NamePaint = new SolidColorPaint()
        {
            Color = s_gray,
            FontFamily = "Roboto",
            SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
        };

        #endregion cosmetics
        // New lists replace any existing axes, so calling this again after a mode switch does not
        // stack extra axes.
        lvChart.XAxes = new List<Axis> { xAxis };
        lvChart.YAxes = new List<Axis> { yAxis };
        return true;
    }
    public static void UpdateSpectrumTrace(CartesianChart lvChart)
    {
        try
        {
            LineSeries<ObservablePoint> liveSpectrum = new();
            try
            {
                // Count_Accumulator bounds the copy, so AccumulatorX and AccumulatorY must each
                // hold at least that many entries; otherwise indexing throws and the catch
                // abandons the update. A count of 0 yields an empty trace.
                var c = Subscan.Count_Accumulator;
                var points = new ObservablePoint[c];
                for (var i = 0; i < c; i++) points[i] =
                        new ObservablePoint(Subscan.AccumulatorX[i], Subscan.AccumulatorY[i]);
                liveSpectrum.Values = points;
                // No area fill and no point markers; only the thin stroke below is drawn.
                liveSpectrum.Fill = null;
                liveSpectrum.GeometryFill = null;
                liveSpectrum.GeometryStroke = null;
                // An alpha of 80 out of 255 makes the line mostly transparent.
                liveSpectrum.Stroke = new SolidColorPaint(new SKColor(160, 160, 160, 80)) { StrokeThickness = 1 };

                // X (SecondaryValue) gets two decimals and Y (PrimaryValue) none, so the point
                // (462.1234, -87.4) shows as "462.12, -87".
                liveSpectrum.YToolTipLabelFormatter =
                      (chartPoint) => chartPoint.Coordinate.SecondaryValue.ToString("F2") + ", " + chartPoint.Coordinate.PrimaryValue.ToString("F0");
            }
            catch (Exception ex)
            {
                Support.MyException(ex.Message);
                return;
            }
            // Create the threshold trace
            LineSeries<ObservablePoint> liveThreshold = new();
            try
            {
                // Both monitored modes truncate the stop frequency to int and add 1, so 470.6 MHz
                // becomes 471. In any other mode the method returns without touching the chart. A
                // null frequency makes Value throw, which the catch reports.
                if (Settings.CurrentScanMode == ScanMode.PerformSpectrumAnalysis)
                    Charts.CreateThresholdLineSeries(
                        ref liveThreshold,
                        (int)Settings.CurrentStartFreqMHz.Value,
                        (int)Settings.CurrentStopFreqMHz.Value);
                else if (ScanMode.MonitoredFreqs == Settings.CurrentScanMode)
                    Charts.CreateThresholdLineSeries(
                        ref liveThreshold,
                        (int)Settings.MonitoredStartFreqMHz.Value,
                        (int)Settings.MonitoredStopFreqMHz.Value + 1);
                else if (ScanMode.MonitoredBands == Settings.CurrentScanMode)
                    Charts.CreateThresholdLineSeries(
                        ref liveThreshold,
                        (int)Settings.MonitoredStartFreqMHz.Value,
                        (int)Settings.MonitoredStopFreqMHz.Value + 1);
                else return;
            }
            catch (Exception ex)
            {
                Support.MyException(ex.Message);
                return;
            }

            // Both series are assigned together in one new array, so the spectrum never appears
            // without its threshold line.
            lvChart.Series = new ISeries[]
            {
                liveSpectrum,
                liveThreshold
            };
        }
        catch (Exception ex)
        {
            Support.MyException(ex.Message);
            return;
        }
    }
}
