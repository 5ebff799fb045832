namespace Highway.Common.Reports.Templates;

/// <summary>
/// This template represents a error encountered during rendering.
/// </summary>
/// <param name="errorMessage">The error text being displayed.</param>
public class ErrorTemplate(string errorMessage) : TemplateBase("Error")
{
    /// <inheritdoc/>
    public override string RenderText() => "Error: " + errorMessage;
}
