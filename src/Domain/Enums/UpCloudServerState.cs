namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

/// <summary>
/// A server's UpCloud state word; an unknown word arrives as <see cref="Unknown"/>.
/// </summary>
public enum UpCloudServerState
{
    /// <summary>
    /// Zero, so a default value reads as Unknown rather than as a real state.
    /// </summary>
    Unknown = 0,
    Started = 1,
    Stopped = 2,
    Maintenance = 3,
    Error = 4
}
