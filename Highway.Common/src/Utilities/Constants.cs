/*
 * Shared display text for yes/no, on/off, connection and health states; being const, these values
 * are compiled into callers, so changing one needs dependent assemblies rebuilt.
 */
namespace Highway.Common.Utilities;

public class Constants
{
    public const string Yes = "Yes";
    public const string No = "No";
    public const string On = "On";
    public const string Off = "Off";
    public const string Connected = "Connected";
    public const string WifiAvailable = "WiFi connections available";
    public const string Disconnected = "Disconnected";
    public const string NotSpecified = "Not specified";
    public const string Ok = "Ok";
    public const string HasProblems = "Has problems";
}
