namespace Highway.Updater;

/// <summary> JSON body <c>{"version":"1.2.3"}</c> exchanged with the update server. </summary>
internal record VersionMessage(string? Version);
