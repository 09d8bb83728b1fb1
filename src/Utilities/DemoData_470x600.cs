using System;
using System.Linq;

namespace TouchstonePro.Utilities
{
    /// <summary>
    /// A generated 470-600 MHz demo trace at a 25 kHz step: a rippled noise floor near -100 dBm
    /// with a few carriers peaking at -55 dBm.
    /// </summary>
    public class DemoData_470x600
    {
        public static double[] dataX = Enumerable.Range(0, 5201).Select(k => 470 + k * 0.025).ToArray();
        public static double[] dataY = dataX.Select(x => Math.Max(-100 + 3 * Math.Sin(x),
                                                    new[] { 486.0, 518.4, 572.0 }.Max(f => -55 - 400 * Math.Abs(x - f)))).ToArray();
    }
}
