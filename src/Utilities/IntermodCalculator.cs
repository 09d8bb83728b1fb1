/*
 * Builds a list of candidate transmit frequencies in hertz and passes it, with a fixed transmit
 * bandwidth, to the Calculate methods of ImdFreeTxs or SmartImdFreeTxs. The constructor copies a
 * measured trace and a threshold from Chart and Settings into the instance. PrepCandidates must
 * run before Calculate or SmartCalculate, because both read aulCandidatesHz as PrepCandidates
 * leaves it. PrepCandidates takes candidates either from the trace's quiet points or from an
 * evenly stepped grid. It then checks the Intermod reserved, channel band and lockout band lists
 * against each other and keeps only candidates inside a channel band and outside every lockout
 * band.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImdSharp;
using OxyPlot;
using OxyPlot.Series;
using TouchstonePro.Models;

namespace TouchstonePro.Utilities
{
    public class IntermodCalculator
    {
        /// <summary>
        /// Builds a calculator, prepares candidates in Smart_NoImport mode (not an import mode, so
        /// the stepped-grid branch runs), then runs the smart calculation on them.
        /// </summary>
        public async static void OnLoadModule()
        {
            IntermodCalculator IMA = new IntermodCalculator();

            string strErrorMessage = "";
            IMA.PrepCandidates(true, false, false, ServiceMode.Smart_NoImport, ref strErrorMessage);

            var result = SmartImdFreeTxs.Calculate(IMA.aulCandidatesHz, IMA.txBandwidthHz);
        }

        /// <summary>
        /// These three fields hold the trace and threshold the constructor reads; the import branch
        /// of PrepCandidates uses them.
        /// </summary>
        public List<double> IMA_FrequenciesMHz = new List<double>();
        public List<double> IMA_AmplitudesDBM = new List<double>();
        public double IMA_ThresholdDBM = -80;


        /// <summary>
        /// Both arrays start with one element, and PrepCandidates resizes them to the counts it
        /// produces.
        /// </summary>
        public ulong[] aulCandidatesHz = new ulong[1];
        public ulong[] aulReservedHz = new ulong[1];

        ulong _2Tx3rdorderNearHit = 99000;
        ulong _3Tx3rdorderNearHit = 49000;
        ulong _2Tx5thorderNearHit = 89000;
        /// <summary>
        /// Spacing of the generated grid used outside the import modes.
        /// </summary>
        ulong stepFreqHz = 25000;
        /// <summary>
        /// The bandwidth passed to both calculators with the candidates.
        /// </summary>
        ulong txBandwidthHz = 299000;

        ulong BandwidthKHz = 299;
        /// <summary>
        /// A trace point counts as clear only if it is at least this far from every busy point.
        /// </summary>
        ulong ThresholdBandwidthHz = 200000;


        public IntermodCalculator()
        {
            // If reading Chart or Settings throws, the fields keep their initial empty lists and
            // the -80 dBm threshold.
            try
            {
                IMA_FrequenciesMHz = Chart.TraceFrequenciesMHz;
                IMA_AmplitudesDBM = Chart.TraceAmplitudesDBM;
                IMA_ThresholdDBM = Settings.CurrentThresholdDBM.Value;
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Any exception from the calculation yields null, so callers must check the result before
        /// using it.
        /// </summary>
        public ImdFreeTxs Calculate(Strictness strictness)
        {
            try
            {
                return ImdFreeTxs.Calculate(aulCandidatesHz, txBandwidthHz, strictness);
            }
            catch (Exception ex)
            {
                return null!;
            }
        }
        /// <summary>
        /// Same contract as Calculate: an exception gives null instead of a result.
        /// </summary>
        public SmartImdFreeTxs SmartCalculate()
        {
            try
            {
                return SmartImdFreeTxs.Calculate(aulCandidatesHz, txBandwidthHz);
            }
            catch (Exception ex)
            {
                return null!;
            }
        }
        /// <summary>
        /// Steps run in a fixed order: build candidates, validate reserved frequencies and bands
        /// against each other, filter candidates by bands, fill aulReservedHz, then shuffle if
        /// asked. A validation conflict returns its code at once, before the candidates are
        /// filtered and before aulReservedHz is filled. strErrorMessage is set only when an
        /// exception is caught.
        /// </summary>
        public ErrorCode PrepCandidates(bool IsValidCSV, bool ShuffleCandidates, bool RankFrequencySet, ServiceMode OurServiceMode, ref string strErrorMessage)
        {
            ErrorCode errorCode = ErrorCode.NoError;
            try
            {
                ulong StartFreq = (ulong)(Settings.CurrentStartFreqMHz * 1000000);
                ulong EndFreq = (ulong)(Settings.CurrentStopFreqMHz * 1000000);

                List<double> myFrequenciesMHz, myLocalFrequenciesMHz;
                switch (OurServiceMode)
                {
                    case ServiceMode.Smart_WithImport:
                    case ServiceMode.Dynamic_WithImport:
                    case ServiceMode.Manual_WithImport:
                        // When IsValidCSV is false in an import mode, aulCandidatesHz is left as
                        // it was before the call.
                        if (IsValidCSV)
                        {
                            int freqCount = IMA_FrequenciesMHz.Count;
                            int ampCount = IMA_AmplitudesDBM.Count;
                            // An empty trace makes this index throw, which ends in the catch with
                            // Internal_Error.
                            StartFreq = (ulong)(IMA_FrequenciesMHz[0] * 1000000);
                            EndFreq = (ulong)(IMA_FrequenciesMHz[freqCount - 1] * 1000000);
                            double threshold = IMA_ThresholdDBM;
                            List<double> frequencyList = new List<double>();
                            List<double> busyFreqList = new List<double>();
                            List<double> usedFrequencyList = new List<double>();

                            // The loop is bounded by the amplitude count, so frequency entries
                            // beyond that count are never used.
                            for (int freqNum = 0; freqNum < ampCount; freqNum++)
                            {

                                frequencyList.Add(IMA_FrequenciesMHz[freqNum]);
                            }
                            for (int num = 0; num < ampCount; num++)
                            {
                                // A point is busy when its amplitude reaches the threshold;
                                // equality counts as busy.
                                if (IMA_AmplitudesDBM[num] >= threshold)
                                {
                                    busyFreqList.Add(IMA_FrequenciesMHz[num]);
                                }
                            }

                            bool isClear = true;
                            foreach (double freq in frequencyList)
                            {
                                isClear = true;
                                foreach (double busyFreq in busyFreqList)
                                {
                                    // Example: with a busy point at 100.000 MHz, a point at
                                    // 100.150 MHz is 150000 Hz away, under 200000, so it is not
                                    // clear; a point at 100.250 MHz is 250000 Hz away and stays
                                    // clear.
                                    if (Math.Abs(freq - busyFreq) * 1000000 < ThresholdBandwidthHz)
                                    {
                                        isClear = false;
                                        break;
                                    }
                                }
                                if (isClear == true) { usedFrequencyList.Add(freq); }
                            }
                            Array.Resize(ref aulCandidatesHz, usedFrequencyList.Count);
                            int count = 0;
                            foreach (double freq in usedFrequencyList)
                            {
                                // The cast truncates toward zero, so a product just below a whole
                                // hertz is rounded down.
                                aulCandidatesHz[count++] = (ulong)(freq * 1000000);
                            }
                        }
                        break;
                    default:
                        // Example: start 470 MHz and stop 470.1 MHz give 100000 / 25000 + 1 = 5
                        // points: 470.000, 470.025, 470.050, 470.075 and 470.100 MHz.
                        Array.Resize(ref aulCandidatesHz, (int)(((EndFreq - StartFreq) / stepFreqHz) + 1));
                        for (int i = 0; i < aulCandidatesHz.Length; i++)
                        {
                            aulCandidatesHz[i] = StartFreq + stepFreqHz * (ulong)i;
                        }
                        break;
                }
                // Each reserved frequency must lie in at least one channel band, with both edges
                // inclusive. The upper-edge list is indexed in parallel with the lower-edge list.
                if (Intermod.ReservedFrequenciesList_FrequenciesMHz.Count > 0 && Intermod.ChannelBandsList_LowerFreqMHz.Count > 0)
                {
                    bool isInChannelBand = false;
                    foreach (double rfreq in Intermod.ReservedFrequenciesList_FrequenciesMHz)
                    {
                        isInChannelBand = false;
                        for (int num = 0; num < Intermod.ChannelBandsList_LowerFreqMHz.Count; num++)
                        {
                            if (rfreq >= Intermod.ChannelBandsList_LowerFreqMHz[num] && rfreq <= Intermod.ChannelBandsList_UpperFreqMHz[num])
                            {
                                isInChannelBand = true;
                                break;
                            }
                        }
                        if (!isInChannelBand)
                        {
                            errorCode = ErrorCode.Conflict_Between_Reserved_Frequencies_and_Channel_Bands;
                            return errorCode;
                        }
                    }
                }
                // A reserved frequency inside any lockout band ends preparation with a conflict code.
                if (Intermod.ReservedFrequenciesList_FrequenciesMHz.Count > 0 && Intermod.LockoutBandsList_LowerFreqMHz.Count > 0)
                {
                    // The flag is never reset, but the method returns as soon as it becomes true.
                    bool isInLockoutBand = false;
                    foreach (double rfreq in Intermod.ReservedFrequenciesList_FrequenciesMHz)
                    {
                        for (int num = 0; num < Intermod.LockoutBandsList_LowerFreqMHz.Count; num++)
                        {
                            if (rfreq >= Intermod.LockoutBandsList_LowerFreqMHz[num] && rfreq <= Intermod.LockoutBandsList_UpperFreqMHz[num])
                            {
                                isInLockoutBand = true;
                                break;
                            }
                        }
                        if (isInLockoutBand)
                        {
                            errorCode = ErrorCode.Conflict_Between_Reserved_Frequencies_and_Lockout_Bands;
                            return errorCode;
                        }
                    }
                }
                if (Intermod.ChannelBandsList_LowerFreqMHz.Count > 0 && Intermod.LockoutBandsList_LowerFreqMHz.Count > 0)
                {
                    List<double> LocalFrequencyList = new List<double>();
                    for (int num = 0; num < Intermod.ChannelBandsList_LowerFreqMHz.Count; num++)
                    {
                        // Channel bands are sampled at 1 MHz steps from the lower edge, and the
                        // count comes from the truncated edges. Example: 470.5 to 473.2 gives 473
                        // - 470 + 1 = 4 points: 470.5, 471.5, 472.5 and 473.5.
                        int noOfFreq = (int)Intermod.ChannelBandsList_UpperFreqMHz[num] - (int)Intermod.ChannelBandsList_LowerFreqMHz[num] + 1;
                        for (int numLoc = 0; numLoc < noOfFreq; numLoc++)
                        {
                            LocalFrequencyList.Add(Intermod.ChannelBandsList_LowerFreqMHz[num] + numLoc);

                        }
                        bool isInLockoutBand = false;
                        // The sampled points accumulate across bands, so each pass also rechecks
                        // the points of earlier bands.
                        foreach (double Lfreq in LocalFrequencyList)
                        {
                            for (int numLockout = 0; numLockout < Intermod.LockoutBandsList_LowerFreqMHz.Count; numLockout++)
                            {
                                if (Lfreq >= Intermod.LockoutBandsList_LowerFreqMHz[numLockout] && Lfreq <= Intermod.LockoutBandsList_UpperFreqMHz[numLockout])
                                {
                                    isInLockoutBand = true;
                                    break;
                                }
                            }

                            if (isInLockoutBand)
                            {
                                errorCode = ErrorCode.Conflict_Between_Channel_Bands_and_LockoutBands;
                                return errorCode;
                            }
                        }
                    }
                }


                myFrequenciesMHz = new List<double>();
                myLocalFrequenciesMHz = new List<double>();
                List<double> LF_List = new List<double>();

                // Candidates are converted to MHz so they can be compared with the band lists,
                // which are in MHz.
                for (int i = 0; i < aulCandidatesHz.Length; i++) { myFrequenciesMHz.Add((double)aulCandidatesHz[i] / 1000000); }

                if (Intermod.ChannelBandsList_LowerFreqMHz.Count > 0)
                {
                    // A candidate inside two overlapping channel bands is added once, for the
                    // first band that holds it.
                    foreach (double frequency in myFrequenciesMHz)
                    {
                        for (int num = 0; num < Intermod.ChannelBandsList_LowerFreqMHz.Count; num++)
                        {
                            if (frequency >= Intermod.ChannelBandsList_LowerFreqMHz[num] && frequency <= Intermod.ChannelBandsList_UpperFreqMHz[num])
                            {
                                myLocalFrequenciesMHz.Add(frequency);
                                break;
                            }
                        }
                    }
                }
                else { myLocalFrequenciesMHz = myFrequenciesMHz; }
                // Keeps only candidates outside every lockout band; both edges count as inside.
                if (Intermod.LockoutBandsList_LowerFreqMHz.Count > 0)
                {
                    bool isInLockoutBand = false;
                    foreach (double frequency in myLocalFrequenciesMHz)
                    {
                        isInLockoutBand = false;
                        for (int num = 0; num < Intermod.LockoutBandsList_LowerFreqMHz.Count; num++)
                        {
                            if (frequency >= Intermod.LockoutBandsList_LowerFreqMHz[num] && frequency <= Intermod.LockoutBandsList_UpperFreqMHz[num])
                            {
                                isInLockoutBand = true;
                                break;
                            }
                        }
                        if (!isInLockoutBand)
                        {
                            LF_List.Add(frequency);
                        }
                    }
                }
                else { LF_List = myLocalFrequenciesMHz; }
                // The array now holds only the surviving candidates, and can be empty if no
                // candidate passed the filters.
                Array.Resize(ref aulCandidatesHz, LF_List.Count);
                int count1 = 0;
                foreach (double freq in LF_List)
                {
                    aulCandidatesHz[count1++] = (ulong)(freq * 1000000);
                }
                // aulReservedHz is resized even when the reserved list is empty, which leaves it
                // with length zero.
                Array.Resize(ref aulReservedHz, Intermod.ReservedFrequenciesList_FrequenciesMHz.Count);
                if (Intermod.ReservedFrequenciesList_FrequenciesMHz.Count > 0)
                {
                    count1 = 0;
                    foreach (double freq in Intermod.ReservedFrequenciesList_FrequenciesMHz)
                    {
                        aulReservedHz[count1++] = (ulong)(freq * 1000000);
                    }
                }
                // The shuffle sorts on a random key per item and writes the new order back into
                // the same array, so the set of candidates is unchanged.
                if (ShuffleCandidates)
                {
                    List<ulong> uLongList = new List<ulong>();
                    Random rnd = new Random();
                    for (int i = 0; i < aulCandidatesHz.Length; i++)
                    {
                        uLongList.Add(aulCandidatesHz[i]);
                    }
                    var shuffledList = uLongList.OrderBy(item => rnd.Next());
                    int uLongCount = 0;
                    foreach (ulong Item in shuffledList)
                    {
                        aulCandidatesHz[uLongCount++] = Item;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above is reported here as Internal_Error with its
                // message.
                strErrorMessage = "ERROR: " + ex.Message;
                errorCode = ErrorCode.Internal_Error;
            }
            return errorCode;
        }
    }
}
