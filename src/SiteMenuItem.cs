/*
 * Menu item that carries a site and exposes whether it is active.
 */
namespace AlreBex;

public class SiteMenuItem : MenuItem
{
    public required AlreBex.Objects.Site Tag { get; set; }

    public bool IsActive
    {
        get
        {
            // Read from the tag on each access rather than stored separately.
            return Tag.IsActive;
        }
    }
}
