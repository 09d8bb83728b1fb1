/*
 * Thins paired frequency and amplitude traces down to a requested point count, and writes
 * timestamped lines to a log file. DataCondensor's two static methods choose their branch from the
 * same input-to-output ratio, so inputs of equal length give matching point counts. AmplitudesDBM
 * keeps each group's peak, and FreqsMHz keeps each group's first frequency, capped at the current
 * stop frequency. DebugLogger holds one log path in static state: setting it restarts the file,
 * and both Append overloads write only once a usable path is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace TouchstonePro.Utilities
{
    public class DataCondensor
    {
        /// <summary>
        /// Returns a copy when the counts match, but returns the input list itself when it has
        /// fewer points than requested, so callers may get back the object they passed in.
        /// </summary>
        public static List<double> AmplitudesDBM(List<double> listInput, int iFinalCount)
        {
            List<double> listOutput = new List<double>();
            int iCount = listInput.Count;

            if (iFinalCount == iCount)
            {
                for (int i = 0; i < iFinalCount; i++) listOutput.Add(listInput[i]);
                return listOutput;
            }
            double dbRatioOriginalToFinal = (double)iCount / iFinalCount;

            if (dbRatioOriginalToFinal < 1)
            {
                return listInput;
            }
            int iEveryNth = (int)dbRatioOriginalToFinal;

            // With a whole ratio the input splits into consecutive groups of iEveryNth samples,
            // and each group is reduced to its maximum; for example, 12 points thinned to 4 gives
            // groups 0..2, 3..5, 6..8 and 9..11.
            if (dbRatioOriginalToFinal == (int)dbRatioOriginalToFinal)
            {
                int iStart = 0;

                // The loop runs iCount times but only adds while groups remain. Once iStart passes
                // the clamped iEnd the inner loop does not run, so exactly iFinalCount values come
                // out.
                for (int i = 0; i < iCount; i++)
                {
                    int iEnd = iStart + iEveryNth - 1;

                    if (iEnd >= iCount)
                    {
                        iEnd = iCount - 1;
                    }
                    // Because of this seed, a group whose samples all lie below -9999 reports
                    // -9999.
                    double dbMaxSoFar = -9999;
                    for (int j = iStart; j <= iEnd; j++)
                    {
                        if (listInput[j] > dbMaxSoFar) dbMaxSoFar = listInput[j];
                        if (j == iEnd)
                        {
                            listOutput.Add(dbMaxSoFar);
                            iStart = iEnd + 1;
                            break;
                        }
                    }
                }
            }
            else
            {
                int iStart = 0;
                for (int i = 0; i < iFinalCount; i++)
                {
                    int iEnd = (int)((i + 1) * dbRatioOriginalToFinal);

                    if (iEnd >= iCount)
                    {
                        iEnd = iCount - 1;
                    }
                    double dbMaxSoFar = -9999;
                    for (int j = iStart; j <= iEnd; j++)
                    {
                        if (listInput[j] > dbMaxSoFar) dbMaxSoFar = listInput[j];
                        if (j == iEnd)
                        {
                            listOutput.Add(dbMaxSoFar);
                            // Each group after the first starts on the previous group's last
                            // sample, so neighbouring groups share one sample, and group i ends at
                            // (i + 1) x ratio, so iFinalCount groups cover the input. For example,
                            // 10 points thinned to 4 gives a ratio of 2.5 and groups 0..2, 2..5,
                            // 5..7, 7..9.
                            iStart = iEnd;
                            break;
                        }
                    }
                }
            }
            return listOutput;
        }
        /// <summary>
        /// Follows the same branches as AmplitudesDBM, including returning the input list itself
        /// when it is shorter than iFinalCount, so it yields one frequency per amplitude group.
        /// </summary>
        public static List<double> FreqsMHz(List<double> listInput, int iFinalCount)
        {
            List<double> listOutput = new List<double>();
            int iCount = listInput.Count;

            if (iFinalCount == iCount)
            {
                for (int i = 0; i < iFinalCount; i++) listOutput.Add(listInput[i]);
                return listOutput;
            }

            double dbRatioOriginalToFinal = (double)iCount / iFinalCount;

            if (dbRatioOriginalToFinal < 1)
            {
                return listInput;
            }
            int iEveryNth = (int)dbRatioOriginalToFinal;

            if (dbRatioOriginalToFinal == (int)dbRatioOriginalToFinal)
            {
                // Index i steps through 0, iEveryNth, 2 x iEveryNth and so on, the first sample of
                // each group AmplitudesDBM forms. Any frequency above the current stop frequency
                // is replaced by that stop frequency.
                for (int i = 0; i < iCount; i += iEveryNth)
                {
                    if (listInput[i] <= TouchstonePro.Models.Settings.CurrentStopFreqMHz)
                    {
                        listOutput.Add(listInput[i]);
                    } else
                    {
                        listOutput.Add ((double)TouchstonePro.Models.Settings.CurrentStopFreqMHz);
                    }
                }
            }
            else
            {
                // Takes the first frequency of each group of the non-whole grouping in AmplitudesDBM,
                // which starts at i x ratio, with the same cap at the stop frequency.
                for (int i = 0; i < iFinalCount; i++)
                {
                    listOutput.Add(Math.Min(listInput[(int)(i * dbRatioOriginalToFinal)], (double)TouchstonePro.Models.Settings.CurrentStopFreqMHz));
                }
            }
            return listOutput;
        }
    }
    public class DebugLogger
    {
        private static int m_iCounter = 0;
        private static string m_strBaseFilename = "";
        private static string m_strLogFilename = "";
        private static DateTime m_StartTime = DateTime.Now;
 
        private static string _logFilename = "";
        /// <summary>
        /// Each assignment deletes any existing file at the new path and writes a launch line, so
        /// every setting starts a fresh log.
        /// </summary>
        public static string LogFilename
        {
            get { return _logFilename; }
            set 
            {
                _logFilename = value;
                Delete();
                Append(String.Format("Launch {0}", TouchstonePro.Models.AppData.WhichApp));          
            }
        }
        public static void Delete()
        {
            if (File.Exists(LogFilename))
            {
                File.Delete(LogFilename);
            }


        }
        public static void Append(string strMessage)
        {
            try
            {
                // Paths shorter than five characters, including the empty default, turn logging
                // off, so messages sent before LogFilename is set are dropped.
                if (LogFilename.Length < 5) return;
                // The file is opened, appended to and closed on each call, so no writer is held
                // between entries.
                using (StreamWriter strw = File.AppendText(LogFilename))
                {

                    strw.WriteLine("[" + DateTime.Now.ToString() + "]" + '\t' + strMessage);
                }

            }
            catch (Exception ex)
            {
                // Write failures go to the trace listeners and are swallowed, so Append never
                // throws to its caller.
                Trace.WriteLine(ex.Message);

                return;
            }


        }
        public static void Append(string strFile, int iLine, string strMessage)
        {
            try
            {
                if (LogFilename.Length < 5) return;
                // The embedded newlines spread the entry over three lines, and only the first line
                // carries the timestamp.
                string strEntry = String.Format("File: {0}, \nLine: {1}, \nError: {2}", strFile, iLine, strMessage);
                using (StreamWriter strw = File.AppendText(LogFilename))
                {

                    strw.WriteLine("[" + DateTime.Now.ToString() +  "]" + '\t' + strEntry);
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);

                return;
            } 

        }

    }
}
