using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs when the test assembly loads, before any test: the suite's settings file and projects
    /// (LocalApplicationData, which follows XDG_DATA_HOME under Mono) go to a folder of this run,
    /// never into the user's own ~/.local/share.
    /// </summary>
    internal static class TestSetup
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N")));
        }
    }
}

namespace System.Runtime.CompilerServices
{
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
