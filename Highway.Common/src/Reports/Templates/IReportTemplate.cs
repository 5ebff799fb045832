/*
 * Renders one report as plain text, an XML document, a JSON document or HTML.
 */
namespace Highway.Common.Reports.Templates;

using System.Text.Json;
using System.Xml;

public interface IReportTemplate
{
    string RenderText();
    XmlDocument RenderXml();
    JsonDocument RenderJson();
    string RenderHtml();
}
