using Highway.Updater;
using Microsoft.Extensions.Configuration;

namespace Highway.Desktop;

/// <summary>
/// The update server's address: "Updater:BaseUrl" of appsettings.json, which the environment
/// variable Updater__BaseUrl overrides.
/// </summary>
public class UpdaterSettings(IConfiguration configuration) : IUpdaterSettings
{
    public Uri BaseUrl => new(configuration["Updater:BaseUrl"] ?? throw new InvalidOperationException("Updater:BaseUrl is not set."));
}
