using System.Text.Json;
using System.Xml;

namespace Highway.Common.Reports.Templates;

/// <summary>
/// The base class for classes that implement the text and render formatters.
/// </summary>
/// <param name="reportName">The name of the report the template provides text renderings for.</param>
public class TemplateBase(string reportName) : IReportTemplate
{
    /// <summary>
    /// The name of the report the template provides text renderings for.
    /// </summary>
    private readonly string reportName = reportName;

    /// <inheritdoc/>
    public virtual string RenderText() => $"No text template implemented for {reportName} report";

    /// <inheritdoc/>
    public virtual XmlDocument RenderXml() =>
        new XmlDocument
        {
            InnerXml = $"<error>No XML template implemented for {reportName} report</error>"
        };

    /// <inheritdoc/>
    public virtual JsonDocument RenderJson() => JsonDocument.Parse(
        $$$"""
        {
          "error": "No JSON template implemented for {{{reportName}}} report"
        }
        """
    );

    /// <inheritdoc/>
    public virtual string RenderHtml() => $"<p>No HTML template implemented for {reportName} report</p>";
}
