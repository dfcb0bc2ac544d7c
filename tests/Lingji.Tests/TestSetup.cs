/*
 * A module initializer moves HOME and the XDG config and data folders into a new temp folder
 * before any test runs. Parallel runs are off because the test classes share singletons and that
 * folder.
 */
using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestSetup
{
    // 在任何存储首次使用前，把用户目录指向临时文件夹
    [ModuleInitializer]
    internal static void PointUserFoldersAtTemp()
    {
        // The N format gives 32 hex digits without hyphens, so each run gets its own folder.
        var root = Path.Combine(Path.GetTempPath(), "lingji-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("HOME", root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
    }
}
