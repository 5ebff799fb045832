/*
 * Collects product metadata from assembly attributes into an immutable snapshot. A custom assembly
 * attribute carries git branch, git hash and a compact build timestamp, parsed when the attribute
 * is built. Read pulls the standard attributes and that custom one from the given assembly, and
 * any absent attribute leaves its values null.
 */
#nullable enable
using System.Globalization;
using System.Reflection;

namespace Highway.Common.Utilities;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class AssemblyBuildInfoAttribute : System.Attribute
{
	public DateTime? BuildTimeStamp { get; }

	public string GitBranch { get; }

	public string GitHash { get; }

	public AssemblyBuildInfoAttribute(string gitBranch, string gitHash, string buildTimeStamp)
	{
		// Only exactly fourteen digits in yyyyMMddHHmmss parse; anything else yields null instead
		// of throwing, and a parsed value has Kind Unspecified.
		BuildTimeStamp = DateTime.TryParseExact(
			s: buildTimeStamp,
			format: "yyyyMMddHHmmss",
			provider: CultureInfo.InvariantCulture,
			style: DateTimeStyles.None,
			result: out var timeStamp
		) ? timeStamp : null;

		GitBranch = gitBranch;
		GitHash = gitHash;
	}
}

public class ProductInfo
{
    private readonly string? _semanticVersion;

    public ProductInfo(
        string? title,
        string? product,
        string? description,
        string? company,
        string? copyright,
        string? informationalVersion,
        string? semanticVersion,
        DateTime? buildTimeStamp,
        string? gitBranch,
        string? gitHash
    )
    {
        Title = title;
        Product = product;
        Description = description;
        Company = company;
        Copyright = copyright;
        InformationalVersion = informationalVersion;
        _semanticVersion = semanticVersion;
        BuildTimeStamp = buildTimeStamp;
        GitBranch = gitBranch;
        GitHash = gitHash;
    }

    public string? Title { get; }

    public string? Product { get; }

    public string? Description { get; }

    public string? Company { get; }

    public string? Copyright { get; }

    public string? GitBranch { get; }

    public string? GitHash { get; }

    public string? InformationalVersion { get; }

    public DateTime? BuildTimeStamp { get; }

    /// <summary>
    /// Parsed on every access; Version.TryParse needs two to four numeric parts, so "1.2.3" gives
    /// 1.2.3 while "1.2.3-beta" or null gives null.
    /// </summary>
    public Version? SemanticVersion =>
        Version.TryParse(_semanticVersion, out Version? version) ? version : null;

    public static ProductInfo Read(Assembly entryAssembly)
    {
        var title = entryAssembly.GetCustomAttribute<AssemblyTitleAttribute>();
        var description = entryAssembly.GetCustomAttribute<AssemblyDescriptionAttribute>();
        var company = entryAssembly.GetCustomAttribute<AssemblyCompanyAttribute>();
        var product = entryAssembly.GetCustomAttribute<AssemblyProductAttribute>();
        var copyright = entryAssembly.GetCustomAttribute<AssemblyCopyrightAttribute>();
        var informationalVersion = entryAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
        // The semantic version comes from the file version attribute, not from the informational
        // version.
        var semanticVersion = entryAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
        // Present only when the build applies AssemblyBuildInfoAttribute; otherwise branch, hash
        // and timestamp are all null.
        var buildInfo = entryAssembly.GetCustomAttribute<AssemblyBuildInfoAttribute>();
        return new ProductInfo(
            title?.Title,
            product?.Product,
            description?.Description,
            company?.Company,
            copyright?.Copyright,
            informationalVersion?.InformationalVersion,
            semanticVersion?.Version,
            buildInfo?.BuildTimeStamp,
            buildInfo?.GitBranch,
            buildInfo?.GitHash
        );
    }
}
