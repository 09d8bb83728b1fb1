// Stand-in for the RF Explorer driver: a simulated device read from the plain-text file that the
// environment variable RFEXPLORER_DEVICE names; sweeps are computed from its carriers over a noise floor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Rfe.SpectrumAnalyzer;

namespace Rfe
{
    public struct Frequency
    {
        public double Hz;
        public double MHzDouble => Hz / 1e6;
    }

    public class Model
    {
        internal string name;
        internal double minMHz, maxMHz;
        public string Name() => name;
        public Frequency MinFreq() => new Frequency { Hz = minMHz * 1e6 };
        public Frequency MaxFreq() => new Frequency { Hz = maxMHz * 1e6 };
    }

    public class RadioModule
    {
        public Model Model { get; } = new Model();
    }
}

namespace Rfe.SpectrumAnalyzer
{
    public enum DspMode { Auto }
    public enum InputStage { Direct }
    public enum TrackingStatus { Disabled }

    public class Config
    {
        public Frequency Start, Stop;
        public int SweepPoints;
        public Frequency Step => new Frequency { Hz = (Stop.Hz - Start.Hz) / (SweepPoints - 1) };
        public Frequency? Rbw => null;
        public string Mode => "SpectrumAnalyzer";
    }

    public class Sweep : IDisposable
    {
        public float[] AmplitudesDbm;
        public void Dispose() { }
    }

    public class RfExplorer : IDisposable
    {
        public string SerialNumber { get; private set; }
        public RadioModule ActiveRadioModule { get; } = new RadioModule();
        public Config Config { get; } = new Config();
        public DspMode? DspMode => null;
        public InputStage? InputStage => null;
        public TrackingStatus? TrackingStatus => null;
        private bool lcdIsOn = true;
        private readonly List<(double MHz, double Dbm)> _carriers = new();
        private Action<Sweep> _callback;

        public static RfExplorer Connect(string port, uint baudRate) => Connect();

        public static RfExplorer Connect()
        {
            string file = Environment.GetEnvironmentVariable("RFEXPLORER_DEVICE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            var rfe = new RfExplorer();
            var model = rfe.ActiveRadioModule.Model;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] kv = line.Split('=', 2, StringSplitOptions.TrimEntries);
                if (kv.Length < 2) continue;
                string[] v = kv[1].Split(',');
                double Num(int i) => double.Parse(v[i], CultureInfo.InvariantCulture);
                switch (kv[0])
                {
                    case "serial": rfe.SerialNumber = kv[1]; break;
                    case "model": model.name = kv[1]; break;
                    case "minMHz": model.minMHz = Num(0); break;
                    case "maxMHz": model.maxMHz = Num(0); break;
                    case "sweepPoints": rfe.Config.SweepPoints = (int)Num(0); break;
                    case "carrier": rfe._carriers.Add((Num(0), Num(1))); break;
                }
            }
            rfe.SetStartStop((ulong)(model.minMHz * 1e6), (ulong)(model.maxMHz * 1e6));
            return rfe;
        }

        /// <summary>
        /// Only stores the range: nothing checks it against the model's limits or sends it to a
        /// device.
        /// </summary>
        public void SetStartStop(ulong startHz, ulong stopHz)
        {
            Config.Start = new Frequency { Hz = startHz };
            Config.Stop = new Frequency { Hz = stopHz };
        }

        // A carrier falls off by 30 dB at the larger of 100 kHz and the step from it (quadratic).
        public Sweep WaitForNextSweep()
        {
            // The sweep is computed at once rather than waited for from a device, with noise
            // spread evenly over -112 to -108 dBm under the carriers.
            int n = Config.SweepPoints;
            double stepHz = Config.Step.Hz, widthHz = Math.Max(100e3, stepHz);
            var sweep = new Sweep { AmplitudesDbm = new float[n] };
            for (int k = 0; k < n; k++)
            {
                double hz = Config.Start.Hz + k * stepHz, dbm = -110 + Random.Shared.NextDouble() * 4 - 2;
                foreach (var c in _carriers)
                {
                    double d = (hz - c.MHz * 1e6) / widthHz;
                    dbm = Math.Max(dbm, c.Dbm - 30 * d * d);
                }
                sweep.AmplitudesDbm[k] = (float)dbm;
            }
            _callback?.Invoke(sweep);
            return sweep;
        }

        public Sweep GetSweep() => WaitForNextSweep();

        public void SetSweepCallback(Action<Sweep> callback) => _callback = callback;

        /// <summary>
        /// LcdOn and LcdOff only set a field that nothing reads, so no display changes.
        /// </summary>
        public void LcdOn() => lcdIsOn = true;

        public void LcdOff() => lcdIsOn = false;

        /// <summary>
        /// Does nothing, as there is no port or device to release.
        /// </summary>
        public void Dispose() { }
    }
}
