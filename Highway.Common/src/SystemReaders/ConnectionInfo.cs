using System.Net.NetworkInformation;


namespace Highway.Common.SystemReaders;

/// <summary>
/// Bundles together the results of the .NET <see cref="NetworkInterface"/> 
/// values and tests for wireless connectivity status. 
/// </summary>
/// <param name="InterfaceId">String returned by <see cref="NetworkInterface.Id"/></param>
/// <param name="RadioOn">Returned by <i>WiFiScanner.TryGetIsRadioEnabled(Guid, out RadioDevice)</i></param>
/// <param name="Connected">True when connected to a SSID, false otherwise.</param>
/// <param name="ConnectedProfileName">Empty when <i>Connected</i> is false, otherwise populated from underlying computed value.</param>
public record ConnectionInfo(string InterfaceId,
                             bool RadioOn,
                             bool Connected,
                             string ConnectedProfileName);
