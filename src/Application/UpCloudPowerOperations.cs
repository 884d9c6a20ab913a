using Renrelia.Hostpanel.Plugins.UpCloud.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Application;

/// <summary>
/// The power and suspension operations, each over the same "load the server, require it settled,
/// compare" spine. Everything is idempotent: a lifecycle already at the requested value reports
/// <see cref="PanelActionResult.AlreadyDone"/>, never an error, so a panel operator can press the
/// button twice without consequence.
/// </summary>
/// <remarks>
/// A server stuck in a transition is refused (<see cref="UpCloudServerAccess.RequireSettled"/>)
/// rather than issued over the in-flight operation.
///
/// Suspension is recorded in the marks ledger as `UpCloudMark.Suspended`. Start and reboot refuse
/// while it is set, and `UnsuspendAsync` reads it first so a double-click is `AlreadyDone`.
/// </remarks>
internal sealed class UpCloudPowerOperations
{
    private readonly ILogger _logger;
    private readonly IUpCloudMarks _marks;

    public UpCloudPowerOperations(ILogger logger, IUpCloudMarks marks)
    {
        _logger = logger;
        _marks = marks;
    }

    public async Task<PanelActionResult> StartAsync(IUpCloudApi api, PanelService service, CancellationToken ct)
    {
        var loaded = await UpCloudServerAccess.LoadAsync(api, service, ct);
        // The load failure is mapped straight to a panel result, so the suspension ledger is never
        // consulted for a server that could not be loaded.
        if (loaded.Failure is { } f)
        {
            return UpCloudServerAccess.ActionFor(f);
        }

        // LoadAsync returning no failure is taken to mean Value is present.
        var server = loaded.Value!;

        // A suspended account is powered off and must STAY off: a plain `Stopped` here would be
        // indistinguishable from a client who stopped it themselves, and must not be restartable.
        if (await _marks.IsSetAsync(server.Id, UpCloudMark.Suspended, ct))
        {
            return UpCloudServerAccess.Suspended();
        }

        // An already-running server returns before RequireSettled, so a repeat start never hits
        // the transition refusal.
        if (server.State == UpCloudServerState.Started)
        {
            return PanelActionResult.AlreadyDone();
        }

        UpCloudServerAccess.RequireSettled(server);

        var started = await api.StartAsync(server.Id, ct);
        if (started.Failure is null)
        {
            _logger.LogInformation("UpCloud server of service {ServiceId} powered on.", service.ServiceId);
        }

        return UpCloudServerAccess.ActionFor(started, PanelActionResult.Done());
    }

    public Task<PanelActionResult> StopAsync(IUpCloudApi api, PanelService service, CancellationToken ct)
        => StopServerAsync(api, service, hard: false, ct);

    public Task<PanelActionResult> PowerOffAsync(IUpCloudApi api, PanelService service, CancellationToken ct)
        => StopServerAsync(api, service, hard: true, ct);

    /// <summary>
    /// Reboot issues the platform's restart call directly. A stopped server cannot be restarted;
    /// that is refused outright rather than round-tripping a call expected to fail.
    /// </summary>
    public async Task<PanelActionResult> RebootAsync(IUpCloudApi api, PanelService service, CancellationToken ct)
    {
        var loaded = await UpCloudServerAccess.LoadAsync(api, service, ct);
        if (loaded.Failure is { } f)
        {
            return UpCloudServerAccess.ActionFor(f);
        }

        var server = loaded.Value!;

        // While suspended the server is powered off and it must stay off: a reboot would power it
        // straight back on, silently ending the suspension the operator asked for.
        if (await _marks.IsSetAsync(server.Id, UpCloudMark.Suspended, ct))
        {
            return UpCloudServerAccess.Suspended();
        }

        // Unlike stop, the settled check comes before the state test here. A server in transition
        // is therefore refused by RequireSettled, and only a settled Stopped server gets
        // NotSupported.
        UpCloudServerAccess.RequireSettled(server);

        if (server.State == UpCloudServerState.Stopped)
        {
            return PanelActionResult.Refused(PanelRefusalReason.NotSupported);
        }

        var restarted = await api.RestartAsync(server.Id, ct);
        if (restarted.Failure is null)
        {
            _logger.LogInformation("UpCloud server of service {ServiceId} rebooted.", service.ServiceId);
        }

        return UpCloudServerAccess.ActionFor(restarted, PanelActionResult.Done());
    }

    /// <summary>
    /// Suspension stops the server and records the mark. Idempotent both ways: a second `Suspend`
    /// finds both the mark and the stopped state already in place and asks for nothing.
    /// </summary>
    public async Task<PanelActionResult> SuspendAsync(IUpCloudApi api, PanelService service, CancellationToken ct)
    {
        var loaded = await UpCloudServerAccess.LoadAsync(api, service, ct);
        if (loaded.Failure is { } f)
        {
            return UpCloudServerAccess.ActionFor(f);
        }

        var server = loaded.Value!;

        // A transitional server must refuse before the mark is touched, so a refused suspend does
        // not leave a bit recorded for a suspension that never happened.
        UpCloudServerAccess.RequireSettled(server);

        // Flips to true when either the ledger or the power state actually changes. A repeat
        // suspend therefore reports AlreadyDone only when the mark was already set and the server
        // was not Started.
        var changed = false;
        if (!await _marks.IsSetAsync(server.Id, UpCloudMark.Suspended, ct))
        {
            await _marks.SetAsync(server.Id, UpCloudMark.Suspended, true, ct);
            changed = true;
        }

        // Only a Started server is sent a stop. If the stop fails, the mark set above stays
        // recorded and the failure is returned, so start and reboot are already refused. A retry
        // then finds the mark, skips setting it, and attempts the stop again.
        if (server.State == UpCloudServerState.Started)
        {
            var stopped = await api.StopAsync(server.Id, hard: false, ct);
            if (stopped.Failure is { } failure)
            {
                return UpCloudServerAccess.ActionFor(failure);
            }

            changed = true;
        }

        if (changed)
        {
            _logger.LogInformation("UpCloud server of service {ServiceId} suspended.", service.ServiceId);
        }

        // A suspended server that is in some state other than Started ends up here without any
        // power call being issued.
        return changed ? PanelActionResult.Done() : PanelActionResult.AlreadyDone();
    }

    /// <summary>
    /// Unsuspension clears the mark and stops there. The server is NOT started: whether it should
    /// come back up is left to the operator, who can then press `Start`.
    /// </summary>
    public async Task<PanelActionResult> UnsuspendAsync(IUpCloudApi api, PanelService service, CancellationToken ct)
    {
        var loaded = await UpCloudServerAccess.LoadAsync(api, service, ct);
        if (loaded.Failure is { } f)
        {
            return UpCloudServerAccess.ActionFor(f);
        }

        var server = loaded.Value!;
        // Unsuspend skips RequireSettled because it touches only the ledger and never the server.
        // A server in any power state, including mid-transition, can therefore be unsuspended.
        if (!await _marks.IsSetAsync(server.Id, UpCloudMark.Suspended, ct))
        {
            return PanelActionResult.AlreadyDone();
        }

        await _marks.SetAsync(server.Id, UpCloudMark.Suspended, false, ct);
        _logger.LogInformation("UpCloud server of service {ServiceId} unsuspended.", service.ServiceId);
        return PanelActionResult.Done();
    }

    private async Task<PanelActionResult> StopServerAsync(
        IUpCloudApi api, PanelService service, bool hard, CancellationToken ct)
    {
        var loaded = await UpCloudServerAccess.LoadAsync(api, service, ct);
        if (loaded.Failure is { } f)
        {
            return UpCloudServerAccess.ActionFor(f);
        }

        var server = loaded.Value!;
        if (server.State == UpCloudServerState.Stopped)
        {
            return PanelActionResult.AlreadyDone();
        }

        // The settled check comes after the already-stopped check: a server that is already off is
        // a no-op, and only a server that still has to be stopped must be out of any transition.
        UpCloudServerAccess.RequireSettled(server);

        // The same StopAsync call serves both graceful stop and hard power-off. Only the hard flag
        // and the log wording differ between the two.
        var stop = await api.StopAsync(server.Id, hard, ct);
        if (stop.Failure is null)
        {
            _logger.LogInformation(
                hard ? "UpCloud server of service {ServiceId} powered off." : "UpCloud server of service {ServiceId} stopped.",
                service.ServiceId);
        }

        return UpCloudServerAccess.ActionFor(stop, PanelActionResult.Done());
    }
}
