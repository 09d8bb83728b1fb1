/*
 * Drives the rows of the monitored-frequency table, where each row is one instance of this control
 * holding a frequency label, an amplitude label, a checkbox and two charts. As each instance
 * finishes initializing, it adds itself to the shared static list Monitored.OurTableItems. Once as
 * many instances have initialized as Monitored.TableData has rows, MainWindow is told the table is
 * ready. PopulateRows and PopulateFreqsOnly then rebuild the data from the three stringency flags
 * and write it into the registered rows by position, while ClearAllRows blanks and hides every
 * registered row. The populate methods depend on that registration having happened, since they
 * index the list built during initialization.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using TouchstonePro.Utilities;
using static System.Math;
using JetBrains.Annotations;
using TouchstonePro.Models;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.Extensions;
using Avalonia.Media;

namespace TouchstonePro.Controls;
using static Support;


/// <summary>
/// One table row; the static counter below is shared by all instances and counts initializations
/// toward the number of data rows.
/// </summary>
public class MonitoredItem : UserControl
{
  // VARIABLES ////////////////////////////////////////////////////////////////////////////////////

  private static int m_idxNextElem;           // number of already populated elements


  public MonitoredItem()
  {
    // The handler is attached before the markup is loaded, so it is in place whenever Initialized
    // is raised for this instance.
    this.Initialized += OnInitialized;

    InitializeComponent();

  }

  private void InitializeComponent()
  {
    AvaloniaXamlLoader.Load(this);
  }

  /// <summary>
  /// Registers this row and counts it toward completion. With TableData of 3 rows, the third
  /// instance to initialize makes the counter 3, marks the table initialized, notifies MainWindow
  /// and rolls the counter back to 0, so a later set of rows counts from scratch. If TableData is
  /// empty, the counter becomes 1, never equals 0, rolls over, and the notification is not raised.
  /// </summary>
  private void OnInitialized(object sender, EventArgs e)
  {

    // Instantiate the very first time around:
    if (TouchstonePro.Models.Monitored.OurTableItems == null)
    {
      TouchstonePro.Models.Monitored.OurTableItems = new List<MonitoredItem>();
    }

    // Instances beyond the current data row count are not added, so rows are matched to data
    // strictly by the order in which they initialized.
    if (TouchstonePro.Models.Monitored.OurTableItems.Count < TouchstonePro.Models.Monitored.TableData.Count)
    {
      TouchstonePro.Models.Monitored.OurTableItems.Add(this);
    }


    int numRows = TouchstonePro.Models.Monitored.TableData.Count;
    m_idxNextElem++;
    if (m_idxNextElem == numRows)
    {
      TouchstonePro.Models.Monitored.IsInitialized_TableItems = true;

      MainWindow.OnInitialized_TableItems();

    }

    // ROLL-OVER ////////////////////////////////////////
    if (m_idxNextElem >= numRows)
    {
      m_idxNextElem = 0;
    }

  }

  ////////////////////////////////////////////////////////////
  // METHOD: PopulateRows
  public static int PopulateRows(bool bIsStrictestChecked
                                , bool bIsModerateChecked
                                , bool bIsLenientChecked
                                , bool bClearAllRows = true)
  {
    // Data rows are matched to registered row controls by position. The returned value is 0 on
    // every path shown, including after an exception.
    int retVal = 0;

    try
    {
      // Clearing sets both charts' Series to null, which makes the second chart below start a new
      // timecourse instead of extending the old one.
      if (bClearAllRows)
      {
        ClearAllRows();
      }

      // Which frequencies each stringency flag selects is decided inside CreateTableData.
      ObservableCollection<TouchstonePro.Models.Monitored> imdRows = TouchstonePro.Models.Monitored.CreateTableData(bIsStrictestChecked, bIsModerateChecked, bIsLenientChecked);

      int rowIdx = 0;
      foreach (TouchstonePro.Models.Monitored imdRow in imdRows)
      {
        double monitoredAmplitudeDBM = imdRow.MonitoredAmplitudeDBM;

        string strMonitoredAmplitudeDBM = imdRow.StrMonitoredAmplitudeDBM;

        string monitoredFreqMHz = imdRow.MonitoredFreqMHz;
        // Parsed with the current culture; text that does not parse throws, the catch reports it
        // and returns 0, leaving earlier rows filled and later rows as they were.
        double dMonitoredFreqMHz = double.Parse(monitoredFreqMHz);


        // More data rows than registered controls ends the pass early, and the surplus data rows
        // are not shown.
        if (rowIdx >= TouchstonePro.Models.Monitored.OurTableItems.Count)
        {
          return retVal;
        }
        MonitoredItem tableRow = TouchstonePro.Models.Monitored.OurTableItems[rowIdx];


        // 1st chart:
        CartesianChart? lvChart1 = tableRow.Find<CartesianChart>("LvChart1");
        if (lvChart1 != null)
        {
          lvChart1.IsVisible = true;

          // A narrow yellow band marks the threshold, shifted by the magnitude of the minimum
          // threshold. With CurrentThresholdDBM = -60 and MinThresholdDBM = -120, Xi = -60 + 120 =
          // 60 and Xj = 60 + 0.6 = 60.6. The minimum is truncated to an integer before use.
          lvChart1.Sections = new[]
          {
          new RectangularSection
          {
            Xi = (Settings.CurrentThresholdDBM + Math.Abs((int)Settings.MinThresholdDBM!)),
            Xj = (Settings.CurrentThresholdDBM + Math.Abs((double)Settings.CurrentThresholdDBM! * .01)
                                               + Math.Abs((int)Settings.MinThresholdDBM!)),
            Fill = new SolidColorPaint(new SKColor(255,255,0))
          }
        };

          // The amplitude is drawn only while scanning is permitted; otherwise the chart shows
          // just the threshold band.
          if (AppData.IsPermittedToScan)
          {
            Charts.ShowHorizontalMonitoredFreq(lvChart1, monitoredAmplitudeDBM, -120d, 0d);
          }
        }



        // 2nd chart:
        CartesianChart? lvChart2 = tableRow.Find<CartesianChart>("LvChart2");
        if (lvChart2 != null)
        {
          // Without scanning, the history is emptied and the chart's visibility is left as it was,
          // which is hidden right after ClearAllRows.
          if (!AppData.IsPermittedToScan)
          {

            // Clear the timecourse chart:
            if (lvChart2.Series != null)
            {
              lvChart2.Series = Array.Empty<LiveChartsCore.ISeries>();
            }

          }
          else   // True
          {
            lvChart2.IsVisible = true;
            // A null or empty series means no history yet, so a new timecourse starts from this
            // reading; otherwise the reading goes to UpdateTimecourse for the existing one.
            if (lvChart2.Series == null || lvChart2.Series!.Count() == 0)
            {
              Charts.CreateTimecourse(lvChart2, monitoredAmplitudeDBM);
            }
            else
            {
              Charts.UpdateTimecourse(lvChart2, monitoredAmplitudeDBM);
            }
          }
        }

        // Monitored frequency:
        Label? lblMonitoredFreqMHz = tableRow.FindControl<Label>("LblMonitoredFreqMHz");
        if (lblMonitoredFreqMHz != null)
        {
          // The format keeps three decimals and drops a leading zero: 2450.5 gives "2450.500" and
          // 0.5 gives ".500".
          lblMonitoredFreqMHz.Content = dMonitoredFreqMHz.ToString("#.000");

          // Stringency is derived from the unparsed frequency text; Lenient and any other value
          // share the light green colour.
          switch (Support.GetStringency(monitoredFreqMHz))
          {
            case Stringency.Strictest:
              lblMonitoredFreqMHz.Foreground = Brushes.Orange;
              break;

            case Stringency.Moderate:
              lblMonitoredFreqMHz.Foreground = Brushes.DodgerBlue;
              break;

            case Stringency.Lenient:
              lblMonitoredFreqMHz.Foreground = Brushes.LightGreen;
              break;

            default:
              lblMonitoredFreqMHz.Foreground = Brushes.LightGreen;
              break;
          }
        }


        // Amplitude:
        Label? lblStrMonitoredAmplitudeDBM = tableRow.FindControl<Label>("LblStrMonitoredAmplitudeDBM");
        // Without scanning, the amplitude text is left unchanged, which is blank after
        // ClearAllRows.
        if ((lblStrMonitoredAmplitudeDBM != null)
            && AppData.IsPermittedToScan)
        {
          lblStrMonitoredAmplitudeDBM.Content = strMonitoredAmplitudeDBM + " dBm";
        }

        // Checkbox:
        if (tableRow.FindControl<CheckBox>("ChkBox") is CheckBox chkBox)
        {
          chkBox.IsVisible = true;
        }

        rowIdx++;
      } // End of foreach (TouchstonePro.Models.Monitored imdRow in imdRows)

    }
    catch (Exception ex)
    {
      // Any failure in the pass is reported with this file and line, and the rows stay as far as
      // they were filled.
      Support.MyException(__FILE__(), __LINE__(), ex.Message);
      return 0;
    }

    return retVal;
  }

  ////////////////////////////////////////////////////////////
  // METHOD: PopulateFreqsOnly
  public static int PopulateFreqsOnly(bool bIsStrictestChecked
                                        , bool bIsModerateChecked
                                        , bool bIsLenientChecked
                                        , bool bClearAllRows = true)
  {
    // Same row matching as PopulateRows, but only frequencies are shown. Both charts lose their
    // series, the threshold band is still set on the first chart, and the amplitude label and
    // checkbox are not touched.
    int retVal = 0;

    try
    {

      if (bClearAllRows)
      {
        ClearAllRows();
      }

      ObservableCollection<TouchstonePro.Models.Monitored> imdRows = TouchstonePro.Models.Monitored.CreateTableData(bIsStrictestChecked, bIsModerateChecked, bIsLenientChecked);

      int rowIdx = 0;
      foreach (TouchstonePro.Models.Monitored imdRow in imdRows)
      {
        _ = imdRow.MonitoredAmplitudeDBM;
        _ = imdRow.StrMonitoredAmplitudeDBM;

        string monitoredFreqMHz = imdRow.MonitoredFreqMHz;
        // Same parsing rule as in PopulateRows; a value that does not parse ends the pass through
        // the catch.
        double dMonitoredFreqMHz = double.Parse(monitoredFreqMHz);


        if (rowIdx >= TouchstonePro.Models.Monitored.OurTableItems.Count)
        {
          return retVal;
        }
        MonitoredItem tableRow = TouchstonePro.Models.Monitored.OurTableItems[rowIdx];


        // 1st chart:
        CartesianChart? lvChart1 = tableRow.Find<CartesianChart>("LvChart1");
        if (lvChart1 != null)
        {
          lvChart1.IsVisible = true;

          // Same threshold band as in PopulateRows, computed from the current settings.
          lvChart1.Sections = new[]
          {
          new RectangularSection
          {
            Xi = (Settings.CurrentThresholdDBM + Math.Abs((int)Settings.MinThresholdDBM!)),
            Xj = (Settings.CurrentThresholdDBM + Math.Abs((double)Settings.CurrentThresholdDBM! * .01)
                                               + Math.Abs((int)Settings.MinThresholdDBM!)),
            Fill = new SolidColorPaint(new SKColor(255,255,0))
          }
        };

          // Any amplitude drawn by a previous PopulateRows is removed, leaving only the band.
          if (lvChart1.Series != null)
          {
            lvChart1.Series = Array.Empty<LiveChartsCore.ISeries>();
          }

        }


        // 2nd chart:
        CartesianChart? lvChart2 = tableRow.Find<CartesianChart>("LvChart2");
        if (lvChart2 != null)
        {   // Clear the timecourse chart:
          if (lvChart2.Series != null)
          {
            // An empty array rather than null is stored here, so a later PopulateRows sees an
            // empty series and still starts a new timecourse.
            lvChart2.Series = Array.Empty<LiveChartsCore.ISeries>();
          }
        }


        // Monitored frequency:
        Label? lblMonitoredFreqMHz = tableRow.FindControl<Label>("LblMonitoredFreqMHz");
        if (lblMonitoredFreqMHz != null)
        {
          lblMonitoredFreqMHz.Content = dMonitoredFreqMHz.ToString("#.000");

          switch (Support.GetStringency(monitoredFreqMHz))
          {
            case Stringency.Strictest:
              lblMonitoredFreqMHz.Foreground = Brushes.Orange;
              break;

            case Stringency.Moderate:
              lblMonitoredFreqMHz.Foreground = Brushes.DodgerBlue;
              break;

            case Stringency.Lenient:
              lblMonitoredFreqMHz.Foreground = Brushes.LightGreen;
              break;

            default:
              lblMonitoredFreqMHz.Foreground = Brushes.LightGreen;
              break;
          }
        }

        rowIdx++;
      }
    }
    catch (Exception ex)
    {
      Support.MyException(__FILE__(), __LINE__(), ex.Message);
      return 0;
    }

    return retVal;
  }

  ////////////////////////////////////////////////////////////
  // METHOD: ClearAllRows
  public static void ClearAllRows()
  {
    // Resets every registered row to a blank, hidden state. If the rows list has not been created
    // yet, the loop throws and the catch reports it.
    try
    {
      foreach (MonitoredItem tableRow in TouchstonePro.Models.Monitored.OurTableItems)
      {
        // Monitored frequency:
        Label? lblMonitoredFreqMHz = tableRow.FindControl<Label>("LblMonitoredFreqMHz");
        if (lblMonitoredFreqMHz != null)
        {
          lblMonitoredFreqMHz.Content = "";
        }

        // 1st chart:
        CartesianChart? lvChart1 = tableRow.Find<CartesianChart>("LvChart1");
        if (lvChart1 != null)
        {
          lvChart1.Series = null;
          lvChart1.Sections = TouchstonePro.Models.Monitored.section_Blank;
          lvChart1.IsVisible = false;
        }

        // Amplitude:
        Label? lblStrMonitoredAmplitudeDBM = tableRow.FindControl<Label>("LblStrMonitoredAmplitudeDBM");
        if (lblStrMonitoredAmplitudeDBM != null)
        {
          lblStrMonitoredAmplitudeDBM.Content = "";
        }

        // 2nd chart:
        CartesianChart? lvChart2 = tableRow.Find<CartesianChart>("LvChart2");
        if (lvChart2 != null)
        {
          // A null series here is what lets the next PopulateRows start the timecourse afresh
          // rather than update stale history.
          lvChart2.Series = null;
          lvChart2.Sections = TouchstonePro.Models.Monitored.section_Blank;
          lvChart2.IsVisible = false;
        }

        // Checkbox:
        if (tableRow.FindControl<CheckBox>("ChkBox") is CheckBox chkBox)
        {
          // The checkbox becomes visible again only through PopulateRows; PopulateFreqsOnly leaves
          // it hidden.
          chkBox.IsVisible = false;
        }
      }
    }
    catch (Exception ex)
    {
      // Rows before the failing one have already been cleared; later ones keep their content.
      Support.MyException(__FILE__(), __LINE__(), ex.Message);
      return;
    }

    return;
  }

  // PUBLIC METHODS ///////////////////////////////////////////////////////////////////////////////
  // METHOD: InitializeComponent
  /// <summary>
  /// Required Method for Designer Support - Do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  public void InitializeComponent(bool loadXaml = true)
  {
    if (loadXaml)
    {
      AvaloniaXamlLoader.Load(this);
    }

    MonitoredItem1 = this.FindNameScope()?.Find<UserControl>("MonitoredItem1")!;
    ChkBox = this.FindNameScope()?.Find<CheckBox>("ChkBox")!;
     LblMonitoredFreqMHz
      = this.FindNameScope()?.Find<Label>("LblMonitoredFreqMHz")!;
     LvChart1
      = this.FindNameScope()?.Find<LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart>("LvChart1")!;
     LblStrMonitoredAmplitudeDBM
      = this.FindNameScope()?.Find<Label>("LblStrMonitoredAmplitudeDBM")!;
     LvChart2
      = this.FindNameScope()?.Find<LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart>("LvChart2")!;
  }

  // VARIABLES (EDITOR CONTROLS) //////////////////////////////////////////////////////////////////
  internal UserControl MonitoredItem1;
  /// <summary>
  /// Named controls from the markup, assigned by the public InitializeComponent overload; the
  /// populate and clear methods look controls up by these same names instead.
  /// </summary>
  internal CheckBox ChkBox;
  internal Label LblMonitoredFreqMHz;
  internal LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart LvChart1;
  internal Label LblStrMonitoredAmplitudeDBM;
  internal LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart LvChart2;
}
