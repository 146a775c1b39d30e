using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Ixremex.Tests
{
    /// <summary>
    /// The stores write under ApplicationData, which on Linux follows XDG_CONFIG_HOME: point it at a
    /// fresh temporary folder before any test runs.
    /// </summary>
    internal static class TestEnvironment
    {
        [ModuleInitializer]
        internal static void Init()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ixremex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        }
    }

    /// <summary>
    /// IRecEngineCamera.HandleFrame names WPF's BitmapSource and Decision names SolidColorBrush, so
    /// loading BaslerCamera or storing a Decision needs PresentationCore, which does not run here:
    /// where it cannot be found, an empty assembly of that name with those two empty classes answers
    /// for it. No test makes a bitmap or a brush.
    /// </summary>
    internal static class WpfTypeNames
    {
        // Built once: tests in parallel collections may ask for it at the same time.
        private static readonly Lazy<string> EmptyPresentationCore = new(() =>
        {
            var assembly = new PersistedAssemblyBuilder(new AssemblyName("PresentationCore"), typeof(object).Assembly);
            var module = assembly.DefineDynamicModule("PresentationCore");
            module.DefineType("System.Windows.Media.Imaging.BitmapSource", TypeAttributes.Public).CreateType();
            module.DefineType("System.Windows.Media.SolidColorBrush", TypeAttributes.Public).CreateType();
            var path = Path.Combine(Path.GetTempPath(), "ixremex-wpf-" + Guid.NewGuid().ToString("N") + ".dll");
            assembly.Save(path);
            return path;
        });

        [ModuleInitializer]
        internal static void Init() => AssemblyLoadContext.Default.Resolving += (context, name) =>
            name.Name == "PresentationCore" ? context.LoadFromAssemblyPath(EmptyPresentationCore.Value) : null;
    }
}
