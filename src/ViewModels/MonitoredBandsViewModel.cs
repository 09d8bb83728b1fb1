using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media;
using OxyPlot.Series;
using TouchstonePro.Models;
using TouchstonePro.Utilities;

namespace TouchstonePro.ViewModels;

/// <summary>
/// As MonitoredFrequenciesViewModel, for bands: the static list is cleared and refilled with the
/// default bands by every constructor call.
/// </summary>
public class MonitoredBandsViewModel
{
    /// <summary>
    /// Default bands: the 6 MHz UHF TV channels 14 to 34 (470 to 596 MHz).
    /// </summary>
    private static DefaultMonitoredBand[] _defaultMonitoredBands = Enumerable.Range(14, 21)
        .Select(ch => new DefaultMonitoredBand(470 + 6 * (ch - 14), 476 + 6 * (ch - 14), $"TV Channel {ch}"))
        .ToArray();

    public static int COLS_AMPLITUDES = 50;

    public static List<ScatterPoint> points_Blank = new();

    public static ObservableCollection<MonitoredBand> MonitoredBands { get; } = new();

    public MonitoredBandsViewModel()
    {
        MonitoredBands.Clear();
        List<ScatterPoint> points_G = new();
        List<ScatterPoint> points_R = new();
        points_Blank = Enumerable.Range(0, COLS_AMPLITUDES).Select(x => new ScatterPoint(x, 10)).ToList();
        foreach (DefaultMonitoredBand band in _defaultMonitoredBands)
        {
            MonitoredBands.Add(new MonitoredBand()
                               {
                                   StartFrequencyMhz = band.StartFrequencyMhz, StopFrequencyMhz = band.StopFrequencyMhz, Description = band.Description,
                                   AmplitudeDbm = -130,
                                   ProgressColor = new SolidColorBrush(Colors.Red),
                                   Series_AmplitudeGreen = points_G,
                                   Series_AmplitudeRed = points_R,
                                   Series_AmplitudeBlank = points_Blank,
                               });
        }
    }

    /// <summary>
    /// Lowest band start and highest band stop in MHz; 470 to 600 when the list is empty.
    /// </summary>
    public Tuple<double, double> ModeStartStopMhz()
    {
        if (MonitoredBands.Count == 0)
            return new(470, 600);
        return new(MonitoredBands.Min(band => band.StartFrequencyMhz), MonitoredBands.Max(band => band.StopFrequencyMhz));
    }

    /// <summary>
    /// Puts every band back to -130 dBm with an empty history.
    /// </summary>
    public static void ResetHistory()
    {
        try
        {
            List<ScatterPoint> points_G = new();
            List<ScatterPoint> points_R = new();
            foreach (MonitoredBand band in MonitoredBands)
            {
                band.AmplitudeDbm = -130;
                band.Series_AmplitudeGreen = points_G;
                band.Series_AmplitudeRed = points_R;
                band.Series_AmplitudeBlank = points_Blank.ToList();
            }
        }
        catch (Exception ex)
        {
            Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
        }
    }
}
