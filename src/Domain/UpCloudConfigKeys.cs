namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>Config keys the plugin resolves per service.</summary>
public static class UpCloudConfigKeys
{
    /// <summary>The UpCloud zone a new server is created in.</summary>
    public const string Zone = "zone";

    /// <summary>The zone option key.</summary>
    public const string ZoneOption = "zone";
}
