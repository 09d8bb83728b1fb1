/*
 * Redraws the spectrum-analysis, monitored-frequency and monitored-band displays after a scan
 * pass, using static state held by the view models, the views and the Models.Chart trace. Each
 * public update method calls ControlPanelForceRepaint before and after its work, which touches a
 * few controls and the main window and then runs queued render jobs. The static
 * Subscan.Subscans_Have_Completed flag gates the heavier work: the first update method that sees
 * it set clears it, so the other methods skip that work until the next completion unless they are
 * called with bForceRedraw. The two monitored-table methods copy the table rows, find each row's
 * bins in the current trace, take the peak amplitude there, shift a fixed-width history of green
 * and red markers, and then replace every row of the bound collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;

using OxyPlot;
using OxyPlot.Avalonia;
using OxyPlot.Axes;
using OxyPlot.Series;

using TouchstonePro.Models;
using TouchstonePro.ViewModels;
using TouchstonePro.Views;


#pragma warning disable CS4014  //Because this call is not awaited, execution of the current method continues before the call is completed
#pragma warning disable 0168    //"The variable 'XYZZY' is declared but never used

namespace TouchstonePro.Utilities
{
    /// <summary>
    /// Has only static members, so its only state is LastResizeVal; everything else it reads or
    /// writes is static state on other types.
    /// </summary>
    public class UpdateCharts
    {
        //--------------------------------------------------------------

        private static double LastResizeVal = 0;

        /// <summary>
        /// Invalidates the measure of three named NumericUpDown controls on the control panel,
        /// gives the main window a new background brush, and then runs the dispatcher's pending
        /// jobs at Render priority. The method contains no await, so all of this happens
        /// synchronously and the returned task is already complete when the call returns.
        /// </summary>
        public async static Task ControlPanelForceRepaint()
        {
            // An exception here ends the method with no report, unlike the other methods in this
            // class, which pass exceptions to Support.MyException.
            try
            {
                // Nothing is touched until the main window has been assigned. Until then each call
                // does nothing.
                if (MainViewModel._ourMainWindow != null)
                {
                    // Find returns null when no control with that name is in the panel's name
                    // scope, so each of the three controls is invalidated only if it exists.
                    NumericUpDown? numStartFreq = MainViewModel._ourControlPanel.Find<NumericUpDown>("NumStartFreq");
                    if (numStartFreq != null) { numStartFreq.InvalidateMeasure(); }

                    NumericUpDown? numStopFreq = MainViewModel._ourControlPanel.Find<NumericUpDown>("NumStopFreq");
                    if (numStopFreq != null) { numStopFreq.InvalidateMeasure(); }

                    NumericUpDown? numThreshold = MainViewModel._ourControlPanel.Find<NumericUpDown>("NumThreshold");
                    if (numThreshold != null) { numThreshold.InvalidateMeasure(); }

                    // CanResize is written on every call, not just the first.
                    MainViewModel._ourMainWindow.CanResize = true;

                    // The case chosen depends on the previous call. For example, the first call
                    // sees 0 and writes alpha 0. The second call sees 1 and writes alpha 1. The
                    // third call sees -1 and writes alpha 0 again.
                    switch (LastResizeVal)
                    {
                        case 0:
                            LastResizeVal = 1;
                            // Alpha 0 and alpha 1 (out of 255) are both nearly transparent, so the
                            // visible colour barely changes while the Background property still
                            // gets a new brush on every call.
                            MainViewModel._ourMainWindow.Background = new SolidColorBrush(Color.FromArgb(0, 11, 11, 11));
                            break;

                        case 1:
                            LastResizeVal = -1;
                            MainViewModel._ourMainWindow.Background = new SolidColorBrush(Color.FromArgb(1, 11, 11, 11));
                            break;

                        case -1:
                            LastResizeVal = 1;
                            MainViewModel._ourMainWindow.Background = new SolidColorBrush(Color.FromArgb(0, 11, 11, 11));
                            break;
                    }

                    // Runs the jobs queued at Render priority now, on this call, so the
                    // invalidations above are handled before the method returns.
                    Dispatcher.UIThread.RunJobs(DispatcherPriority.Render);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Redraws the spectrum chart on every call. Only when a subscan completion is pending does
        /// it also update the averaged trace and the waterfall, consuming the shared completion
        /// flag in the process.
        /// </summary>
        public async static Task SpectrumAnalysis()
        {
            try
            {
                await ControlPanelForceRepaint();

                // Read before the branch so that whichever Update2 call runs uses the current
                // max-hold checkbox state.
                bool bShowMaxholdTrace = ControlPanelViewModel._viewModel.IsMaxholdChecked;

                // The flag is cleared before the charts are drawn. Because the flag is shared, the
                // monitored-table methods will not see this completion.
                if (Subscan.Subscans_Have_Completed)
                {
                    //--
                    Subscan.Subscans_Have_Completed = false;
                    SpectrumChart.Update2(SpectrumAnalysisView.OurSpectrumChart, true, false, true, bShowMaxholdTrace);
                    AveragedTrace.Update(SpectrumAnalysisView.OurAveragedTrace);
                    Waterfall.Show(SpectrumAnalysisView.OurWaterfallChart);

                    await ControlPanelForceRepaint();
                    // Returning here keeps the spectrum chart from being drawn a second time by
                    // the call below the branch.
                    return;
                }

                //--Do no skip this.  this one has an odd little choppy timing thing
                SpectrumChart.Update2(SpectrumAnalysisView.OurSpectrumChart, true, false, true, bShowMaxholdTrace);

                await ControlPanelForceRepaint();
            }
            catch (Exception ex)
            {
                // Errors are reported with this file's name, a line number and the exception
                // message. The method then ends normally, so callers awaiting it never see the
                // exception.
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
            }
        }

        /// <summary>
        /// Returns an array in which every slot holds its own new T(), so elements of a reference
        /// type are never null. A length of 0 gives an empty array, and a negative length makes the
        /// array allocation throw OverflowException.
        /// </summary>
        public static T[] CreateArray<T>(int length) where T : new()
        {
            T[] array = new T[length];
            for (int i = 0; i < length; i++)
            {
                array[i] = new T();
            }
            return array;
        }

        /// <summary>
        /// Refreshes the accumulated trace, then, when a subscan completion is pending or
        /// bForceRedraw is set, recomputes each monitored frequency's peak, shifts its marker
        /// history, and rebuilds the MonitoredFrequencies collection. Any exception goes to
        /// Support.MyException.
        /// </summary>
        public async static Task MonitoredFrequencies(bool bForceRedraw = false)
        {
            try
            {
                await ControlPanelForceRepaint();

                //--Simple, but can be costly
                MonitoredTrace.UpdateSpectrumTrace(MonitoredFrequenciesView.OurAccumulatedSubscanTrace);

                await ControlPanelForceRepaint();

                // With bForceRedraw the completion flag is still cleared, so a pending completion
                // is used up by the forced redraw.
                if (Subscan.Subscans_Have_Completed || bForceRedraw)
                {
                    Subscan.Subscans_Have_Completed = false;

                    // Both counts are captured before the collection is cleared further down. The
                    // loops below depend on these values and not on the live collection.
                    int nTraceFrequencyCount = Models.Chart.TraceFrequenciesMHz.Count;
                    int nMonitoredOurTablesCount = MonitoredFrequenciesViewModel.MonitoredFrequencies.Count;

                    //--This way operates like an automatic constructor
                    DefaultMonitoredFrequency.MonitoredFrequency_ForComputations[] PK_MonitoredOurTables = CreateArray<DefaultMonitoredFrequency.MonitoredFrequency_ForComputations>(nMonitoredOurTablesCount);

                    // Copies each table row into the computation array, because the original rows
                    // are discarded when the collection is rebuilt.
                    for (int s = 0; s < nMonitoredOurTablesCount; s++)
                    {
                        PK_MonitoredOurTables[s].FrequencyMhz = MonitoredFrequenciesViewModel.MonitoredFrequencies[s].FrequencyMhz;
                        PK_MonitoredOurTables[s].IsSelected = MonitoredFrequenciesViewModel.MonitoredFrequencies[s].IsSelected;
                        PK_MonitoredOurTables[s].Description = MonitoredFrequenciesViewModel.MonitoredFrequencies[s].Description;
                        // -130 is the amplitude a row keeps when its frequency is not found in the
                        // trace.
                        PK_MonitoredOurTables[s].AmplitudeDbm = -130;
                    }

                    for (int f = 0; f < nMonitoredOurTablesCount; f++)
                    {
                        double MonitoredTableMHz = MonitoredFrequenciesViewModel.MonitoredFrequencies[f].FrequencyMhz;
                        bool bFoundMatch = false;

                        // Bin i matches when the frequency lies between its neighbours i-1 and
                        // i+1, so the windows of adjacent bins overlap and the lowest matching i
                        // wins. With trace frequencies 100, 101, 102 and 103, a monitored
                        // frequency of 101.5 matches at i=1. With fewer than three trace points
                        // the loop never runs and nothing is found.
                        for (int i = 1; i < nTraceFrequencyCount - 1; i++)
                        {
                            var a = Models.Chart.TraceFrequenciesMHz[i - 1];
                            var b = Models.Chart.TraceFrequenciesMHz[i + 1];
                            if (MonitoredTableMHz >= a && MonitoredTableMHz <= b)
                            {
                                bFoundMatch = true;

                                PK_MonitoredOurTables[f].idxCenter = i;
                                // Widens the search to three bins on each side and clamps both
                                // ends to the trace. For example, a match at i=1 gives bins 0 to 4
                                // instead of -2 to 4.
                                PK_MonitoredOurTables[f].idxStart = i - 3;
                                if (PK_MonitoredOurTables[f].idxStart < 0) { PK_MonitoredOurTables[f].idxStart = 0; }

                                PK_MonitoredOurTables[f].idxStop = i + 3;
                                if (PK_MonitoredOurTables[f].idxStop > nTraceFrequencyCount - 1)
                                {
                                    PK_MonitoredOurTables[f].idxStop = nTraceFrequencyCount - 1;
                                }
                                break;
                            }
                        }
                        // A row that is not found keeps its -130 amplitude and skips the peak
                        // search below.
                        PK_MonitoredOurTables[f].FoundIt = bFoundMatch;
                    }

                    for (int m = 0; m < nMonitoredOurTablesCount; m++)
                    {
                        if (PK_MonitoredOurTables[m].FoundIt)
                        {
                            // The starting value of -9999 is below any real reading, so the first
                            // bin always replaces it.
                            int nPeak = -9999;
                            // idxStop is inclusive, so the window i = 10 scans bins 7 to 13.
                            for (int i = PK_MonitoredOurTables[m].idxStart; i <= PK_MonitoredOurTables[m].idxStop; i++)
                            {
                                if (TouchstonePro.Models.Chart.TraceAmplitudesDBM[i] > nPeak)
                                {
                                    // The cast truncates toward zero, while the comparison uses
                                    // the unrounded double. For example, bins holding -85.7 and
                                    // then -85.3 first store -85; since -85.3 is not greater than
                                    // -85, the result stays -85.
                                    nPeak = (int)Models.Chart.TraceAmplitudesDBM[i];
                                }
                            }

                            PK_MonitoredOurTables[m].AmplitudeDbm = nPeak;
                        }
                    }

                    // Each table row gets one history list in each of these two outer lists, and
                    // both are indexed by the same row number.
                    List<List<ScatterPoint>> points_DynaAmplitudes = new();
                    List<List<ScatterPoint>> points_Red_DynaAmplitudes = new();

                    // Only row 0 is checked, and its answer applies to every row. All rows are
                    // expected to have history series of the same length. An empty table has no
                    // rows to shift.
                    if (nMonitoredOurTablesCount > 0 && MonitoredFrequenciesViewModel.MonitoredFrequencies[0].Series_AmplitudeGreen.Count >=
                          MonitoredFrequenciesViewModel.COLS_AMPLITUDES)
                    {
                        for (int r = 0; r < nMonitoredOurTablesCount; r++)
                        {
                            var new_points_DynaAmplitudes = new List<ScatterPoint>();

                            for (int c = 0; c < MonitoredFrequenciesViewModel.COLS_AMPLITUDES; c++)
                            {
                                // The rebuilt points are placed one column to the left. With
                                // COLS_AMPLITUDES = 5 the x values become -1 to 3, and the shift
                                // step below removes x=-1 and appends x=4, which leaves x values 0
                                // to 4 again.
                                int xPoints_DynaAmplitudes = c - 1;
                                int yPoints_DynaAmplitudes = 10;
                                // Only the marker size is kept from the old point. The x position
                                // is renumbered and y is fixed at 10.
                                int Size_DynaAmplitudes = (int)MonitoredFrequenciesViewModel.MonitoredFrequencies[r].Series_AmplitudeGreen[c].Size;
                                var n = new ScatterPoint(
                                          xPoints_DynaAmplitudes,
                                          yPoints_DynaAmplitudes,
                                          Size_DynaAmplitudes,
                                          0,
                                          null
                                 );
                                new_points_DynaAmplitudes.Add(n);
                            }

                            points_DynaAmplitudes.Add(new_points_DynaAmplitudes);

                            var new_points_Red_DynaAmplitudes = new List<ScatterPoint>();

                            for (int c = 0; c < MonitoredFrequenciesViewModel.COLS_AMPLITUDES; c++)
                            {
                                int xPoints_Red_DynaAmplitudes = c - 1;
                                int yPoints_Red_DynaAmplitudes = 10;
                                int Size_Red_DynaAmplitudes = (int)MonitoredFrequenciesViewModel.MonitoredFrequencies[r].Series_AmplitudeRed[c].Size;
                                var n = new ScatterPoint(
                                          xPoints_Red_DynaAmplitudes,
                                          yPoints_Red_DynaAmplitudes,
                                          Size_Red_DynaAmplitudes,
                                          0,
                                          null
                                 );

                                new_points_Red_DynaAmplitudes.Add(n);
                            }

                            points_Red_DynaAmplitudes.Add(new_points_Red_DynaAmplitudes);
                        }
                    }
                    else
                    {
                        for (int r = 0; r < nMonitoredOurTablesCount; r++)
                        {
                            // While the history is not yet full, each row's lists are copied
                            // unchanged. ToList gives each row its own list, so adding points
                            // below does not change the view model's series.
                            List<ScatterPoint> new_points_DynaAmplitudes = MonitoredFrequenciesViewModel.MonitoredFrequencies[r].Series_AmplitudeGreen.ToList();
                            List<ScatterPoint> new_points_Red_DynaAmplitudes = MonitoredFrequenciesViewModel.MonitoredFrequencies[r].Series_AmplitudeRed.ToList();

                            points_DynaAmplitudes.Add(new_points_DynaAmplitudes);
                            points_Red_DynaAmplitudes.Add(new_points_Red_DynaAmplitudes);
                        }
                    }

                    // On a forced redraw this loop stops before its first row. No column is added,
                    // and unselected rows keep their computed peak instead of being reset to -130.
                    for (int r = 0; r < nMonitoredOurTablesCount; r++)
                    {
                        //
                        //  Used during REDRAW ONLY
                        //
                        if (bForceRedraw) { break; }

                        // The column count is taken from the green list and also used to place the
                        // red point, so both lists are expected to have the same length.
                        int nPoints = points_DynaAmplitudes[r].Count;

                        // Each column gets a size-4 marker in exactly one list for a selected row:
                        // green when the peak is at or below the threshold, red when it is above.
                        // The other list gets size 0 at the same position.
                        if (PK_MonitoredOurTables[r].IsSelected)
                        {
                            if (PK_MonitoredOurTables[r].AmplitudeDbm <= Models.Settings.CurrentThresholdDBM)
                            {
                                if (points_DynaAmplitudes[r].Count >= MonitoredFrequenciesViewModel.COLS_AMPLITUDES)
                                {
                                    // A full history drops its oldest point and appends at nPoints
                                    // - 1, which is the rightmost column after the renumbering
                                    // above, so the length stays at COLS_AMPLITUDES.
                                    points_DynaAmplitudes[r].RemoveAt(0);
                                    points_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 4, 0));
                                }
                                else
                                {
                                    // A history that is not yet full grows by one. For example, a
                                    // list of 3 points gets its new point at x=3.
                                    points_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 4, 0));
                                }

                                if (points_Red_DynaAmplitudes[r].Count >= MonitoredFrequenciesViewModel.COLS_AMPLITUDES)
                                {
                                    points_Red_DynaAmplitudes[r].RemoveAt(0);
                                    points_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 0, 0));
                                }
                                else
                                {
                                    points_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 0, 0));
                                }
                            }
                            else
                            {
                                if (points_DynaAmplitudes[r].Count >= MonitoredFrequenciesViewModel.COLS_AMPLITUDES)
                                {
                                    points_DynaAmplitudes[r].RemoveAt(0);
                                    points_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 0, 0));
                                }
                                else
                                {
                                    points_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 0, 0));
                                }

                                if (points_Red_DynaAmplitudes[r].Count >= MonitoredFrequenciesViewModel.COLS_AMPLITUDES)
                                {
                                    points_Red_DynaAmplitudes[r].RemoveAt(0);
                                    points_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 4, 0));
                                }
                                else
                                {
                                    points_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 4, 0));
                                }
                            }
                        }
                        else
                        {
                            // An unselected row is reset to -130 and gets size-0 markers in both
                            // lists, so that column shows no marker.
                            PK_MonitoredOurTables[r].AmplitudeDbm = -130;

                            if (points_DynaAmplitudes[r].Count >= MonitoredFrequenciesViewModel.COLS_AMPLITUDES)
                            {
                                points_DynaAmplitudes[r].RemoveAt(0);
                                points_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 0, 0));
                            }
                            else
                            {
                                points_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 0, 0));
                            }

                            if (points_Red_DynaAmplitudes[r].Count >= MonitoredFrequenciesViewModel.COLS_AMPLITUDES)
                            {
                                points_Red_DynaAmplitudes[r].RemoveAt(0);
                                points_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 0, 0));
                            }
                            else
                            {
                                points_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 0, 0));
                            }
                        }
                    }

                    // Clearing is safe only at this point, because every value the rebuild needs
                    // is already held in PK_MonitoredOurTables and the point lists.
                    MonitoredFrequenciesViewModel.MonitoredFrequencies.Clear();
                    for (int r = 0; r < nMonitoredOurTablesCount; r++)
                    {
                        IBrush progColor;

                        // The colour uses the same threshold test as the markers. With a threshold
                        // of -90, a row at -130 (unselected or not found) is green, and a peak of
                        // -80 is red.
                        if (PK_MonitoredOurTables[r].AmplitudeDbm <= Models.Settings.CurrentThresholdDBM)
                        {
                            progColor = new SolidColorBrush(Colors.Green);
                        }
                        else
                        {
                            progColor = new SolidColorBrush(Colors.Red);
                        }

                        // Each row is replaced by a new object rather than updated in place, and
                        // every row gets its own copy of the shared blank series.
                        MonitoredFrequenciesViewModel.MonitoredFrequencies.Add(
                               new MonitoredFrequency()
                               {
                                   IsSelected = PK_MonitoredOurTables[r].IsSelected,
                                   FrequencyMhz = PK_MonitoredOurTables[r].FrequencyMhz,
                                   AmplitudeDbm = PK_MonitoredOurTables[r].AmplitudeDbm,
                                   Description = PK_MonitoredOurTables[r].Description,

                                   ProgressColor = progColor,

                                   Series_AmplitudeGreen = points_DynaAmplitudes[r].ToList(),
                                   Series_AmplitudeRed = points_Red_DynaAmplitudes[r].ToList(),
                                   Series_AmplitudeBlank = MonitoredFrequenciesViewModel.points_Blank.ToList()
                               }
                        );
                    }
                    // This last repaint runs only when the collection was rebuilt.
                    await ControlPanelForceRepaint();
                }
            }
            catch (Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
            }
        }

        /// <summary>
        /// Works like MonitoredFrequencies, except that each row is a band. Its start and stop
        /// frequencies are matched to trace bins separately, and the peak is taken across exactly
        /// the bins between those two matches, with no widening.
        /// </summary>
        public async static Task MonitoredBands(bool bForceRedraw = false)
        {
            try
            {
                // Bands and frequencies share Subscan.Subscans_Have_Completed, so whichever update
                // method runs first after a completion consumes it.
                await ControlPanelForceRepaint();

                //--Simple, but can be costly
                MonitoredTrace.UpdateSpectrumTrace(MonitoredBandsView.OurAccumulatedSubscanTrace);

                await ControlPanelForceRepaint();

                if (Subscan.Subscans_Have_Completed || bForceRedraw)
                {
                    Subscan.Subscans_Have_Completed = false;

                    int nTraceFrequencyCount = Models.Chart.TraceFrequenciesMHz.Count;
                    // Captured before the collection is cleared and rebuilt below.
                    int nMonitoredOurTablesCount = MonitoredBandsViewModel.MonitoredBands.Count;

                    //--This way operates like an automatic constructor
                    DefaultMonitoredBand.MonitoredBand_ForComputations[] PK_MonitoredOurTables = CreateArray<DefaultMonitoredBand.MonitoredBand_ForComputations>(nMonitoredOurTablesCount);

                    // Copies the band rows before the collection is cleared. Every amplitude
                    // starts at -130, the value kept by bands that are not found.
                    for (int s = 0; s < nMonitoredOurTablesCount; s++)
                    {
                        PK_MonitoredOurTables[s].StartMhz = MonitoredBandsViewModel.MonitoredBands[s].StartFrequencyMhz;
                        PK_MonitoredOurTables[s].StopMhz = MonitoredBandsViewModel.MonitoredBands[s].StopFrequencyMhz;
                        PK_MonitoredOurTables[s].IsSelected = MonitoredBandsViewModel.MonitoredBands[s].IsSelected;
                        PK_MonitoredOurTables[s].Description = MonitoredBandsViewModel.MonitoredBands[s].Description;
                        PK_MonitoredOurTables[s].AmplitudeDbm = -130;
                    }

                    for (int f = 0; f < nMonitoredOurTablesCount; f++)
                    {
                        double MonitoredTableMHzStart = MonitoredBandsViewModel.MonitoredBands[f].StartFrequencyMhz;
                        bool bFoundStart = false;

                        // Uses the same overlapping-neighbour test as the frequency table, so the
                        // start frequency maps to the lowest bin whose neighbours bracket it.
                        for (int i = 1; i < nTraceFrequencyCount - 1; i++)
                        {
                            var a = Models.Chart.TraceFrequenciesMHz[i - 1];
                            var b = Models.Chart.TraceFrequenciesMHz[i + 1];
                            if (MonitoredTableMHzStart >= a && MonitoredTableMHzStart <= b)
                            {
                                bFoundStart = true;
                                PK_MonitoredOurTables[f].idxStart = i;
                                break;
                            }
                        }

                        double MonitoredTableMHzStop = MonitoredBandsViewModel.MonitoredBands[f].StopFrequencyMhz;
                        bool bFoundStop = false;

                        // The stop frequency is matched independently. Its bin can be lower than
                        // the start bin if the band's stop frequency is below its start frequency.
                        for (int i = 1; i < nTraceFrequencyCount - 1; i++)
                        {
                            var a = Models.Chart.TraceFrequenciesMHz[i - 1];
                            var b = Models.Chart.TraceFrequenciesMHz[i + 1];
                            if (MonitoredTableMHzStop >= a && MonitoredTableMHzStop <= b)
                            {
                                bFoundStop = true;
                                PK_MonitoredOurTables[f].idxStop = i;
                                break;
                            }
                        }
                        // The peak is computed only when both ends land inside the trace. A band
                        // with either end outside the trace keeps -130.
                        PK_MonitoredOurTables[f].FoundIt = bFoundStart && bFoundStop;
                    }

                    for (int m = 0; m < nMonitoredOurTablesCount; m++)
                    {
                        //--Compute Peak
                        if (PK_MonitoredOurTables[m].FoundIt)
                        {
                            // If the start bin is greater than the stop bin, the loop below runs
                            // zero times and the band records -9999.
                            int nPeak = -9999;
                            // idxStop is inclusive, so start bin 20 and stop bin 25 scan bins 20
                            // to 25. If both ends match the same bin, that bin is scanned.
                            for (int i = PK_MonitoredOurTables[m].idxStart; i <= PK_MonitoredOurTables[m].idxStop; i++)
                            {
                                if (TouchstonePro.Models.Chart.TraceAmplitudesDBM[i] > nPeak)
                                {
                                    nPeak = (int)Models.Chart.TraceAmplitudesDBM[i];
                                }
                            }

                            PK_MonitoredOurTables[m].AmplitudeDbm = nPeak;
                        }
                    }

                    List<List<ScatterPoint>> PK_Queue_DynaAmplitudes = new();
                    List<List<ScatterPoint>> PK_Queue_Red_DynaAmplitudes = new();

                    // Row 0 decides for every row whether the history is full, so all bands are
                    // expected to keep series of equal length. An empty table has no rows to shift.
                    if (nMonitoredOurTablesCount > 0 && MonitoredBandsViewModel.MonitoredBands[0].Series_AmplitudeGreen.Count >= MonitoredBandsViewModel.COLS_AMPLITUDES)
                    {
                        // This is the same left shift by one column as for monitored frequencies:
                        // each row's sizes are kept and the x values are renumbered from -1.
                        for (int r = 0; r < nMonitoredOurTablesCount; r++)
                        {
                            var new_points_DynaAmplitudes = new List<ScatterPoint>();

                            for (int c = 0; c < MonitoredBandsViewModel.COLS_AMPLITUDES; c++)
                            {
                                int xPoints_DynaAmplitudes = c - 1;
                                int yPoints_DynaAmplitudes = 10;
                                int Size_DynaAmplitudes = (int)MonitoredBandsViewModel.MonitoredBands[r].Series_AmplitudeGreen[c].Size;
                                var n = new ScatterPoint(
                                          xPoints_DynaAmplitudes,
                                          yPoints_DynaAmplitudes,
                                          Size_DynaAmplitudes,
                                          0,
                                          null
                                 );
                                new_points_DynaAmplitudes.Add(n);
                            }

                            PK_Queue_DynaAmplitudes.Add(new_points_DynaAmplitudes);

                            var new_points_Red_DynaAmplitudes = new List<ScatterPoint>();

                            for (int c = 0; c < MonitoredBandsViewModel.COLS_AMPLITUDES; c++)
                            {
                                int xPoints_Red_DynaAmplitudes = c - 1;
                                int yPoints_Red_DynaAmplitudes = 10;
                                int Size_Red_DynaAmplitudes = (int)MonitoredBandsViewModel.MonitoredBands[r].Series_AmplitudeRed[c].Size;
                                var n = new ScatterPoint(
                                          xPoints_Red_DynaAmplitudes,
                                          yPoints_Red_DynaAmplitudes,
                                          Size_Red_DynaAmplitudes,
                                          0,
                                          null
                                 );

                                new_points_Red_DynaAmplitudes.Add(n);
                            }

                            PK_Queue_Red_DynaAmplitudes.Add(new_points_Red_DynaAmplitudes);
                        }
                    }
                    else
                    {
                        // The history is not full yet, so each band's lists are copied unchanged.
                        // Each band gets its own lists, which the append step below can extend.
                        for (int r = 0; r < nMonitoredOurTablesCount; r++)
                        {
                            List<ScatterPoint> new_points_DynaAmplitudes = MonitoredBandsViewModel.MonitoredBands[r].Series_AmplitudeGreen.ToList();
                            List<ScatterPoint> new_points_Red_DynaAmplitudes = MonitoredBandsViewModel.MonitoredBands[r].Series_AmplitudeRed.ToList();

                            PK_Queue_DynaAmplitudes.Add(new_points_DynaAmplitudes);
                            PK_Queue_Red_DynaAmplitudes.Add(new_points_Red_DynaAmplitudes);
                        }
                    }

                    // A forced redraw skips the whole marker step, so no column is added and
                    // unselected bands keep their computed peak.
                    for (int r = 0; r < nMonitoredOurTablesCount; r++)
                    {
                        //
                        //  Used during REDRAW ONLY
                        //
                        if (bForceRedraw) { break; }

                        // Read from the green list before it is changed, and used for the red list
                        // too.
                        int nPoints = PK_Queue_DynaAmplitudes[r].Count;

                        // This is the same marker rule as for frequencies: a selected band gets a
                        // size-4 green marker at or below the threshold, or a size-4 red marker
                        // above it. The other colour gets size 0.
                        if (PK_MonitoredOurTables[r].IsSelected)
                        {
                            if (PK_MonitoredOurTables[r].AmplitudeDbm <= Models.Settings.CurrentThresholdDBM)
                            {
                                if (PK_Queue_DynaAmplitudes[r].Count >= MonitoredBandsViewModel.COLS_AMPLITUDES)
                                {
                                    PK_Queue_DynaAmplitudes[r].RemoveAt(0);
                                    PK_Queue_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 4, 0));
                                }
                                else
                                {
                                    PK_Queue_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 4, 0));
                                }

                                if (PK_Queue_Red_DynaAmplitudes[r].Count >= MonitoredBandsViewModel.COLS_AMPLITUDES)
                                {
                                    PK_Queue_Red_DynaAmplitudes[r].RemoveAt(0);
                                    PK_Queue_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 0, 0));
                                }
                                else
                                {
                                    PK_Queue_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 0, 0));
                                }
                            }
                            else
                            {
                                if (PK_Queue_DynaAmplitudes[r].Count >= MonitoredBandsViewModel.COLS_AMPLITUDES)
                                {
                                    PK_Queue_DynaAmplitudes[r].RemoveAt(0);
                                    PK_Queue_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 0, 0));
                                }
                                else
                                {
                                    PK_Queue_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 0, 0));
                                }

                                if (PK_Queue_Red_DynaAmplitudes[r].Count >= MonitoredBandsViewModel.COLS_AMPLITUDES)
                                {
                                    PK_Queue_Red_DynaAmplitudes[r].RemoveAt(0);
                                    PK_Queue_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 4, 0));
                                }
                                else
                                {
                                    PK_Queue_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 4, 0));
                                }
                            }
                        }
                        else
                        {
                            // An unselected band shows as -130 with empty markers in both lists.
                            PK_MonitoredOurTables[r].AmplitudeDbm = -130;

                            if (PK_Queue_DynaAmplitudes[r].Count >= MonitoredBandsViewModel.COLS_AMPLITUDES)
                            {
                                PK_Queue_DynaAmplitudes[r].RemoveAt(0);
                                PK_Queue_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 0, 0));
                            }
                            else
                            {
                                PK_Queue_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 0, 0));
                            }

                            if (PK_Queue_Red_DynaAmplitudes[r].Count >= MonitoredBandsViewModel.COLS_AMPLITUDES)
                            {
                                PK_Queue_Red_DynaAmplitudes[r].RemoveAt(0);
                                PK_Queue_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints - 1, 10, 0, 0));
                            }
                            else
                            {
                                PK_Queue_Red_DynaAmplitudes[r].Add(new ScatterPoint(nPoints, 10, 0, 0));
                            }
                        }
                    }

                    // Every band field needed for the rebuild is already held in the local arrays,
                    // so clearing here loses nothing.
                    MonitoredBandsViewModel.MonitoredBands.Clear();
                    for (int r = 0; r < nMonitoredOurTablesCount; r++)
                    {
                        IBrush progColor;

                        // A band left at -9999 or -130 passes the at-or-below-threshold test for
                        // any threshold above those values and is shown green.
                        if (PK_MonitoredOurTables[r].AmplitudeDbm <= Models.Settings.CurrentThresholdDBM)
                        {
                            progColor = new SolidColorBrush(Colors.Green);
                        }
                        else
                        {
                            progColor = new SolidColorBrush(Colors.Red);
                        }

                        // The amplitude is cast to int for the new MonitoredBand. Each band's
                        // series are fresh lists, so later changes to the view model do not affect
                        // the lists built here.
                        MonitoredBandsViewModel.MonitoredBands.Add(
                               new MonitoredBand()
                               {
                                   IsSelected = PK_MonitoredOurTables[r].IsSelected,
                                   StartFrequencyMhz = PK_MonitoredOurTables[r].StartMhz,
                                   StopFrequencyMhz = PK_MonitoredOurTables[r].StopMhz,
                                   AmplitudeDbm = (int)PK_MonitoredOurTables[r].AmplitudeDbm,
                                   Description = PK_MonitoredOurTables[r].Description,

                                   ProgressColor = progColor,

                                   Series_AmplitudeGreen = PK_Queue_DynaAmplitudes[r].ToList(),
                                   Series_AmplitudeRed = PK_Queue_Red_DynaAmplitudes[r].ToList(),
                                   Series_AmplitudeBlank = MonitoredBandsViewModel.points_Blank.ToList()
                               }
                        );
                    }
                    // Repaints only after the bands have been rebuilt. Calls that did no rebuild
                    // end with the repaint after the trace update.
                    await ControlPanelForceRepaint();
                }
            }
            catch (Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
            }
        }
    }
}
