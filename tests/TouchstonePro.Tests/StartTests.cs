/*
 * Checks that Support.OnLoadRfeModule returns false when no device file is named and no explorer
 * object exists. It also checks that, with the simulated device file, it returns true and fills
 * Device and the start and stop settings.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using TouchstonePro.Models;
using TouchstonePro.Utilities;
using Xunit;

namespace TouchstonePro.Tests
{
    public class StartTests
    {
        [AvaloniaFact]
        public async Task OnLoadRfeModule_FillsDeviceOnlyWhenADeviceIsAttached()
        {
            AppData.OurOperatingSystemType = OSPlatform.OSX;   // what App sets on Linux
            Environment.SetEnvironmentVariable("RFEXPLORER_DEVICE", null);
            // Cleared so that an explorer loaded by an earlier test is not reused.
            Support.OurRfExplorer = null;
            Assert.False(await Support.OnLoadRfeModule());

            Environment.SetEnvironmentVariable("RFEXPLORER_DEVICE", TestApp.DeviceFile("device-112.txt"));
            Assert.True(await Support.OnLoadRfeModule());
            Assert.Equal("SIM0112A7F3K9", Device.SerialNumber);
            Assert.Equal(240, Device.MinFrequencyMHz);
            Assert.Equal(960, Device.MaxFrequencyMHz);
            Assert.Equal(112, (int)Device.SweepPoints);
            Assert.Equal(470, Settings.CurrentStartFreqMHz);
            Assert.Equal(600, Settings.CurrentStopFreqMHz);
        }
    }
}
