namespace Highway.Desktop.Pages
{
    /// <summary>
    /// Represents a key-value item in the report detail, like a DNS suffix and its value
    /// </summary>
    public record InterfaceDetailRow(string DetailItem, string Content);

    /// <summary>
    /// Represents a complete Network adapter and its lists of <see cref="InterfaceDetailRow"/>s that are viewable
    /// in the style of `ipconfig /all`
    /// </summary>
    public record IpConfigReport(string NetworkName, InterfaceDetailRow[] ReportItems);
}
