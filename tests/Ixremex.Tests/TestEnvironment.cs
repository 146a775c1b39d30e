using System;
using System.IO;
using System.Runtime.CompilerServices;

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
}
