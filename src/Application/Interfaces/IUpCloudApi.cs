using Renrelia.Hostpanel.Plugins.UpCloud.Domain;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Application.Interfaces;

/// <summary>
/// The slice of the UpCloud API the plugin drives, hosting-shaped: every call returns a
/// <see cref="UpCloudResult{T}"/> instead of throwing.
/// </summary>
public interface IUpCloudApi
{
    // Reads.

    Task<UpCloudResult<UpCloudServer>> GetServerAsync(Guid id, CancellationToken ct);

    /// <summary>The servers a hosting service owns.</summary>
    Task<UpCloudResult<IReadOnlyList<UpCloudServer>>> FindServersOfServiceAsync(int serviceId, CancellationToken ct);

    /// <summary>The account's own servers, one <paramref name="offset"/> page at a time.</summary>
    Task<UpCloudResult<UpCloudPage<UpCloudServer>>> ListServersAsync(int offset, CancellationToken ct);

    /// <summary>
    /// Returns the full list in one result, unlike ListServersAsync, which takes a page offset.
    /// </summary>
    Task<UpCloudResult<IReadOnlyList<UpCloudPlan>>> ListPlansAsync(CancellationToken ct);

    Task<UpCloudResult<IReadOnlyList<UpCloudTemplate>>> ListTemplatesAsync(CancellationToken ct);

    /// <summary>The zone ids.</summary>
    Task<UpCloudResult<IReadOnlyList<string>>> ListZonesAsync(CancellationToken ct);

    /// <summary>A cheap authenticated round trip, for the module's connection test.</summary>
    Task<UpCloudResult> CheckAccountAsync(CancellationToken ct);

    // Writes.

    Task<UpCloudResult<UpCloudCreatedServer>> CreateServerAsync(UpCloudNewServer server, CancellationToken ct);

    /// <summary>
    /// Failure comes back in the result, not as an exception, so callers check it instead of
    /// catching.
    /// </summary>
    Task<UpCloudResult> StartAsync(Guid id, CancellationToken ct);

    /// <param name="hard">True for a power cut, false for the guest's own shutdown.</param>
    Task<UpCloudResult> StopAsync(Guid id, bool hard, CancellationToken ct);

    /// <summary>
    /// Takes no hard flag: only StopAsync chooses between a power cut and the guest's own shutdown.
    /// </summary>
    Task<UpCloudResult> RestartAsync(Guid id, CancellationToken ct);

    /// <summary>
    /// The plan is passed as a plain string, not as an UpCloudPlan.
    /// </summary>
    Task<UpCloudResult> ChangePlanAsync(Guid id, string plan, CancellationToken ct);

    /// <summary>Enables console access with <paramref name="password"/>; the reply is the console endpoint.</summary>
    Task<UpCloudResult<UpCloudRemoteAccess>> EnableRemoteAccessAsync(Guid id, string password, CancellationToken ct);

    /// <summary>
    /// Takes no separate server id, unlike the other per-server writes.
    /// </summary>
    Task<UpCloudResult> RebuildServerAsync(UpCloudRebuild rebuild, CancellationToken ct);

    /// <summary>Deletes the server with its storages and backups.</summary>
    Task<UpCloudResult> DeleteServerAsync(Guid id, CancellationToken ct);
}
