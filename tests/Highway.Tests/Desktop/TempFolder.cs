namespace Highway.Tests.Desktop;

/// <summary>
/// Points the temp folder (TMPDIR, which Path.GetTempPath reads on each call) at a fresh folder
/// until disposed. Tests that use it, or the update server's fixed port, share one collection.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public const string Collection = "Temp folder and update server";

    private readonly string? _saved = Environment.GetEnvironmentVariable("TMPDIR");

    public string Path { get; } = Directory.CreateTempSubdirectory("highway-tests-").FullName;

    public TempFolder() => Environment.SetEnvironmentVariable("TMPDIR", Path);

    /// <summary>
    /// Runs on its own, after the other tests: TMPDIR and the window's static handlers are the whole process's.
    /// </summary>
    [CollectionDefinition(Collection, DisableParallelization = true)]
    public class Definition;

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("TMPDIR", _saved);
        Directory.Delete(Path, true);
    }
}
