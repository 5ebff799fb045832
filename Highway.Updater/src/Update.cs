namespace Highway.Updater;

/// <summary> A downloaded updater executable and the version it installs. </summary>
public record Update(string Path, Version Version);
