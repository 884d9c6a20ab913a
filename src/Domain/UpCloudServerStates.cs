using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// Vocabulary words UpCloud uses for a server's lifecycle.
/// </summary>
public static class UpCloudServerStates
{
    /// <summary>
    /// Matching is ordinal and case-sensitive, so these must be exactly the lowercase words UpCloud
    /// sends; any other spelling parses as Unknown.
    /// </summary>
    public const string Started = "started";
    public const string Stopped = "stopped";
    public const string Maintenance = "maintenance";
    public const string Error = "error";

    /// <summary>
    /// Maps UpCloud's state word onto <see cref="UpCloudServerState" />; an absent report or an unrecognised
    /// word is <see cref="UpCloudServerState.Unknown" />.
    /// </summary>
    public static UpCloudServerState Parse(string word) => word switch
    {
        Started => UpCloudServerState.Started,
        Stopped => UpCloudServerState.Stopped,
        Maintenance => UpCloudServerState.Maintenance,
        Error => UpCloudServerState.Error,
        _ => UpCloudServerState.Unknown,
    };
}
