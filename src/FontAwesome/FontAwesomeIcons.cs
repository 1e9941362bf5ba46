namespace FontAwesome;

/// <summary>
/// Glyphs of the Font Awesome font (alias FAS).
/// </summary>
public static class FontAwesomeIcons
{
    public const string Barcode = "\uf02a";
}
