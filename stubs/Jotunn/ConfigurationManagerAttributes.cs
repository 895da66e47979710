// Replacement for the settings attributes that Jotunn reads from a config entry's tags (admin-only, display order).
public sealed partial class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
    public int? Order;
}
