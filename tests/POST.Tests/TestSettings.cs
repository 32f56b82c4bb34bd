using System.Runtime.CompilerServices;

namespace POST.Tests;

static class TestSettings
{
    /// <summary>Every test run keeps its settings in a file of its own.</summary>
    [ModuleInitializer]
    internal static void UseTemporaryFile() =>
        Environment.SetEnvironmentVariable("POST_SETTINGS", Path.Combine(Path.GetTempPath(), $"post-tests-{Guid.NewGuid():N}.json"));

    /// <summary>Reads the settings file again, as the app does when it starts anew.</summary>
    public static void Restart() => Plugin.Settings.CrossSettings.FilePath = Plugin.Settings.CrossSettings.FilePath;
}
