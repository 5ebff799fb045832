namespace Highway.Common.Reports.Templates;

/// <summary>
/// A default template provider for reports with no specialized formatters installed.
/// </summary>
/// <param name="missingReportType">The report type missing a template.</param>
public class DefaultTemplate(ReportType missingReportType) : TemplateBase(missingReportType.ToString());
