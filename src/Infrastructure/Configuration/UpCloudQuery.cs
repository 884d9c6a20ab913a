namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;

/// <summary>
/// Query strings, words and defaults with a fixed meaning in this link (one named
/// definition, never the raw word at two sites).
/// </summary>
internal static class UpCloudQuery
{
    /// <summary>The label query parameter.</summary>
    public const string Label = "label";

    /// <summary>The page-size query parameter.</summary>
    public const string Limit = "limit";

    /// <summary>The page-offset query parameter.</summary>
    public const string Offset = "offset";

    /// <summary>The delete-storages parameter.</summary>
    public const string Storages = "storages";

    /// <summary>The backups parameter.</summary>
    public const string Backups = "backups";

    /// <summary>The word for a requested affirmative.</summary>
    public const string Yes = "1";

    /// <summary>The backup rule that deletes backups.</summary>
    public const string DeleteBackups = "delete";

    /// <summary>The graceful stop type.</summary>
    public const string SoftStop = "soft";

    /// <summary>The power-cut stop type.</summary>
    public const string HardStop = "hard";

    /// <summary>The graceful stop's destroy-on-timeout action.</summary>
    public const string DestroyOnTimeout = "destroy";

    /// <summary>The clone storage action (a rebuild from a template's disk).</summary>
    public const string Clone = "clone";

    /// <summary>The word for "none".</summary>
    public const string NoDelivery = "none";

    /// <summary>The word for yes.</summary>
    public const string YesWord = "yes";

    /// <summary>The remote-access type.</summary>
    public const string Vnc = "vnc";

    /// <summary>The word for no.</summary>
    public const string NoWord = "no";

    /// <summary>The stock account login.</summary>
    public const string RootUser = "root";

    /// <summary>A storage's template type.</summary>
    public const string TemplateType = "template";

    /// <summary>A storage's online state word.</summary>
    public const string Online = "online";

    /// <summary>The cloud-init word.</summary>
    public const string CloudInit = "cloud-init";

    /// <summary>A public address access type.</summary>
    public const string PublicAccess = "public";

    /// <summary>An IPv4 address family word.</summary>
    public const string Ipv4 = "IPv4";

    /// <summary>An IPv6 address family word.</summary>
    public const string Ipv6 = "IPv6";

    /// <summary>A disk storage type.</summary>
    public const string Disk = "disk";
}
