/*
 * Selects among the basic, detailed and WiFi kinds of report.
 */
namespace Highway.Common.Reports.Templates;

public enum ReportType
{
    Basic,
    Detailed,
    WiFi
}
