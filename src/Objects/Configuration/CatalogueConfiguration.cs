namespace AlreBex.Objects.Configuration;

/// <summary>
/// The server part of a site's configuration. Flags are the text "true" or "false".
/// </summary>
public class CatalogueConfiguration
{
    public string? TypeOfDelivery { get; set; }
    public string? SystemGuid { get; set; }
    public string? ServerName { get; set; }
    public string? CanEditServerName { get; set; }
    public string? CanEditServerProperties { get; set; }
    public string? ShowServerProperties { get; set; }
}
