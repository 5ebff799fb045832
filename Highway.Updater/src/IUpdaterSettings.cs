/*
 * Declares the settings contract that supplies the update server's base address.
 */
namespace Highway.Updater;

public interface IUpdaterSettings
{
    /// <summary>
    /// UpdateService strips any trailing slash from this before probing the server.
    /// </summary>
    public Uri BaseUrl { get; }
}
