/*
 * Builds a staged text report of connectivity checks, where each stage is shown only if the
 * previous one passed: local network, then internet access, then email and optional web filtering.
 * Each section lists details and resolution steps as indented "- " bullets.
 */
using Highway.Common.NetworkState;
using Highway.Common.Reports.Templates;
using Highway.Common.Utilities;

namespace Highway.Common.Reports;

/// <summary>
/// A formatter class that generates a report of the WAN connectivity state.
/// </summary>
/// <param name="checkResult">The connectivity check used to render the report.</param>
public class WanReport(ConnectivityCheckResult checkResult) : TemplateBase("Wan")
{
    private readonly ConnectivityCheckResult check = checkResult;

    /// <summary>
    /// The "Details" and "Resolution" headings appear only when their arrays are non-empty, and
    /// StripBlankLines collapses the empty lines otherwise left behind.
    /// </summary>
    private string PrintSection(string sectionName, TestResult result) =>
        StringReps.StripBlankLines(
            $"""
             {sectionName}:
             {(result.Details.Length != 0 ? "    Details" : "")}
             {StringReps.Indent(StringReps.Print(result.Details, PrintDirection.Down, "", ',', "- "), 8)}
             {(result.Resolution.Length != 0 ? "    Resolution" : "")}
             {StringReps.Indent(StringReps.Print(result.Resolution, PrintDirection.Down, "", ',', "- "), 8)}
             """);

    /// <inheritdoc/>
    public override string RenderText()
    {
        string lanSection = PrintSection("Local network", check.LanStatus.Details);

        // With no LAN connection, the later checks are not reported.
        if (!check.LanConnected)
        {
            return lanSection;
        }

        string wanSection = lanSection + "\r\n" + PrintSection("Internet access", check.WanStatus.Details(check));

        // When offline, email and filtering results are omitted.
        if (check.Offline)
        {
            return wanSection;
        }

        // Web filtering appears only when a filter was detected or web ports are blocked.
        return $"""
                {wanSection}
                {PrintSection("Email services", check.EmailStatus.Details(check))}
                {(check.HasWebFilter || check.WebPortsBlocked ? PrintSection("Web filtering", check.FilterStatus.Details(check)) : "")}
                """;
    }
}
