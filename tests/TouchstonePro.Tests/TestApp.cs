using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Headless;
using Avalonia.Platform.Storage;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TouchstonePro.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace TouchstonePro.Tests
{
    public static class TestApp
    {
        // The program's file dialogs start in Documents, which a new machine's home may lack.
        static TestApp() => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);

        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .With<IStorageProviderFactory>(new FilePicker());

        // Path of a simulated device file shipped in stubs/Rfe/ (found from the test's output folder up).
        public static string DeviceFile(string name)
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", "Rfe", name);
        }

        // Answers the program's file dialogs (Avalonia's storage-provider factory) with the file PickedPath; null cancels an open dialog.
        public class FilePicker : DispatchProxy, IStorageProviderFactory
        {
            public static string PickedPath;
            public IStorageProvider CreateProvider(TopLevel t) => Create<IStorageProvider, FilePicker>();
            protected override object Invoke(MethodInfo m, object[] a) => m.Name switch
            {
                "get_Path" => new Uri(PickedPath),
                "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(PickedPath == null ? Array.Empty<IStorageFile>() : new[] { Create<IStorageFile, FilePicker>() }),
                "SaveFilePickerAsync" => Task.FromResult(Create<IStorageFile, FilePicker>()),
                _ => m.ReturnType == typeof(bool) ? true : null
            };
        }
    }
}
