namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;

using Domain;

/// <summary>
///     The fixed upCloud API roots. Every URL is built from these under the fixed
///     https://api.upcloud.com:443 address.
/// </summary>
internal static class UpCloudPaths
{
    /// <summary>The one supported API version.</summary>
    public const string Version = "1.3";

    /// <summary>/1.3/server: the account's servers.</summary>
    public const string Servers = Version + "/server";

    /// <summary>/1.3/plan: the available plans.</summary>
    public const string Plans = Version + "/plan";

    /// <summary>/1.3/zone: the available zones.</summary>
    public const string Zones = Version + "/zone";

    /// <summary>/1.3/storage/template: the available storage templates.</summary>
    public const string Templates = Version + "/storage/template";

    /// <summary>/1.3/account: the account details.</summary>
    public const string Account = Version + "/account";

    /// <summary>
    /// Produces "1.3/server/{id}" with no leading slash; Resolve supplies it. The id text comes
    /// from UpCloudReferences.Format.
    /// </summary>
    public static string Server(Guid id)
    {
        return Servers + "/" + UpCloudReferences.Format(id);
    }

    /// <summary>
    /// Every action path extends Server(id), so all of them share its id formatting.
    /// </summary>
    public static string Start(Guid id)
    {
        return Server(id) + "/start";
    }

    public static string Stop(Guid id)
    {
        return Server(id) + "/stop";
    }

    public static string Restart(Guid id)
    {
        return Server(id) + "/restart";
    }

    public static string Rebuild(Guid id)
    {
        return Server(id) + "/rebuild";
    }
}
