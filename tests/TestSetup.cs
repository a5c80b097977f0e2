using System;
using System.IO;
using System.Runtime.CompilerServices;

static class TestSetup
{
    /// <summary>
    /// Every test run saves into a fresh folder of its own, never into the user's data.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryDataFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "noisetool-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
    }
}
