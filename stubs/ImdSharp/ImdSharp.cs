// Stand-in for the ImdSharp library: picks intermodulation-free transmitter frequencies greedily,
// candidates in the order given, with the near-hit distances that IntermodCalculator keeps.
using System;
using System.Collections.Generic;

namespace ImdSharp
{
    public enum Strictness { Strictest, Moderate, Lenient }

    public class ImdFreeTxs
    {
        const long NearHit2Tx3rd = 99000, NearHit3Tx3rd = 49000, NearHit2Tx5th = 89000;

        public List<ulong> Txs = new List<ulong>();
        readonly long bandwidthHz;
        readonly SortedSet<long> chosen = new SortedSet<long>();
        readonly SortedSet<long> products2Tx3rd = new SortedSet<long>();
        readonly SortedSet<long> products3Tx3rd = new SortedSet<long>();
        readonly SortedSet<long> products2Tx5th = new SortedSet<long>();

        ImdFreeTxs(ulong bandwidthHz) { this.bandwidthHz = (long)bandwidthHz; }

        public static ImdFreeTxs Calculate(ulong[] candidatesHz, ulong bandwidthHz, Strictness strictness)
        {
            var result = new ImdFreeTxs(bandwidthHz);
            result.Add(candidatesHz, strictness);
            return result;
        }

        static bool Near(SortedSet<long> set, long freq, long distance)
        {
            return set.GetViewBetween(freq - distance, freq + distance).Count > 0;
        }

        // A product lands near a chosen transmitter, x itself included.
        bool Hits(long product, long x, long distance)
        {
            return Math.Abs(product - x) <= distance || Near(chosen, product, distance);
        }

        // Adds, in order, each candidate that keeps the whole set free under the given rules.
        // Only products with x in them are new; a three-transmitter product x+a-b or a+b-x landing
        // near c is the same as x near a+b-c or a two-transmitter hit, so one look-up covers it.
        internal List<ulong> Add(ulong[] candidatesHz, Strictness strictness)
        {
            bool use5th = strictness == Strictness.Strictest, use3Tx = strictness != Strictness.Lenient;
            var added = new List<ulong>();
            foreach (ulong candidate in candidatesHz)
            {
                long x = (long)candidate;
                if (Near(chosen, x, bandwidthHz - 1) || Near(products2Tx3rd, x, NearHit2Tx3rd)
                    || (use3Tx && Near(products3Tx3rd, x, NearHit3Tx3rd)) || (use5th && Near(products2Tx5th, x, NearHit2Tx5th)))
                    continue;
                bool free = true;
                foreach (long s in chosen)
                {
                    if (Hits(2 * x - s, x, NearHit2Tx3rd) || Hits(2 * s - x, x, NearHit2Tx3rd)
                        || (use5th && (Hits(3 * x - 2 * s, x, NearHit2Tx5th) || Hits(3 * s - 2 * x, x, NearHit2Tx5th))))
                    {
                        free = false;
                        break;
                    }
                }
                if (!free)
                    continue;
                foreach (long s in chosen)
                {
                    products2Tx3rd.Add(2 * x - s);
                    products2Tx3rd.Add(2 * s - x);
                    if (use5th)
                    {
                        products2Tx5th.Add(3 * x - 2 * s);
                        products2Tx5th.Add(3 * s - 2 * x);
                    }
                    if (use3Tx)
                    {
                        foreach (long t in chosen)
                        {
                            if (t == s)
                                continue;
                            products3Tx3rd.Add(x + s - t);
                            if (s < t)
                                products3Tx3rd.Add(s + t - x);
                        }
                    }
                }
                chosen.Add(x);
                Txs.Add(candidate);
                added.Add(candidate);
            }
            return added;
        }
    }

    public class SmartImdFreeTxs
    {
        public List<ulong> RankedStrictestTxs, RankedModerateTxs, RankedLenientTxs;

        // Each tier adds what its rules still allow, checked on the whole set picked so far.
        public static SmartImdFreeTxs Calculate(ulong[] candidatesHz, ulong guardHz)
        {
            var set = ImdFreeTxs.Calculate(candidatesHz, guardHz, Strictness.Strictest);
            return new SmartImdFreeTxs
            {
                RankedStrictestTxs = new List<ulong>(set.Txs),
                RankedModerateTxs = set.Add(candidatesHz, Strictness.Moderate),
                RankedLenientTxs = set.Add(candidatesHz, Strictness.Lenient),
            };
        }
    }
}
