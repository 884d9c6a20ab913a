/*
 * Routes panel account requests for UpCloud cloud servers to three operation objects, covering
 * power actions, lifecycle changes and reads. Each public method hands the request's server
 * connection to OnAccountAsync. If an UpCloudEndpoint can be built from that connection,
 * OnAccountAsync creates a new API client for that single call and passes it to the operation.
 * Otherwise it returns a fixed refusal or failure result without calling the operation. All three
 * operation objects share one UpCloudMarkStore over the scoped plugin store, and the reads object
 * and each API client share one TimeProvider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.Store;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Renrelia.Hostpanel.Plugins.UpCloud.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Application;

/// <summary>
///     Panel account management for UpCloud cloud servers.
///     The operation families live in their own operation classes.
/// </summary>
public sealed class UpCloudProvisioningProvider : ProvisioningProviderBase, IVirtualServerListPlugin,
    IVirtualServerLocationPlugin, IVirtualServerPowerOffPlugin
{
    /// <summary>
    ///     Stable panel plugin identifier.
    /// </summary>
    public const string PluginId = "upcloud";

    /// <summary>
    /// Handles create, terminate, rebuild, plan change and root password reset, which are the
    /// requests that are not power actions or reads.
    /// </summary>
    private readonly UpCloudLifecycleOperations _lifecycle;
    private readonly UpCloudPowerOperations _power;

    /// <summary>
    /// Serves console sessions, usage, catalog lists, the connection test and the server list.
    /// </summary>
    private readonly UpCloudReadOperations _reads;
    /// <summary>
    /// Kept instead of a ready-made client because OnAccountAsync calls CreateClient once for every
    /// request.
    /// </summary>
    private readonly IPanelTransport _transport;
    /// <summary>
    /// The same instance goes to the reads object and to every API client, so replacing it through
    /// the internal constructor changes the clock both of them see.
    /// </summary>
    private readonly TimeProvider _time;

    /// <param name="configuration">Panel configuration for the <c>zone</c> setting.</param>
    /// <param name="logger">Plugin logger.</param>
    /// <param name="transport">SDK-owned outbound transport.</param>
    /// <param name="store">Scoped panel plugin store for mutation lock marks.</param>
    public UpCloudProvisioningProvider(
        IConfiguration configuration,
        ILogger<UpCloudProvisioningProvider> logger,
        IPanelTransport transport,
        IPluginStore store) : this(configuration, logger, transport, store, TimeProvider.System)
    {
    }

    /// <summary>
    /// The public constructor delegates here with TimeProvider.System, so this overload exists to
    /// inject a different clock.
    /// </summary>
    internal UpCloudProvisioningProvider(
        IConfiguration configuration,
        ILogger<UpCloudProvisioningProvider> logger,
        IPanelTransport transport,
        IPluginStore store,
        TimeProvider time) : base(PluginId, configuration, logger)
    {
        _transport = transport;
        _time = time;
        // One mark store is built here and handed to all three operation objects, so they all work
        // against the same wrapped plugin store.
        var marks = new UpCloudMarkStore(store);
        _power = new UpCloudPowerOperations(logger, marks);
        _lifecycle = new UpCloudLifecycleOperations(logger, marks);
        _reads = new UpCloudReadOperations(time, marks);
    }

    public Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> CreateServerAsync(
        VirtualServerCreateContext context, CancellationToken ct)
    {
        // The zone setting is read from configuration on every create call rather than being
        // cached at construction.
        return OnAccountAsync(context.Server, Denied<VirtualServerInstance>(), api =>
            _lifecycle.CreateAsync(api, context, GetConfig(UpCloudConfigKeys.Zone), ct));
    }

    public Task<PanelActionResult> StartServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        // Start, stop, power off, reboot, suspend and unsuspend all pass only context.Service to
        // the power operations and refuse with Denied when no endpoint can be built.
        return OnAccountAsync(context.Server, DeniedAction(), api => _power.StartAsync(api, context.Service, ct));
    }

    public Task<PanelActionResult> StopServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, DeniedAction(), api => _power.StopAsync(api, context.Service, ct));
    }

    public Task<PanelActionResult> PowerOffServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, DeniedAction(), api => _power.PowerOffAsync(api, context.Service, ct));
    }

    public Task<PanelActionResult> RebootServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, DeniedAction(), api => _power.RebootAsync(api, context.Service, ct));
    }

    public Task<PanelActionResult> SuspendServerAsync(PanelSuspendContext context, CancellationToken ct)
    {
        // Only the Service from the suspend context is forwarded, the same as for the plain
        // account actions.
        return OnAccountAsync(context.Server, DeniedAction(), api => _power.SuspendAsync(api, context.Service, ct));
    }

    public Task<PanelActionResult> UnsuspendServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, DeniedAction(), api => _power.UnsuspendAsync(api, context.Service, ct));
    }

    public Task<PanelActionResult> TerminateServerAsync(PanelTerminateContext context, CancellationToken ct)
    {
        // Termination goes to the lifecycle operations, not the power operations, even though it
        // receives only the Service.
        return OnAccountAsync(context.Server, DeniedAction(), api => _lifecycle.TerminateAsync(api, context.Service, ct));
    }

    public Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> RebuildServerAsync(
        VirtualServerRebuildContext context, CancellationToken ct)
    {
        // The full rebuild context is forwarded, unlike the power actions, which forward only the
        // Service.
        return OnAccountAsync(context.Server, Denied<VirtualServerRootPassword>(), api =>
            _lifecycle.RebuildAsync(api, context, ct));
    }

    public Task<PanelActionResult> ChangePlanAsync(PanelChangePackageContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, DeniedAction(), api =>
            _lifecycle.ChangePlanAsync(api, context, ct));
    }

    public Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> ResetRootPasswordAsync(
        PanelChangePasswordContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<VirtualServerRootPassword>(), api =>
            _lifecycle.ResetRootPasswordAsync(api, context, ct));
    }

    public Task<ValueResult<VirtualServerConsole, PanelRefusalReason>> CreateConsoleSessionAsync(
        PanelAccountContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<VirtualServerConsole>(), api =>
            _reads.ConsoleAsync(api, context.Service, ct));
    }

    public Task<ValueResult<VirtualServerUsage, PanelRefusalReason>> GetServerUsageAsync(
        PanelAccountContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<VirtualServerUsage>(), api =>
            _reads.UsageAsync(api, context.Service, ct));
    }

    public Task<ValueResult<IReadOnlyList<VirtualServerImage>, PanelRefusalReason>> ListImagesAsync(
        VirtualServerCatalogContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<IReadOnlyList<VirtualServerImage>>(), api =>
            _reads.ListImagesAsync(api, ct));
    }

    public Task<ValueResult<IReadOnlyList<VirtualServerPlan>, PanelRefusalReason>> ListPlansAsync(
        VirtualServerCatalogContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<IReadOnlyList<VirtualServerPlan>>(), api =>
            _reads.ListPlansAsync(api, ct));
    }

    public Task<ValueResult<IReadOnlyList<VirtualServerLocation>, PanelRefusalReason>> ListLocationsAsync(
        VirtualServerCatalogContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<IReadOnlyList<VirtualServerLocation>>(), api =>
            _reads.ListLocationsAsync(api, ct));
    }

    public Task<PanelConnectionTestResult> TestServerConnectionAsync(
        PanelTestConnectionContext context, CancellationToken ct)
    {
        // An endpoint that cannot be built is reported as InvalidCredentials here, whereas every
        // other request reports a Denied refusal.
        return OnAccountAsync(context.Server,
            PanelConnectionTestResult.Failed(PanelConnectionOutcome.InvalidCredentials),
            api => _reads.TestConnectionAsync(api, ct));
    }

    public Task<PanelAccountListResult> ListServersAsync(PanelListAccountsContext context, CancellationToken ct)
    {
        // The request's Cursor is passed through unchanged to the read operations.
        return OnAccountAsync(context.Server, PanelAccountListResult.Refused(PanelRefusalReason.Denied),
            api => _reads.ListServersAsync(api, context.Cursor, ct));
    }

    /// <summary>
    /// Shared refusal for every action that returns a PanelActionResult.
    /// </summary>
    private static PanelActionResult DeniedAction()
    {
        return PanelActionResult.Refused(PanelRefusalReason.Denied);
    }

    /// <summary>
    /// Typed Denied refusal for value-returning requests. The class constraint matches the result
    /// types used in this class, which are all reference types or lists.
    /// </summary>
    private static ValueResult<T, PanelRefusalReason> Denied<T>() where T : class
    {
        return ValueResult<T, PanelRefusalReason>.Refused(PanelRefusalReason.Denied);
    }

    /// <summary>
    /// unusable is built by the caller before the endpoint check, so it is constructed even when
    /// run is used instead. Each call gets its own UpCloudApiClient, made from a fresh transport
    /// client, the endpoint, the shared clock, the logger and UpCloudLimits.Default.
    /// </summary>
    private Task<TResult> OnAccountAsync<TResult>(
        PanelServerConnection server, TResult unusable,
        Func<IUpCloudApi, Task<TResult>> run)
    {
        // A null result means the server connection cannot be used. In that case neither the
        // transport client nor the API client is created.
        var endpoint = UpCloudEndpoint.TryCreate(server);
        if (endpoint is not null)
            return run(new UpCloudApiClient(_transport.CreateClient(), endpoint, _time, Logger,
                UpCloudLimits.Default));
        // Returned as an already completed task, so the caller awaits it as normal even though no
        // API work was done.
        return Task.FromResult(unusable);
    }
}
