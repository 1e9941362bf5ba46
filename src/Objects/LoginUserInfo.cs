using System.Xml.Serialization;

namespace AlreBex.Objects;

/// <summary>
/// A user of a site's catalogue: an author ("Dictant") or a recipient ("Secretaire").
/// </summary>
public class LoginUserInfo
{
    public string LoginName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;

    /// <summary>
    /// Sorts by shown name, then login.
    /// </summary>
    public string ToOrderingString() => $"{DisplayName} {LoginName}".Trim().ToLowerInvariant();

    /// <summary>
    /// The login without its domain (DOMAINE\nom or nom@domaine give nom).
    /// </summary>
    public string LoginNameCleaned()
    {
        var login = LoginName.Split('\\').Last();
        var at = login.IndexOf('@');
        return (at >= 0 ? login[..at] : login).Trim();
    }

    public override string ToString() => string.IsNullOrEmpty(DisplayName) ? LoginName : DisplayName;
}

/// <summary>
/// A type of work of a site; its name is also the topic (dictionary) of a dictation.
/// </summary>
public class Worktype
{
    public string Nom { get; set; } = string.Empty;

    public override string ToString() => Nom;
}

/// <summary>
/// A site's configuration (.vpconf file or QR code): an XML document whose elements carry the
/// names of these properties.
/// </summary>
public class Catalogue
{
    public Configuration.CatalogueConfiguration? Configuration { get; set; }

    [XmlArrayItem("LoginUserInfo")]
    public List<LoginUserInfo>? LoginUserInfos { get; set; }

    [XmlArrayItem("Worktype")]
    public List<Worktype>? Worktypes { get; set; }

    /// <summary>
    /// Reads the XML of a configuration; text that is not one throws.
    /// </summary>
    public static Catalogue Parse(string xml)
    {
        using var reader = new StringReader(xml);
        return new XmlSerializer(typeof(Catalogue)).Deserialize(reader) as Catalogue
            ?? throw new InvalidDataException("Configuration vide");
    }
}

/// <summary>
/// The application's own settings, kept in settings.json.
/// </summary>
public class Settings
{
    public bool DebugMode { get; set; }
}
