/*
 * Gives each UpCloud call the plugin makes one fixed descriptive phrase as a string constant,
 * grouped into reads and writes, so the phrases are defined once here instead of being typed as
 * raw words.
 */
namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;

/// <summary>
/// The UpCloud operations the plugin performs, in one place.
/// </summary>
internal static class UpCloudOperations
{
    // Reads.
    public const string GetServer = "get server";
    public const string ListServers = "list servers";
    public const string ListPlans = "list plans";
    public const string ListZones = "list zones";
    public const string ListTemplates = "list templates";
    public const string GetAccount = "get account";

    // Writes.
    public const string CreateServer = "create server";
    public const string StartServer = "start server";
    /// <summary>
    /// Only one phrase exists for stopping; the soft and hard stop types have no separate names
    /// here.
    /// </summary>
    public const string StopServer = "stop server";
    public const string RestartServer = "restart server";
    public const string ChangePlan = "change plan";
    public const string EnableRemoteAccess = "enable remote access";
    public const string RebuildServer = "rebuild server";
    public const string DeleteServer = "delete server";
}
