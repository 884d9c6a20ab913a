using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.Store;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.UpCloud.Application;
using UpCloudApi;

namespace UpCloud.Tests;

/// <summary>One UpCloud stand-in for the tests of a class.</summary>
public sealed class StandIn : IAsyncLifetime
{
    public UpCloudApiStandIn UpCloud { get; private set; } = null!;

    public async Task InitializeAsync() => UpCloud = await UpCloudApiStandIn.StartAsync();

    public async Task DisposeAsync() => await UpCloud.DisposeAsync();
}

/// <summary>The panel's side: the provider joined as the panel joins it, and its records of services.</summary>
internal sealed class Panel
{
    public const string Key = "ssh-ed25519 AAAAC3NzaC1lZDI1NTE5AAAAIPanelTestKey test@panel";
    public const string Plain = UpCloudApiStandIn.PlainTemplate;

    private static int _lastService;

    public Panel(StandIn standIn, string token = UpCloudApiStandIn.DefaultToken, bool useSsl = true)
    {
        Server = new PanelServerConnection("api.upcloud.com", null, useSsl, token, null, null);
        IConfiguration configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["zone"] = "fi-hel1" }).Build();
        Provider = new UpCloudProvisioningProvider(
            configuration, NullLogger<UpCloudProvisioningProvider>.Instance, standIn.UpCloud.Transport, Store);
    }

    public PanelServerConnection Server { get; }

    public InMemoryPluginStore Store { get; } = new();

    public UpCloudProvisioningProvider Provider { get; }

    public static PanelService NewService() => new(Interlocked.Increment(ref _lastService), null);

    public Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> CreateAsync(
        PanelService service, string plan = "1xCPU-1GB", string? image = Plain, string? key = null, string name = "web",
        string? location = null)
        => Provider.CreateServerAsync(new(Server, service, name, new PanelPackage(plan), image, key, location, null), default);

    /// <summary>A new service with a started server of the 1xCPU-1GB plan.</summary>
    public async Task<PanelService> NewServerAsync(string? key = null)
    {
        PanelService service = NewService();
        var created = await CreateAsync(service, key: key);
        return service with { ProvisioningRef = created.Value!.Reference };
    }

    public PanelAccountContext On(PanelService service) => new(Server, service);

    public Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> RebuildAsync(PanelService service)
        => Provider.RebuildServerAsync(new(Server, service, Plain, Key), default);

    public Task<ValueResult<VirtualServerUsage, PanelRefusalReason>> UsageAsync(PanelService service)
        => Provider.GetServerUsageAsync(On(service), default);
}
