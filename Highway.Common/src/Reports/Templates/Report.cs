namespace Highway.Common.Reports.Templates;

/// <summary>
/// Factory methods for assorted <see cref="TemplateBase"/> formatters.
/// </summary>
public static class Report
{
    /// <summary>
    /// Provides a default template that cannot be specialized for any given report.
    /// </summary>
    /// <param name="missingReportType">The report type assigned to the template.</param>
    /// <returns>A default report template formatter.</returns>
    public static TemplateBase Default(ReportType missingReportType) =>
        new DefaultTemplate(missingReportType);

    /// <summary>
    /// Provides a template to report an error.
    /// </summary>
    /// <param name="errorMessage">The error text to display.</param>
    /// <returns>A report template formatter that displays the error.</returns>
    public static TemplateBase FromError(string errorMessage) => new ErrorTemplate(errorMessage);
}
