/*
 * Static helpers that connect to an RF Explorer spectrum analyzer through the Rfe library, sweep a
 * frequency range in fixed 2.8 MHz subscans, and turn the results into the trace, average and
 * max-hold lists held by Chart. Alongside these are demo chart builders, driver and network
 * checks, and error dialogs. OnLoadRfeModule fills OurRfExplorer and the Device and Settings
 * values that later calls read. OnStartScan then loops GetSubscan_Real, which calls
 * RfExplorer_SetSubscanStartStop, collecting into Scan.Subscans and the Subscan accumulators, and
 * EndOfPass folds each finished pass into the chart lists. AppData.IsPermittedToScan is the shared
 * stop flag: OnStopScan and any exception in the subscan methods clear it, and each scanning
 * method checks it before working.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using Avalonia;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using TouchstonePro.Views;
using TouchstonePro.Models;
using TouchstonePro.Controls;
using System.Diagnostics;
using System.IO.Ports;
using Avalonia.Controls;
using MessageBox.Avalonia;
using MessageBox.Avalonia.DTO;
using MessageBox.Avalonia.Enums;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.ObjectModel;
using Rfe;
using Rfe.SpectrumAnalyzer;
using System.IO;
using MathNet.Numerics.Interpolation;
using Chart = TouchstonePro.Models.Chart;

namespace TouchstonePro.Utilities
{
	//------------------------------------------------------------------------
	public class Support
	{
		
		// -----------------------------------------------------------------------
		public static bool ShowSimpleLinesXY(CartesianChart lvChart)
		{
			// With no easing function set, the chart does not animate the series change.
			lvChart.EasingFunction = null;
			
			// Builds a 50-point random walk: each step moves x by -90 to 99 and y by -9000 to
			// 9999, since Random.Next excludes its upper bound, so the line wanders and can turn
			// back on itself in x.
			var values1 = new ObservablePoint[50];
			var r = new Random();
			var x = 0;
			var y = 0;
			for (var i = 0; i < 50; i++)
			{
				x += r.Next(-90, 100);
				y += r.Next(-9000, 10000);
				values1[i] = new ObservablePoint(x, y);
			}

			var values2 = new Point[50];

			r = new Random();
			x = 0;
			y = 0;
			for (var i = 0; i < 50; i++)
			{
				x += r.Next(-90, 100);
				y += r.Next(-9000, 10000);
				values2[i] = new Point(x, y);
			}			

			var ldlist = new List<Point>();
			ldlist.Add( new Point( 0 , 2.3 ) );
			ldlist.Add( new Point( 1 , 2 ) );
			ldlist.Add( new Point( 2 , 3.1 ) );
			ldlist.Add( new Point( 3 , 1.3 ) );
			ldlist.Add( new Point( 4 , 0.5 ) );
			ldlist.Add( new Point( 5 , 3.8 ) );
			ldlist.Add( new Point( 6 , 7.3 ) );
			ldlist.Add( new Point( 7 , 2.4 ) );
			ldlist.Add( new Point( 8 , 1.2 ) );
			ldlist.Add( new Point( 9 , 0.1 ) );
			
			// Only values1 is handed to the chart, and the new series array replaces whatever
			// series the chart held before.
			var myLine1 = new LineSeries<ObservablePoint>() { Values = values1 };
			lvChart.Series = new LineSeries<ObservablePoint>[] { myLine1 };
			return true;
		}
		

		
		/// <summary>
		/// Draws the current threshold as a flat yellow line across the selected frequency span and
		/// puts eight orange-red dots on that line at random whole-MHz positions, replacing the
		/// chart's series; always returns true.
		/// </summary>
		public static bool ShowThresholdPlusDots(CartesianChart lvChart)
		{
			// Two points, start and stop at the threshold level, are enough for a horizontal line.
			ObservablePoint[] obsPoints = new ObservablePoint[2];
			obsPoints[0] = new ObservablePoint( Settings.CurrentStartFreqMHz, Settings.CurrentThresholdDBM);
			obsPoints[1] = new ObservablePoint(Settings.CurrentStopFreqMHz, Settings.CurrentThresholdDBM);

			LineSeries<ObservablePoint> threshLine = new LineSeries<ObservablePoint>();
			threshLine.Values = obsPoints;

			//manually remove our line (cause the defaults suck)
			threshLine.Fill = null;
			threshLine.GeometryFill = null;
			threshLine.GeometryStroke = null;
			threshLine.GeometrySize = 0;
			threshLine.LineSmoothness = 0;
			threshLine.Stroke = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(
							SkiaSharp.SKColors.Yellow)
			{
				StrokeThickness = 1
			};

			var rnd = new Random();
			var values_rndDots_Orig = new ObservableCollection<WeightedPoint>();
			for (var i = 0; i < 8; i++)
			{
				// Random.Next throws when start is above stop; both bounds are truncated to
				// integers and the stop value itself is never drawn, so with 470–600 MHz the dots
				// land on 470..599.
				var x = rnd.Next((int)Settings.CurrentStartFreqMHz, (int)Settings.CurrentStopFreqMHz);
				var y = Settings.CurrentThresholdDBM;
				var size = 10;
				values_rndDots_Orig.Add(new WeightedPoint(x, y, size));
			}

			ScatterSeries<WeightedPoint> scatter = new ScatterSeries<WeightedPoint>();
			scatter.Values = values_rndDots_Orig;
			// Both GeometrySize and MinGeometrySize are 10, matching the point weight, so every
			// dot is drawn at the same size.
			scatter.GeometrySize = 10;
			scatter.MinGeometrySize = 10;
			scatter.Fill = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(SkiaSharp.SKColors.OrangeRed);

			lvChart.Series = new ISeries[] { threshLine, scatter };	
						

			return true;
		}
		
		
		
		
		
		
		// -----------------------------------------------------------------------
		public static bool ShowVerticalBarsBackground(CartesianChart lvChart)
		{
			// Fifty slots, each with a background column fixed at 10 and a foreground column
			// holding a random whole number from 0 to 9.
			Random randomGen = new Random();
			double[] values1 = new double[50];
			double[] values2 = new double[50];
			for (var i = 0; i < 50; i++)
			{
				values1[i] = 10;
				values2[i] = randomGen.Next(0,10);
			}
			
			ColumnSeries<double> backgroundColumn = new ColumnSeries<double>();
			backgroundColumn.IsHoverable = false;
			backgroundColumn.Values = values1;
			backgroundColumn.Stroke = null;
			// A mostly transparent dark fill keeps the full-height column as a faint backdrop
			// behind the blue value.
			backgroundColumn.Fill = new SolidColorPaint(new SKColor(30, 30, 30, 30));	
			// IgnoresBarPosition makes both series draw in the same slot instead of side by side,
			// so the blue column overlays the grey one.
			backgroundColumn.IgnoresBarPosition = true;
			
			ColumnSeries<double> blueColumn2 = new ColumnSeries<double>();
			blueColumn2.Values = values2;
			blueColumn2.Stroke = null;
			blueColumn2.Fill = new SolidColorPaint(SKColors.CornflowerBlue);
			blueColumn2.IgnoresBarPosition = true;
			
			lvChart.Series = new ColumnSeries<double>[]
			{
				backgroundColumn , 
				blueColumn2	
			};
			
		
			// Fixing the axis at 0–10 makes the background columns reach the top exactly, so each
			// blue bar reads as a fraction of the full height.
			Axis yAxis = new Axis();
			yAxis.MinLimit = 0;
			yAxis.MaxLimit = 10;
			
			lvChart.YAxes = new List<Axis> { yAxis };

			return true;
		}

		
		
		// -----------------------------------------------------------------------
		public static bool ShowHorizontalBarsBackground(CartesianChart lvChart)
		{
			// Same layering as ShowVerticalBarsBackground, with rows instead of columns: grey rows
			// at 10 behind blue rows of 0–9.
			const int nDataPoints = 50;
			Random randomGen = new Random();
			double[] values1H = new double[nDataPoints];
			double[] values2H = new double[nDataPoints];
			for (var i = 0; i < nDataPoints; i++)
			{
				values1H[i] = 10;
				values2H[i] = randomGen.Next(0, 10);
			}		
			
			RowSeries<double> backgroundRow = new RowSeries<double>();
			backgroundRow.IsHoverable = false;
			backgroundRow.Values = values1H;
			backgroundRow.Stroke = null;
			backgroundRow.Fill = new SolidColorPaint(new SKColor(30, 30, 30, 30));	
			backgroundRow.IgnoresBarPosition = true;
			
			RowSeries<double> blueRow2 = new RowSeries<double>();
			blueRow2.Values = values2H;
			blueRow2.Stroke = null;
			blueRow2.Fill = new SolidColorPaint(SKColors.CornflowerBlue);
			blueRow2.IgnoresBarPosition = true;
			
			lvChart.Series = new RowSeries<double>[]
			{
				backgroundRow,
				blueRow2
			};

			// Zoom and pan are enabled on both axes; the Y limits of 1–5 show only a few of the
			// fifty rows at first, so the rest are reached by panning.
			lvChart.ZoomMode = ZoomAndPanMode.Both;
			Axis xAxis = new Axis();
			xAxis.MinLimit = 0;
			xAxis.MaxLimit = 10;
			Axis yAxis = new Axis();
			yAxis.MinLimit = 1;
			yAxis.MaxLimit = 5;
			lvChart.XAxes = new List<Axis> { xAxis };
			lvChart.YAxes = new List<Axis> { yAxis };

			return true;
		}


		public static RectangularSection[] Sections { get; set; }



		public static void OnTestNone()
		{
			int nStart = Monitored.TableData.Count;
			Monitored monitoredRow = null;
			
			Monitored.TableData.Add(monitoredRow);
			int nStop = Monitored.TableData.Count;
		}

		//---------------------------------------------------------
		//	By taking a weighted-average of unequally spaced points
		//	it is possible to construct a 'resampled' list with 
		//	equally spaced points (instead of irregularily spaced):
		//  i.e. 474.0000, 474.0125, 474.0250, ...
		//-------------------------------------------------------
		public static void ApplyLinearInterpolation( ulong stepFreqHz, List<double> RawscanX, List<double> RawscanY )
		{
			// Nothing is touched when scanning is not permitted, so the chart lists keep their
			// previous contents.
			if ( !AppData.IsPermittedToScan )
			{
				return;
			}
			
			// An empty scan returns early too, so the interpolation below is never given zero
			// knots.
			int nDataPoints = RawscanX.Count;
			if ( 0 == nDataPoints )
			{
				return;
			}			

			//write the data into our raw pointers:
			double[] xAxisData = new double[nDataPoints];
			double[] dataY = new double[nDataPoints];
			
			// Start and stop are seeded with extreme values so the first point replaces both;
			// after the loop they hold the lowest and highest frequency in Hz.
			double dStartFreqHz = 999e9;
			double dStopFreqHz = -999e9;
			
			// The chart lists are first filled with the raw points; if anything below throws, they
			// are left holding the raw, unresampled scan.
			Chart.TraceFrequenciesMHz.Clear();
			Chart.TraceAmplitudesDBM.Clear();
			Chart.TraceFrequenciesMHz.AddRange( RawscanX );
			Chart.TraceAmplitudesDBM.AddRange( RawscanY );

			try
			{
				for ( int k = 0 ; k < nDataPoints ; ++k )
				{
					// Frequencies arrive in MHz and are converted to Hz so they share the unit of
					// stepFreqHz.
					xAxisData[k] = Chart.TraceFrequenciesMHz[k] * 1e6;
					dataY[k] = Chart.TraceAmplitudesDBM[k];

					if ( xAxisData[k] > dStopFreqHz )
					{
						dStopFreqHz = xAxisData[k];
					}

					if ( xAxisData[k] < dStartFreqHz )
					{
						dStartFreqHz = xAxisData[k];
					}
				}

				//  we must INTERPOLATE, AS OPPOSED TO APPROXIMATE, SO THE KNOTS MUST BE SORTED!!!
				var interpolatedDataXY = LinearSpline.InterpolateSorted( xAxisData, dataY );

				//and do resampling:
				double desiredStepHz = (double)stepFreqHz;

				// The count is 1 + span/step, truncated: 474.0 to 474.1 MHz with a 12500 Hz step
				// gives 100000/12500 = 8, plus 1, so 9 points from 474.0000 to 474.1000. A span
				// that is not a whole number of steps drops the remainder at the top.
				var xVector = Enumerable.Range(0, (int)(1 + ( dStopFreqHz - dStartFreqHz) / desiredStepHz)).Select(x => dStartFreqHz + desiredStepHz * x).ToArray();                
                // Each resampled y is read off the straight line between the two raw points that
                // bracket x.
                var yVector = xVector.Select(x => interpolatedDataXY.Interpolate(x)).ToArray();
				
				// Only now are the raw points replaced, with the resampled frequencies converted
				// back to MHz.
				Chart.TraceFrequenciesMHz.Clear();
				Chart.TraceAmplitudesDBM.Clear();


				for ( int k = 0 ; k < xVector.Length ; ++k )
                {
					Chart.TraceFrequenciesMHz.Add( xVector[k] / 1e6 );
					Chart.TraceAmplitudesDBM.Add( yVector[k] );
				}
				
			}
			catch ( Exception ex )
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
			}

		}



		/// <summary>
		/// Device handle shared by the methods here; OnLoadRfeModule sets it, and the scan and LCD
		/// methods check it for null or use it directly.
		/// </summary>
		public static RfExplorer OurRfExplorer  { get; set;	}


		/// <summary>
		/// Returns true only when a device answered with a serial number and its details were
		/// copied into Device and Settings; every other path, including any exception, returns
		/// false.
		/// </summary>
		public static async Task<bool> OnLoadRfeModule()
		{
			bool bRfeFound = false;
			
		    try
			{
				// On Windows the library is left to find the port itself.
				if ( OSPlatform.Windows == AppData.OurOperatingSystemType )
				{
					DebugLogger.Append( "OnLoadRfeModule::OSPlatform.Windows" );
					OurRfExplorer = RfExplorer.Connect();
				}
				else if ( OSPlatform.OSX == AppData.OurOperatingSystemType )
				{
					DebugLogger.Append( "OnLoadRfeModule::OSPlatform.OSX" );
					string strPortName = "";
					// On macOS the port name comes from the driver check, and the device is tried
					// at 500000 baud on that port first; if that gives no device, automatic
					// detection is tried.
					USBSerialDriver.CheckLoadedSerialDrivers( ref strPortName );
					var baudRate = 500000;
					OurRfExplorer = RfExplorer.Connect( strPortName,(uint)baudRate  );
					if( null == OurRfExplorer ){
						OurRfExplorer = RfExplorer.Connect();
					}					

				}
				else
				{
					// On any other platform no connection is attempted, so OurRfExplorer keeps
					// whatever value it already had.
					DebugLogger.Append( "OnLoadRfeModule::OSPlatform.Unknown" );					
				}

				if ( null != OurRfExplorer )
				{
					bRfeFound = true;
					DebugLogger.Append( "OnLoadRfeModule::IsConnected = true" );	
				}
				
				if ( (false == bRfeFound) || ( null == OurRfExplorer ) )
				{
					DebugLogger.Append( "OnLoadRfeModule::IsConnected = false" );
					return ( false );
				}

				Device.RadioModule = OurRfExplorer.ActiveRadioModule.Model.Name();
				DebugLogger.Append( string.Format( "OnLoadRfeModule::RadioModule: {0}", Device.RadioModule  ) );	
				
				// A device without a serial number is treated as not loaded, even though
				// Device.RadioModule has already been set.
				if ( null == OurRfExplorer.SerialNumber )
				{
					DebugLogger.Append("*** ERROR: OnLoadRfeModule: No Serial Number");
					return false;
				}
				Device.SerialNumber = OurRfExplorer.SerialNumber;
				DebugLogger.Append(string.Format("OnLoadRfeModule::Serial #: {0}", Device.SerialNumber ) );
	

				Device.MinFrequencyMHz = OurRfExplorer.ActiveRadioModule.Model.MinFreq().MHzDouble;
				DebugLogger.Append(string.Format("OnLoadRfeModule::Min Frequency (MHz): {0}",  Device.MinFrequencyMHz ) );

				Device.MaxFrequencyMHz = OurRfExplorer.ActiveRadioModule.Model.MaxFreq().MHzDouble;
				DebugLogger.Append(string.Format("OnLoadRfeModule::Max Frequency (MHz): {0}",  Device.MaxFrequencyMHz ) );
				
				Device.SweepPoints = OurRfExplorer.Config.SweepPoints;
				DebugLogger.Append(string.Format("OnLoadRfeModule::Sweep Points: {0}",  Device.SweepPoints) );
				
				Device.Mode = string.Format("{0}", OurRfExplorer.Config.Mode );
				DebugLogger.Append(string.Format("OnLoadRfeModule::Mode: {0}",  Device.Mode ) );
				

				// Picks the default span: 470–600 MHz when the device covers that whole band,
				// otherwise 60 MHz up from the device minimum. A 240–960 MHz model gets 470–600; a
				// model starting at 4850 MHz gets 4850–4910.
				if ( (470 >= Device.MinFrequencyMHz) && (600 <= Device.MaxFrequencyMHz) )
				{
					Settings.CurrentStartFreqMHz = 470;
					Settings.CurrentStopFreqMHz = 600;
				}
				else
				{
					Settings.CurrentStartFreqMHz = Device.MinFrequencyMHz;
					Settings.CurrentStopFreqMHz = Settings.CurrentStartFreqMHz + 60;
				}
			
				
				
				// The LCD is switched off last; its result is not checked, and it does not throw
				// out of here.
				await RfExplorer_LcdOnOff( 0 ); // 0 --> TURN OFF


	
			}
			catch (Exception ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				return ( false );
			}
			return true;
		}	
		
		
		
		
		/// <summary>
		/// An iOnOff of 0 turns the display off and any other value turns it on. Returns false only
		/// when no device is loaded; a failure while switching still returns true.
		/// </summary>
		public static async Task<bool> RfExplorer_LcdOnOff(int iOnOff)
		{
		    try
			{
				if ( null == OurRfExplorer )
				{
					return ( false );
				}

				if ( 0 == iOnOff )
				{
					OurRfExplorer.LcdOff();
				}
				else
				{
					OurRfExplorer.LcdOn();
				}
			}
			catch (Exception)
			{
				// it's ok to swallow these exceptions while switching the display
				return ( true );
			}
			
			return ( true );
		
		}	
		
		
		
		
		/// <summary>
		/// Sends the requested range to the device and returns, through the ref arguments, the
		/// start, stop and step read back from the device configuration, so callers work with the
		/// device's values rather than the requested ones. Returns false without a device, when
		/// scanning is not permitted, or after any exception; every exception also clears
		/// AppData.IsPermittedToScan, which ends the scan loop in OnStartScan.
		/// </summary>
		public static bool RfExplorer_SetSubscanStartStop( double dStartFreqMHz, double dStopFreqMHz, ref double dActualStartMHz, ref double dActualStopMHz, ref double dActualStepMHz )
		{
		    try
			{
				if ( null == OurRfExplorer )
				{
					return ( false );
				}
				
				if ( !AppData.IsPermittedToScan )
				{
					return false;
				}

				// MHz are converted to Hz by a cast that truncates toward zero, so any fraction of
				// a hertz is dropped.
				ulong ulStartHz = (ulong)(dStartFreqMHz * 1e6);
				ulong ulStopHz = (ulong)(dStopFreqMHz * 1e6);
				
				OurRfExplorer.SetStartStop(ulStartHz, ulStopHz);

                // Storing configuration value for faster access
                var config = OurRfExplorer.Config;

                // The ref arguments are written only on success; on any early return they keep the
                // caller's values.
                dActualStartMHz = config.Start.MHzDouble;
                dActualStopMHz = config.Stop.MHzDouble;
                dActualStepMHz = config.Step.MHzDouble;
    
			}
			catch (ArgumentException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return ( false );
			}
			catch (NullReferenceException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return ( false );
			}
			catch (IOException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return ( false );
			}
			catch (TimeoutException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return ( false );
			}
			catch (InvalidOperationException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return ( false );
			}
			catch (Exception ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return ( false );
			}
			
			return ( true );
		}

		/// <summary>
		/// Builds a three-point help text separated by blank lines and shows it in the dialog that
		/// closes the main window when OK is pressed.
		/// </summary>
		public static async Task ErrorMessage_RFExplorer_CouldNotConnect()
		{
			string strEol = Environment.NewLine;
			string strMsg1 = @"The application failed to detect an RF Explorer device -- the most common " +
							 @"causes are mentioned below...";
			string strMsg2 = string.Format(
				@"(1) Please check that the Silicon Labs USB driver is properly installed. " + 
				@"The latest CP210x VCP Windows and Mac OSX drivers can be downloaded from here:{0}" +
				@"{1}", strEol, @"https://www.silabs.com/developers/usb-to-uart-bridge-vcp-drivers?tab=downloads" );
			 string strMsg3 = @"(2) Please try a different USB cable -- they are not all created equal.  An RF " + 
			 				@"Explorer device requires that a cable support BOTH power and data.  This is " +
							@"the most common problem.";
			 string strMsg4 = @"(3) Using the built-in LCD Menu, check that the baud rate is set to 500 Kbps " +
							@"(and not 2.4 Kbps).";
			
			// Twelve placeholders: a leading line break, then each paragraph followed by one or
			// two line breaks so the paragraphs are separated by blank lines.
			string strMessage = String.Format( "{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}",
				strEol, strMsg1, strEol, strEol,
				strMsg2, strEol, strEol, 
				strMsg3, strEol, strEol,
				strMsg4, strEol
			 );

			await MyMessageBox_WithExit( "CONNECTION FAILED", strMessage, 500, 800 );
		}		
		
		/// <summary>
		/// Shows the expected count of 112 sweep steps next to the device's count, then closes the
		/// main window when OK is pressed; 112 is the same count GetSubscan_Real requires before it
		/// accepts a sweep.
		/// </summary>
		public static async Task ErrorMessage_RFExplorer_InvalidSweepSteps( int iSweepSteps )
		{
			string strEol = Environment.NewLine;
			string strMsg1 = string.Format( @"There should be 112 sweep steps per scan -- however, your device " + 
											@"reports {0}.", iSweepSteps );
			string strMsg2 = @"Please check 'Sweep Points' using the RF Explorer for Windows application.";
			string strMessage = String.Format( "{0}{1}{2}{3}{4}{5}",
				strEol, strMsg1, strEol,
				strEol, strMsg2, strEol
			 );

			await MyMessageBox_WithExit( "INVALID SWEEP STEPS", strMessage, 500, 800 );
		}		

		/// <summary>
		/// Connects to a device, reads its module, configuration and status values, takes two
		/// sweeps and disposes each at once, then registers a sweep callback. When the next sweep
		/// arrives, the callback closes the main window and ends the process; until then the loop
		/// keeps the method from returning.
		/// </summary>
		public static void OnTestRFE()
		{
			using (RfExplorer rfExplorer = RfExplorer.Connect())
			{

				if ( null == rfExplorer )
				{
					return;
				}


				// Storing objects read from device into a variable - optional, but improves performance
				// and also allows you to read it even if device is already closed
				

				RadioModule module = rfExplorer.ActiveRadioModule;
				var rfeModel = module.Model;

				Config config = rfExplorer.Config;
				
				// Nullable device values fall back to their type's default when the device does
				// not report them.
				Frequency rbw = config.Rbw ?? default(Frequency);
				
				DspMode dspMode = rfExplorer.DspMode ?? default(DspMode);
				
				var inputStage =  rfExplorer.InputStage ?? default(InputStage);
				
				var trackingStatus =rfExplorer.TrackingStatus ?? default(TrackingStatus);

				// Requesting a new sweep to RF Explorer device
            	using ( Sweep firstSweep = rfExplorer.WaitForNextSweep() ) // This option allows sweep to be automatically freed after being used
				{

				}

				using ( var manualSweepWithAutoDispose = rfExplorer.GetSweep() ) // get reference to last sweep but dispose it automatically
				{
				}
			
			    // Defining a delegate function to execute every time a new sweep is ready, only one global delegate can be used
			    rfExplorer.SetSweepCallback(sweep =>
				{
					CloseAllWindows();
					Environment.Exit(0);
			    });

			    while ( true )
			    {
			    }
			}
		}
		
		
		
		/// <summary>
		/// Fills the chart trace from the built-in demo arrays, draws it and fills the monitored
		/// table, all without a device. Scanning is marked as permitted first, which the demo
		/// subscan method also requires.
		/// </summary>
		public static void OnTestDemoScan()
		{
			try
			{
				AppData.IsPermittedToScan = true;

				Chart.TraceFrequenciesMHz.Clear();
				Chart.TraceAmplitudesDBM.Clear();
				//NB: strictly speaking, we can use the lenght of Y data as well -- you need NOT specify the x-values making it
				//truely ONE-Dimensional.

				int nMaxPts = DemoData_470x600.dataX.Length;
				// dataX and dataY are read with the same index, so dataY must be at least as long
				// as dataX.
				for ( int k = 0 ; k < nMaxPts ; ++k )
				{
					Chart.TraceFrequenciesMHz.Add( DemoData_470x600.dataX[ k ] );
					Chart.TraceAmplitudesDBM.Add( DemoData_470x600.dataY[ k ] );
				}

				SpectrumChart.Show( SpectrumAnalysisView.OurSpectrumChart );

				// For demo purpose, just populate the monitored table with what we see!!
				MonitoredItem.PopulateRows( 
								Settings.IsStrictestChecked,
								Settings.IsModerateChecked,
								Settings.IsLenientChecked,
								false
				);

			}
			catch (Exception ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
			}
		}




		/// <summary>
		/// Copies demo points idxStart to idxStop - 1 into a new Subscan, appends it to
		/// Scan.Subscans and returns it. An idxStop past the end is clamped: with 100 demo points,
		/// 90 to 120 gives points 90–99. Returns null when scanning is not permitted or on an
		/// exception, such as from a negative idxStart.
		/// </summary>
		public static Subscan GetSubscan_Demo( int idxStart, int idxStop)
		{
		    try
			{
				if ( !AppData.IsPermittedToScan )
				{
					return null;
				}
				
				int nMaxPts = DemoData_470x600.dataX.Length;
				if ( idxStop > nMaxPts )
				{
					idxStop = nMaxPts;
				}

				Subscan subscan = new Subscan();
				subscan.idxStart = idxStart;
				subscan.idxStop = idxStop;

				for ( int k = idxStart ; k < idxStop ; ++k )
				{
					if ( k > nMaxPts-1 )
					{
						break;
					}
					subscan.FrequenciesMHz.Add(DemoData_470x600.dataX[k]);
					subscan.AmplitudesDBM.Add( DemoData_470x600.dataY[k]);
				}

	
				
				Scan.Subscans.Add(subscan);
				
				return ( subscan );
			}
			
			
			catch (Exception ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
			}
			
			return ( null );
		}



		/// <summary>
		/// Tunes the device to the requested range, waits for the next sweep and turns it into a
		/// Subscan that is appended to Scan.Subscans. Returns null when scanning is not permitted
		/// or on any exception, and every exception also clears AppData.IsPermittedToScan.
		/// </summary>
		public static Subscan GetSubscan_Real( double dStartFreqMHz, double dStopFreqMHz)
		{

		    try
			{
				if ( !AppData.IsPermittedToScan )
				{
					return null;
				}
				
				double dActualStartMHz = 0.0f;
				double dActualStopMHz = 0.0f;
				double dActualStepMHz = 0.0f;	
				
				// The return value is not checked; when the range could not be set, the cleared
				// flag is what OnStartScan checks after this method returns.
				RfExplorer_SetSubscanStartStop( dStartFreqMHz, dStopFreqMHz, ref  dActualStartMHz, ref  dActualStopMHz, ref  dActualStepMHz );


				Subscan subscan = new Subscan();

				// The sweep is disposed at the end of the using block, so its amplitudes must be
				// copied out inside it.
				using ( Sweep firstSweep = OurRfExplorer.WaitForNextSweep() ) // **** This option allows sweep to be automatically freed after being used
				{
					// simply test whether the length  == nSweepSteps
					const int nSweepSteps = 112;
					// A sweep is accepted only with exactly 112 amplitudes; any other length
					// leaves the subscan empty, and the empty subscan is still added and returned.
					if ( nSweepSteps == firstSweep.AmplitudesDbm.Length )
					{
						for ( int k = 0; k < nSweepSteps; k++ )
						{
							subscan.ulStartFreqHz = (ulong)(dActualStartMHz * 1e6);
							subscan.ulStopFreqHz = (ulong)(dActualStopMHz * 1e6);
							// Each frequency is rebuilt from the device's start and step: with a
							// 470 MHz start and a 0.025 MHz step, point 111 is 470 + 111 × 0.025 =
							// 472.775 MHz.
							subscan.FrequenciesMHz.Add(dActualStartMHz + k * dActualStepMHz );
							subscan.AmplitudesDBM.Add((double)firstSweep.AmplitudesDbm[k]);
						}
					}
				} 
				
				Scan.Subscans.Add(subscan);
				
				return ( subscan );
			}
			catch (ArgumentException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return null;
			}
			catch (NullReferenceException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return null;
			}
			catch (IOException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return null;
			}
			catch (TimeoutException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return null;
			}
			catch (InvalidOperationException ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return null;
			}
			catch (Exception ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				AppData.IsPermittedToScan = false;
				return null;
			}
		}


		// Start of a scan (OnStartScan and ControlPanelViewModel.ToggleClicked): no subscans, no traces.
		public static void ClearTraces()
		{
			// Emptying the previous-trace list also resets averaging and max-hold, so on the next
			// pass both start from that pass's own trace.
			Scan.Subscans.Clear();

			Chart.TraceFrequenciesMHz.Clear();
			Chart.TraceAmplitudesDBM.Clear();
			Chart.AveragedFrequenciesMHz.Clear();
			Chart.AveragedTraceAmplitudesDBM.Clear();
			Chart.MaxholdFrequenciesMHz.Clear();
			Chart.MaxholdTraceAmplitudesDBM.Clear();
			Chart.PrevTraces_AmplitudesDBM.Clear();
		}

		/// <summary>
		/// Runs passes over the selected span until AppData.IsPermittedToScan is cleared by
		/// OnStopScan or by a device error. Each pass reads subscans one after another, copies them
		/// into the Subscan accumulators and refreshes the chart after each, then builds the pass
		/// results in EndOfPass. As an async void method it cannot be awaited by its caller, and
		/// each Task.Delay hands control back to the UI between steps.
		/// </summary>
		public static async void OnStartScan()
		{
			AppData.IsPermittedToScan = true;

			ClearTraces();
			
			// reset the UI:
			Subscan.Autoscale_MinY = Subscan.Defaultscale_MinY;
			Subscan.Autoscale_MaxY = Subscan.Defaultscale_MaxY;
			SpectrumChart.ShowEmpty( SpectrumAnalysisView.OurSpectrumChart, true );
			
			MonitoredItem.ClearAllRows();
			Charts.ShowMonitoredFrequencyLabels();

			double dSpanMHz = ( Settings.CurrentStopFreqMHz.Value - Settings.CurrentStartFreqMHz.Value );
			
			// One subscan covers 112 steps of 25 kHz, i.e. 2.8 MHz. For 470–600 MHz the span is
			// 130e6 Hz; 130e6 / 25000 / 112 = 46.4, truncated to 46, plus 1 gives 47 subscans, the
			// last starting at 598.8 MHz and ending past 600.
			int iNSubscans = (int)((dSpanMHz * 1e6) / 25000 / 112) + 1;

			while ( true )
			{
				if ( !AppData.IsPermittedToScan )
				{
					break;  //while
				}

				//  Experimental -- try to avoid UI being locked out so much
				await Task.Delay( Subscan.UI_DELAY_MSEC );

					// The accumulator offset and Scan.Subscans restart on every pass, so each pass
					// rebuilds its data from scratch.
					int idxAccumulator = 0;
					Subscan.Count_Accumulator = 0;
					Scan.Subscans.Clear();
					
					for ( int iSubscan = 0 ; iSubscan < iNSubscans ; ++iSubscan )
					{
						if ( !AppData.IsPermittedToScan )    
						{
							break;  //for
						}

						//  Experimental -- try to avoid UI being locked out so much
						await Task.Delay( Subscan.UI_DELAY_MSEC );

						// Subscan starts advance by a fixed 2.8 MHz: subscan index 2 of a 470 MHz
						// scan covers 475.6 to 478.4 MHz.
						double dStart = (double)(( 2.8 * iSubscan ) + Settings.CurrentStartFreqMHz);
						double dStop = dStart + 2.8;

						var subscan = GetSubscan_Real( dStart, dStop );
						
						
						// GetSubscan_Real returns null after clearing the flag, so this check has
						// to stay before subscan is used below.
						if ( !AppData.IsPermittedToScan )
						{
							break;  //for
						}
						
						//  Experimental -- try to avoid UI being locked out so much
						await Task.Delay( Subscan.UI_DELAY_MSEC );
						
						// Points are written at a running offset, so with 112 points per subscan
						// the second subscan fills accumulator indices 112–223.
						for ( int xIdx = 0 ; xIdx < subscan.FrequenciesMHz.Count ; ++xIdx )
						{
							Subscan.AccumulatorX[ xIdx + idxAccumulator ] = subscan.FrequenciesMHz[ xIdx ];
							Subscan.AccumulatorY[ xIdx + idxAccumulator ] = subscan.AmplitudesDBM[ xIdx ];
						}

						idxAccumulator += subscan.FrequenciesMHz.Count;
						// Count_Accumulator is updated after each copy, so it only ever covers
						// filled entries.
						Subscan.Count_Accumulator = idxAccumulator;

						//After this call we should be able to see the updated data in our chart control (SpectrumChart).
						await SpectrumChart.Update(
										SpectrumAnalysisView.OurSpectrumChart,
										 true, false, true
						);
						
						//  Experimental -- try to avoid UI being locked out so much
						await Task.Delay( Subscan.UI_DELAY_MSEC );
						
					}
					
					// Pass results are built only when the pass ran to the end; a stopped pass
					// leaves the previous trace, average and max-hold in place.
					if ( AppData.IsPermittedToScan )
					{
						EndOfPass();

						await SpectrumChart.Update(
										SpectrumAnalysisView.OurSpectrumChart,
										 false, false, true
						);
						
						MonitoredItem.PopulateRows( Settings.IsStrictestChecked,
													Settings.IsModerateChecked,
													Settings.IsLenientChecked,
													false
						);

	

					}

			}
			
		}




		// End of a pass (OnStartScan and ControlPanelViewModel.ToggleClicked): trace, previous traces,
		// autoscale, average and max-hold from this pass's subscans.
		public static void EndOfPass()
		{
			// Concatenates the subscans in list order, so the trace frequencies are ascending only
			// when the subscans were added in ascending order.
			Chart.TraceFrequenciesMHz.Clear();
			Chart.TraceAmplitudesDBM.Clear();
			foreach ( Subscan subscan_  in Scan.Subscans )
			{
				foreach ( double freqx_ in subscan_.FrequenciesMHz )
				{
					Chart.TraceFrequenciesMHz.Add( freqx_ );
				}

				foreach ( double amplx_ in subscan_.AmplitudesDBM )
				{
					Chart.TraceAmplitudesDBM.Add( amplx_ );
				}
			}

			// The previous-trace list is a rolling window: once it holds NTraceIterations arrays
			// the oldest is dropped before the new one is added, so with 4 it keeps the last 4
			// passes.
			if ( Chart.PrevTraces_AmplitudesDBM.Count >= Chart.NTraceIterations )
				Chart.PrevTraces_AmplitudesDBM.RemoveAt( 0 );
				
			//Keep a sequence of previous scans as numerous arrays = PrevTraces_AmplitudesDBM
			Chart.PrevTraces_AmplitudesDBM.Add( Chart.TraceAmplitudesDBM.ToArray() );

			// The autoscale top is at least 10 dB above the threshold: a peak of -75 dBm with a
			// -90 dBm threshold gives max(-75, -80) = -75.
			if ( Subscan.ApplyAutoscaling )
			{
				double maxY_Raw = Chart.TraceAmplitudesDBM.Max( x => x);
				Subscan.Autoscale_MaxY = Math.Max( maxY_Raw, Settings.CurrentThresholdDBM.Value + 10);
			}
			
			// The average is computed after the new trace has been stored, so it includes this
			// pass.
			Chart.AveragedFrequenciesMHz = new List<double>( Chart.TraceFrequenciesMHz );
			Chart.AveragedTraceAmplitudesDBM = ComputeAveragedTraceAmplitudes();
			Chart.MaxholdFrequenciesMHz = new List<double>( Chart.TraceFrequenciesMHz );
			// The old max-hold list is read inside ComputeMaxholdTraceAmplitudes before this
			// assignment replaces it.
			Chart.MaxholdTraceAmplitudesDBM = ComputeMaxholdTraceAmplitudes();
		}

		/// <summary>
		/// Only clears the flag; OnStartScan notices it at its next check, so the subscan already
		/// being read completes first.
		/// </summary>
		public static void OnStopScan()
		{
			AppData.IsPermittedToScan = false;
		}




		// This function can be used instead for SMOOTHING !!!
		public static List<double> ComputeAveragedTraceAmplitudes()
		{
			// With fewer than two stored traces the result is a copy of the current trace;
			// otherwise it is the point-by-point mean over all stored traces.
			List<double> dAveraged = new List<double>();

			switch ( Chart.PrevTraces_AmplitudesDBM.Count )
			{
				case 0:   //no data
					dAveraged = new List<double>( Chart.TraceAmplitudesDBM );
					break;
				case 1:   // single array
					dAveraged = new List<double>( Chart.TraceAmplitudesDBM );
					break;
				// This is the point-by-point mean over all stored traces.
				// Example: -80, -70 and -90 dBm give -80 dBm.
				default:  //multiple arrays == SMOOTHING!
					int nPoints = Chart.TraceAmplitudesDBM.Count;
					int nTraces = Chart.PrevTraces_AmplitudesDBM.Count;

					dAveraged = new List<double>( Chart.TraceAmplitudesDBM );
					
					// Every stored trace is indexed up to the current trace's length, so each must
					// have at least that many points.
					for ( int iIndex = 0; iIndex < nPoints; ++iIndex )
					{
						double dSum = 0.0f;
						
						for ( int jIter = 0; jIter < nTraces; ++jIter )
						{
							dSum +=  Chart.PrevTraces_AmplitudesDBM[jIter][iIndex] ;
						}
						
						dAveraged[iIndex] = dSum / nTraces;
					}
					break;
			}
			
			return dAveraged;
		}
		/// <summary>
		/// Keeps the highest level seen at each point across passes. With fewer than two stored
		/// traces it returns a copy of the current trace; otherwise each point is the larger of the
		/// previous max-hold value and the current one, so -80 and -75 dBm give -75 dBm.
		/// </summary>
		public static List<double> ComputeMaxholdTraceAmplitudes()
		{
			List<double> dMaxhold = new List<double>();

			switch ( Chart.PrevTraces_AmplitudesDBM.Count )
			{
				case 0:   //no data
					dMaxhold = new List<double>( Chart.TraceAmplitudesDBM );
					break;
				case 1:   // single array
					dMaxhold = new List<double>( Chart.TraceAmplitudesDBM );
					break;
				default:  //multiple arrays == RETAIN MAX HITS!
					int nPoints = Chart.TraceAmplitudesDBM.Count;
					
					// Starting from a copy of the old max-hold list means any points beyond the
					// current trace length keep their old values.
					dMaxhold = new List<double>( Chart.MaxholdTraceAmplitudesDBM );
					
					for ( int iIndex = 0; iIndex < nPoints; ++iIndex )
					{
						// The old list is indexed up to the current trace length, so it must be at
						// least that long.
						double dMaxVal = Math.Max( Chart.MaxholdTraceAmplitudesDBM[iIndex], Chart.TraceAmplitudesDBM[iIndex] );
						
						dMaxhold[iIndex] = dMaxVal;
					}
					break;
			}
			
			return dMaxhold;
		}






		
		//---------------------------------------------------------
		//  currently only useful for very specific applications                                                              
		public bool AreSimilar ( double dActual, double dExpected, double dEpsilon)
		{
			// The tolerance is inclusive: 10 and 10.5 with an epsilon of 0.5 count as similar.
			if(Math.Abs(dActual-dExpected) <= dEpsilon)
				return ( true );
			else
				return ( false );
		}
		
		
		
		
		

		
		/// <summary>
		/// Adds the extension unless the name already ends with it: "data" with ".csv" becomes
		/// "data.csv", while "data.csv" is returned unchanged. The match is case-sensitive, so
		/// "DATA.CSV" still gets ".csv" appended.
		/// </summary>
		public static string AppendFileExtension( string strFilename, string strExtension )
		{
			int nLen1 = strFilename.Length;
			int nLen2 = strExtension.Length;
			// The check tests for the extension at the end of the name, so "a.csv.bak" gets
			// ".csv" appended.
			if ( strFilename.EndsWith( strExtension ) )
			{
				return ( strFilename ); // success - already has extension
			}
			
			return ( String.Format( "{0}{1}", strFilename, strExtension ) );
		}
		
		
		


        /// <summary>
        /// Sends one ping with a 32-byte zeroed payload and a 1000 ms timeout, and returns true
        /// only for a successful reply; any exception gives false.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using Ping myPing = new Ping();
                String host = "8.8.8.8";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = myPing.Send(host, timeout, buffer, pingOptions);
                return (reply.Status == IPStatus.Success);
            }
            catch (Exception)
            {
                return false;
            }
        }
		
		
		
		// Determine if the driver is installed:
		//  In the Windows Device Manager, the driver that is installed 
		//  for the RF Explorer is the "SL-SER PCI-SER COMM DEVICE" (silabser)
		//  On OSX the driver exposes a "tty.SLAB_USB" device in /dev
		public static bool CheckDriverInstalled_Silabs()
		{
			// Stays false on any platform other than Windows and macOS, where no check is run.
			bool bDriverInstalled = false;
		    try
			{
				// On Windows the system driver listing is searched for the expected driver name.
				if ( OSPlatform.Windows == AppData.OurOperatingSystemType  )
				{

					using Process process = Process.Start( new ProcessStartInfo
					{ FileName = @"driverquery.exe", RedirectStandardOutput = true, UseShellExecute = false,
					  CreateNoWindow  = true, WindowStyle = ProcessWindowStyle.Hidden
					});
					if ( null != process )
					{
						// Reading all output before WaitForExit keeps the child process from
						// blocking on a full output pipe while this thread waits for it to exit.
						string result = process.StandardOutput.ReadToEnd();
						process.WaitForExit();
						if ( result.Contains( @"silabser" ) )
						{
							bDriverInstalled = true;
						}
					}
				}
				else
				{
					// On macOS the /dev listing is searched for the expected serial device name.
					if ( OSPlatform.OSX == AppData.OurOperatingSystemType  )
					{
						using Process process = Process.Start( new ProcessStartInfo
						{ FileName = @"ls", Arguments = @"-al /dev", RedirectStandardOutput = true, UseShellExecute = false,
						  CreateNoWindow  = true, WindowStyle = ProcessWindowStyle.Hidden
						});
						if ( null != process )
						{
							string result = process.StandardOutput.ReadToEnd();
							process.WaitForExit();
							if ( result.Contains( @"tty.SLAB_USB" ) )
							{
								bDriverInstalled = true;
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				MyException ( __FILE__(), __LINE__(), ex.Message	);
				return ( false );
			}
			return (  bDriverInstalled );
		}


	

		//--------------------------------------------------------
		public static async Task OnTestConnect()
		{
			
			// Shows the connect window and polls once a second until something else sets
			// AppData.ConnectStatus away from -1. The status is reset to -1 before the window
			// opens, so a value left from an earlier attempt cannot end the wait at once.
			ConnectWindow cw = new ConnectWindow();
			cw.DataContext = AppData.m_ConnectViewModel;
			
			AppData.m_ConnectWindow = cw;
			AppData.ConnectStatus = -1;
			cw.Show();

			do
			{
				await Task.Delay( TimeSpan.FromSeconds(1) );
			}
			while ( -1 == AppData.ConnectStatus );

		}



		public static void CloseAllWindows()
		{
			// Only the main window is closed, and only when it exists and is visible.
			if ((null != AppData.m_MainWindow) && ( AppData.m_MainWindow.IsVisible	))
			{
				AppData.m_MainWindow.Close();
			}

		}		
		
		
		
		
		
		public static ISeries[] Series { get; set; }

		/// <summary>
		/// CallerLineNumber fills in the caller's line when no argument is given, so __LINE__()
		/// returns the line it is called from; __FILE__ does the same with the caller's source
		/// path.
		/// </summary>
		public static int __LINE__([CallerLineNumber] int lineNumber = 0)
		{
		    return lineNumber;
		}

		public static string __FILE__([CallerFilePath] string fileName = "")
		{
		    return fileName;
		}


		/// <summary>
		/// Logs the message, then shows it as a modal error dialog with an OK button over the main
		/// window. MaxHeight is half of maxHeight, so the default 800 allows 400. Without a main
		/// window, or on any exception, it breaks into the debugger instead of showing anything.
		/// </summary>
		public static async Task MyMessageBox( string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800  )
		{
		    try 
			{
				DebugLogger.Append( strMessage );
				
				var messageBoxStandardWindow = MessageBoxManager
				    .GetMessageBoxStandardWindow (new MessageBoxStandardParams {
				    ButtonDefinitions = ButtonEnum.Ok,
				    ContentTitle = strTitle,
				    ContentMessage = strMessage,
					Icon = MessageBox.Avalonia.Enums.Icon.Error,
				    WindowStartupLocation = WindowStartupLocation.CenterOwner,
				    CanResize = false,
				    MaxWidth = maxWidth,  // if you set this too small, you LOSE BUTTON AREA if you make it large, you GET button area
				    MaxHeight = maxHeight / 2,
				    SizeToContent = SizeToContent.WidthAndHeight,
				    ShowInCenter = true,
				    Topmost = true
				});
				
				
				if ( null == AppData.m_MainWindow )
				{
					System.Diagnostics.Debugger.Break();
				}
				else
				{
					var messageBoxStandardWindowResult = await messageBoxStandardWindow.ShowDialog ( AppData.m_MainWindow );
				}
			}

			catch (System.Exception ex)
			{
				System.Diagnostics.Debugger.Break();
			}	
		}
	
		
		/// <summary>
		/// Same dialog as MyMessageBox, but pressing OK closes the main window; it needs
		/// AppData.m_MainWindow to be set, and any exception breaks into the debugger.
		/// </summary>
		public static async Task MyMessageBox_WithExit( string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800  )
		{
		    try 
			{
				DebugLogger.Append( strMessage );
				
				var messageBoxStandardWindow = MessageBoxManager
				    .GetMessageBoxStandardWindow (new MessageBoxStandardParams {
				    ButtonDefinitions = ButtonEnum.Ok,
				    ContentTitle = strTitle,
				    ContentMessage = strMessage,
					Icon = MessageBox.Avalonia.Enums.Icon.Error,
				    WindowStartupLocation = WindowStartupLocation.CenterOwner,
				    CanResize = false,
				    MaxWidth = maxWidth,  // if you set this too small, you LOSE BUTTON AREA if you make it large, you GET button area
				    MaxHeight = maxHeight / 2,
				    SizeToContent = SizeToContent.WidthAndHeight,
				    ShowInCenter = true,
				    Topmost = true
				});

				var messageBoxStandardWindowResult = await messageBoxStandardWindow.ShowDialog ( AppData.m_MainWindow );
				if (MessageBox.Avalonia.Enums.ButtonResult.Ok == messageBoxStandardWindowResult )
				{
					AppData.m_MainWindow.Close();
				}
			}

			catch (System.Exception ex)
			{
				System.Diagnostics.Debugger.Break();
			}	
		}



		/// <summary>
		/// Single-argument form: the caller attributes supply the file and line of the call, then
		/// the three-argument overload does the work.
		/// </summary>
		public static void MyException( string strException, [CallerFilePath] string strFile = "", [CallerLineNumber] int iLine = 0 ) => MyException( strFile, iLine, strException );

		public static void MyException( string strFile, int iLine, string strException  )
		{
			DebugLogger.Append( strFile, iLine, strException );
			
			// The dialog text puts file, line and error on separate lines.
			string strEx = String.Format( "File: {0}, \nLine: {1}, \nError: {2}", strFile, iLine, strException );
			// MyMessageBox is not awaited, so this returns before the dialog is
			// closed.
			MyMessageBox( "INTERNAL ERROR", strEx, 500, 800 );
			return;

		}




		
		/// <summary>
		/// Parses the frequency text and looks for an exact match in the strictest, then moderate,
		/// then lenient list, so a frequency found in more than one list takes the first.
		/// Double.Parse uses the current culture and throws on text it cannot read; no match
		/// returns Unknown.
		/// </summary>
		public static Stringency GetStringency(string strMonitoredFreqMHz)
		{
			double dMonitoredFreq_MHz = Double.Parse( strMonitoredFreqMHz );
			foreach ( double freqX in Monitored.StrictestFreqsMHz )
			{
				if ( freqX == dMonitoredFreq_MHz )
				{
					return ( Stringency.Strictest );
				}
			}

			foreach ( double freqX in Monitored.ModerateFreqsMHz )
			{
				if ( freqX == dMonitoredFreq_MHz )
				{
					return ( Stringency.Moderate );
				}
			}

			foreach ( double freqX in Monitored.LenientFreqsMHz )
			{
				if ( freqX == dMonitoredFreq_MHz )
				{
					return ( Stringency.Lenient );
				}
			}

			return ( Stringency.Unknown );

		}



		
		/// <summary>
		/// Returns the X of the first dot, which is the smallest X only when the dots are kept in
		/// ascending order. Returns -1 for an empty collection and when Values is not an
		/// ObservableCollection of WeightedPoint, since that cast throws and is caught.
		/// </summary>
		public static double DotSeries_GetMinX( ISeries dotSeries )
		{
			double fx = -1.0f;
			
		    try
			{
				var dotValues = (ObservableCollection<WeightedPoint>)dotSeries.Values;
				int nDotCount = dotValues.Count();
				if ( nDotCount < 1 )
				{
					return fx;  //  <==  early -- not initialzed
				}

				WeightedPoint ptFirstDot = dotValues.ElementAt(0);
				fx = (double)ptFirstDot.X;
				
			}
			catch ( Exception ex )
			{
				Console.WriteLine(ex);
				fx = -1.0f;
			}
			return fx;
		}		



		/// <summary>
		/// Mirror of DotSeries_GetMinX using the last dot; -1 also means the series had no dots, so
		/// callers cannot tell that apart from a real X of -1.
		/// </summary>
		public static double DotSeries_GetMaxX( ISeries dotSeries )
		{
			double fx = -1.0f;
			
		    try
			{
				var dotValues = (ObservableCollection<WeightedPoint>)dotSeries.Values;
				int nDotCount = dotValues.Count();
				if ( nDotCount < 1 )
				{
					return fx;  //  <==  early -- not initialzed
				}

				WeightedPoint ptLastDot = dotValues.ElementAt(nDotCount-1);
				fx = (double)ptLastDot.X;
			}
			catch ( Exception ex )
			{
				Console.WriteLine(ex);
				fx = -1.0f;
			}
			return fx;
		}



		/// <summary>
		/// Maps -120..0 dBm linearly onto 0..100: -60 dBm gives (-60 + 120) / 120 × 100 = 50.
		/// Levels outside that range fall outside 0–100.
		/// </summary>
		public  static double ComputeRescaledAmplitude(double xDBM)
		{
			double fRescaledAmpl = (  xDBM - -120.0 ) / 120.0 * 100;
			return( fRescaledAmpl );
		}
		/// <summary>
		/// Turns a threshold into a width of 380 minus a distance that grows by 360 over the span
		/// from Settings.MinThresholdDBM to 0 dBm. With a minimum of -120 dBm, -60 dBm gives (-60 +
		/// 120) / 120 × -360 = -180, so 380 - 180 = 200; the minimum itself gives 380 and 0 dBm
		/// gives 20.
		/// </summary>
		public static double ComputeRescaledThresholdWidth(double xDBM)
		{
			double fRescaledAmpl = (  xDBM - Settings.MinThresholdDBM.Value ) / Math.Abs( Settings.MinThresholdDBM.Value ) * -360;
			double fRescaledWidth = 380 - Math.Abs(fRescaledAmpl);
			return( fRescaledWidth );
		}
		
		
		
		

	}
}
