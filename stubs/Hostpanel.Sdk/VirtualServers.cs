// Stands in for the hosting panel's plugin SDK (Hostpanel.Sdk), which no registry serves.
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;

namespace Hostpanel.Sdk.Plugins.VirtualServers;

public sealed record VirtualServerCreateContext(
    PanelServerConnection Server,
    PanelService Service,
    string Name,
    PanelPackage Plan,
    string? ImageId,
    string? SshPublicKey,
    string? LocationId,
    IReadOnlyDictionary<string, string>? ProductOptions);

public sealed record VirtualServerRebuildContext(
    PanelServerConnection Server, PanelService Service, string? ImageId, string? SshPublicKey);

public sealed record VirtualServerCatalogContext(PanelServerConnection Server);

/// <summary>A created server as the panel records it.</summary>
public sealed record VirtualServerInstance(string Reference, string? Ipv4Address, string? Ipv6Address, string? RootPassword)
{
    public bool SshKeyOnly { get; init; }

    public bool PasswordUnknown { get; init; }
}

public sealed record VirtualServerRootPassword(string? Password)
{
    public bool SshKeyOnly { get; init; }
}

public sealed record VirtualServerConsole(string Host, int Port, string Password);

public sealed record VirtualServerUsage(string State, int? Cores, long? MemoryBytes, long? DiskBytes, DateTimeOffset SampledAt);

public sealed record VirtualServerImage(string Id, string Name);

public sealed record VirtualServerPlan(string Name, int Cores, long MemoryBytes, long DiskBytes);

public sealed record VirtualServerLocation(string Id);

public interface IVirtualServerListPlugin
{
    Task<PanelAccountListResult> ListServersAsync(PanelListAccountsContext context, CancellationToken ct);
}

public interface IVirtualServerLocationPlugin
{
    Task<ValueResult<IReadOnlyList<VirtualServerLocation>, Enums.PanelRefusalReason>> ListLocationsAsync(
        VirtualServerCatalogContext context, CancellationToken ct);
}

public interface IVirtualServerPowerOffPlugin
{
    Task<PanelActionResult> PowerOffServerAsync(PanelAccountContext context, CancellationToken ct);
}
