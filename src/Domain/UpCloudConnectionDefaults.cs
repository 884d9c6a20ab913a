namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>Where UpCloud lives, for when a server sets neither host nor port.</summary>
public static class UpCloudConnectionDefaults
{
    /// <summary>The default API host.</summary>
    public const string Host = "api.upcloud.com";

    /// <summary>The default API port.</summary>
    public const int Port = 443;
}
