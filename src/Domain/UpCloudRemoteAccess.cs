using System.Net;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The console access of a server, as the platform shows it.
/// </summary>
/// <param name="Enabled">Whether remote access is turned on.</param>
/// <param name="Vnc">Whether it is VNC, the only kind the panel's console speaks.</param>
/// <param name="Host">Where the console listens.</param>
/// <param name="Port">The port it listens on, or 0 where none was given.</param>
/// <param name="Password">The console password, or nothing where none was shown.</param>
public sealed record UpCloudRemoteAccess(bool Enabled, bool Vnc, string Host, int Port, string? Password)
{
    /// <summary>Whether a console can be opened: enabled VNC with a host and a usable port.</summary>
    public bool IsReady => Enabled && Vnc && !string.IsNullOrWhiteSpace(Host) && Port is > 0 and <= IPEndPoint.MaxPort;

    /// <inheritdoc />
    public override string ToString() =>
        $"UpCloudRemoteAccess {{ Enabled = {Enabled}, Vnc = {Vnc}, Host = {Host}, Port = {Port}, Password = *** }}";
}
