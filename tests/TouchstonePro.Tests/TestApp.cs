using System;
using System.IO;
using Avalonia;
using Avalonia.Headless;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TouchstonePro.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TouchstonePro.Tests
{
    public static class TestApp
    {
        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

        // Path of a simulated device file shipped in stubs/Rfe/ (found from the test's output folder up).
        public static string DeviceFile(string name)
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", "Rfe", name);
        }
    }
}
