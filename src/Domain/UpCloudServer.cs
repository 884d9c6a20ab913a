using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// One server of the account, as the platform last showed it.
/// </summary>
/// <param name="Id">The server's identity at the platform.</param>
/// <param name="Hostname">The server's host name.</param>
/// <param name="State">Where the server stands in its lifecycle.</param>
/// <param name="Plan">The name of the plan it runs on.</param>
/// <param name="Zone">The zone it stands in.</param>
/// <param name="CoreNumber">How many cores it has, or nothing where the platform did not say.</param>
/// <param name="MemoryMebibytes">How much memory it has, in mebibytes, or nothing where the platform did not say.</param>
/// <param name="StorageGibibytes">How big its disks are together, in gibibytes, or nothing where it has none.</param>
/// <param name="Ipv4Address">Its first public IPv4 address, if any.</param>
/// <param name="Ipv6Address">Its first public IPv6 address, if any.</param>
/// <param name="Labels">The marks filed with it.</param>
public sealed record UpCloudServer(
    Guid Id,
    string Hostname,
    UpCloudServerState State,
    string Plan,
    string Zone,
    int? CoreNumber,
    long? MemoryMebibytes,
    long? StorageGibibytes,
    string? Ipv4Address,
    string? Ipv6Address,
    IReadOnlyList<UpCloudLabel> Labels)
{
    /// <summary>The console access the platform shows for it.</summary>
    public UpCloudRemoteAccess? RemoteAccess { get; init; }

    /// <summary>The ids of its disks, or nothing where one of them could not be read.</summary>
    public IReadOnlyList<Guid>? DiskIds { get; init; }

    /// <summary>The value the panel stores: the server's id.</summary>
    public string Reference => UpCloudReferences.Format(Id);

    /// <summary>Whether no change is in flight: only a started or a stopped server is settled.</summary>
    public bool IsSettled => State is UpCloudServerState.Started or UpCloudServerState.Stopped;
}
