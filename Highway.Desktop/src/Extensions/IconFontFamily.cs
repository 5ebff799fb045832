/*
 * Offers two icon font choices as private nested records, each giving its font name through
 * ToString.
 */
namespace Highway.Desktop.Extensions;

public record IconFontFamily
{
    private record _FAIcons : IconFontFamily
    {
        public override string ToString() => "SymbolThemeFontFamily";
    }

    private record _FluentIcons : IconFontFamily
    {
        public override string ToString() => "FluentIcons";
    }

    /// <summary>
    /// Each access makes a new instance, but these field-less records still compare equal to others
    /// of the same nested type.
    /// </summary>
    public static IconFontFamily FAIcons => new _FAIcons();
    public static IconFontFamily FluentIcons => new _FluentIcons();
}
