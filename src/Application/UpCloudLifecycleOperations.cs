namespace Renrelia.Hostpanel.Plugins.UpCloud.Application;

using global::Hostpanel.Sdk.Plugins.Enums;
using global::Hostpanel.Sdk.Plugins.Provisioning;
using global::Hostpanel.Sdk.Plugins.Results;
using global::Hostpanel.Sdk.Plugins.VirtualServers;
using Renrelia.Hostpanel.Plugins.UpCloud.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Exceptions;
using Microsoft.Extensions.Logging;

/// <summary>
///     Creating, terminating, rebuilding and changing the plan of an UpCloud server.
///     Creating may be repeated: a server already made for the service is looked
///     for first, so a retry reaches the same server instead of a second one.
/// </summary>
internal sealed class UpCloudLifecycleOperations
{
	private readonly ILogger _logger;
	private readonly IUpCloudMarks _marks;

	public UpCloudLifecycleOperations(ILogger logger, IUpCloudMarks marks)
	{
		_logger = logger;
		_marks = marks;
	}

	public async Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> CreateAsync(
		IUpCloudApi api, VirtualServerCreateContext context, string? zoneSetting, CancellationToken ct)
	{
		if (!UpCloudNames.IsValid(context.Name))
		{
			return Refused(PanelRefusalReason.UnsupportedName);
		}

		if (!UpCloudPlanNames.IsValid(context.Plan.Name))
		{
			return Refused(PanelRefusalReason.UnsupportedPackage);
		}

		if (!UpCloudReferences.TryParse(context.ImageId, out Guid templateId))
		{
			return Refused(PanelRefusalReason.UnsupportedImage);
		}

		string? sshPublicKey = context.SshPublicKey;
		// A missing key is allowed here and a password is used instead; a rebuild, by contrast,
		// requires a key.
		if (sshPublicKey is not null && !UpCloudSshKeys.IsValid(sshPublicKey))
		{
			return Refused(PanelRefusalReason.InvalidCredentials);
		}

		string? zone = UpCloudZones.Choose(context.LocationId, context.ProductOptions, zoneSetting);
		if (zone is null || !UpCloudZones.IsValid(zone))
		{
			return Refused(PanelRefusalReason.InvalidCredentials);
		}

		UpCloudResult<IReadOnlyList<UpCloudServer>> existing =
			await api.FindServersOfServiceAsync(context.Service.ServiceId, ct);
		if (existing.Failure is { } existingFailure)
		{
			return Refused(UpCloudErrors.ToRefusal(existingFailure));
		}

		// The lookup for an earlier server comes before the catalogue checks, so a retry reaches
		// that server even if the zone, plan or template have since left the catalogue.
		if (existing.Value.Count > 0)
		{
			// Only the first match is used. Any further servers tagged with the same service are
			// not touched.
			return await EarlierAttemptAsync(api, existing.Value[0], sshPublicKey is not null, ct);
		}

		UpCloudCatalogueCheck check = await CheckCatalogueAsync(
			api, zone, context.Plan.Name, templateId, sshPublicKey, ct);
		if (check.Plan is null || check.Template is null)
		{
			return Refused(check.Refusal ?? PanelRefusalReason.InvalidCredentials);
		}

		UpCloudResult<UpCloudCreatedServer> created = await api.CreateServerAsync(
			new UpCloudNewServer(
				context.Name, zone, check.Plan, check.Template, context.Service.ServiceId, sshPublicKey), ct);
		if (created.Failure is { } failure)
		{
			// A NotFound from the create call is answered as an unsupported image rather than
			// going through the general error mapping.
			return failure == UpCloudFailure.NotFound
				? Refused(PanelRefusalReason.UnsupportedImage)
				: Refused(UpCloudErrors.ToRefusal(failure));
		}

		_logger.LogInformation("UpCloud server created for service {ServiceId}.", context.Service.ServiceId);

		UpCloudServer server = created.Value.Server;
		// With a key, no password is returned and the instance is marked key-only.
		return ValueResult<VirtualServerInstance, PanelRefusalReason>.Done(
			sshPublicKey is not null
				? new VirtualServerInstance(server.Reference, server.Ipv4Address, server.Ipv6Address, null)
					{ SshKeyOnly = true }
				: new VirtualServerInstance(
					server.Reference, server.Ipv4Address, server.Ipv6Address, created.Value.Password));
	}

	/// <summary>
	///     A started server is stopped first and then deleted. A server that is
	///     already gone is answered as already done.
	/// </summary>
	public async Task<PanelActionResult> TerminateAsync(
		IUpCloudApi api, PanelService service, CancellationToken ct)
	{
		// A reference that does not parse points to no server this plugin can reach, so the
		// request is answered as already done.
		if (!UpCloudReferences.TryParse(service.ProvisioningRef, out Guid id))
		{
			return PanelActionResult.AlreadyDone();
		}

		UpCloudResult<UpCloudServer> got = await api.GetServerAsync(id, ct);
		if (got.Failure is { } gone)
		{
			return await GoneOrRefusedAsync(id, gone, ct);
		}

		UpCloudServer server = got.Value;
		UpCloudServerAccess.RequireSettled(server);

		if (server.State == UpCloudServerState.Started
			&& (await api.StopAsync(id, true, ct)).Failure is { } stopFailure)
		{
			return await GoneOrRefusedAsync(id, stopFailure, ct);
		}

		if ((await api.DeleteServerAsync(id, ct)).Failure is { } deleteFailure)
		{
			return await GoneOrRefusedAsync(id, deleteFailure, ct);
		}

		// The marks are cleared after the delete, so no Suspended or Rebuilding state is left
		// behind for the deleted id.
		await _marks.ClearAsync(id, ct);
		_logger.LogInformation("UpCloud server of service {ServiceId} deleted.", service.ServiceId);
		return PanelActionResult.Done();
	}

	/// <summary>
	///     Replaces the server's single disk with a fresh one from the template,
	///     stopping a running server first. The old disk's id is kept in the marks
	///     until the rebuild is answered, so a request repeated after an unanswered
	///     attempt learns the first one went ahead instead of repeating it.
	/// </summary>
	public async Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> RebuildAsync(
		IUpCloudApi api, VirtualServerRebuildContext context, CancellationToken cancellationToken)
	{
		UpCloudResult<UpCloudServer> got = await UpCloudServerAccess.LoadAsync(api, context.Service, cancellationToken);
		if (got.Failure is { } failure)
		{
			return UpCloudServerAccess.ValueFor<VirtualServerRootPassword>(failure);
		}

		UpCloudServer server = got.Value;
		// A suspended server is refused before any rebuild check runs or any mark is touched.
		if (await _marks.IsSetAsync(server.Id, UpCloudMark.Suspended, cancellationToken))
		{
			return UpCloudServerAccess.Suspended<VirtualServerRootPassword>();
		}

		// This runs before the image and key are checked, so a repeat of a finished rebuild is
		// answered as done even if its own image or key would now be refused.
		if (await EarlierRebuildIsDoneAsync(server, cancellationToken))
		{
			return ValueResult<VirtualServerRootPassword, PanelRefusalReason>.AlreadyDone(
				new VirtualServerRootPassword(null) { SshKeyOnly = true });
		}

		if (!UpCloudReferences.TryParse(context.ImageId, out Guid templateId))
		{
			return RebuildRefused(PanelRefusalReason.UnsupportedImage);
		}

		string? sshPublicKey = context.SshPublicKey;
		if (sshPublicKey is null || !UpCloudSshKeys.IsValid(sshPublicKey))
		{
			return RebuildRefused(PanelRefusalReason.InvalidCredentials);
		}

		UpCloudServerAccess.RequireSettled(server);
		if (server.DiskIds is not { Count: 1 } disks)
		{
			// An UpCloud server whose disks cannot be told apart holds more than this
			// plugin makes, and replacing the wrong one would destroy the user's data.
			return RebuildRefused(PanelRefusalReason.InvalidCredentials);
		}

		UpCloudResult<IReadOnlyList<UpCloudTemplate>> templates =
			await api.ListTemplatesAsync(cancellationToken);
		if (templates.Failure is { } templatesFailure)
		{
			return RebuildRefused(UpCloudErrors.ToRefusal(templatesFailure));
		}

		// An unknown template is refused before the server is stopped.
		if (templates.Value.All(template => template.Id != templateId))
		{
			return RebuildRefused(PanelRefusalReason.UnsupportedImage);
		}

		// The stop comes after every check, so a refused request leaves a running server running.
		if (server.State == UpCloudServerState.Started
			&& (await api.StopAsync(server.Id, true, cancellationToken)).Failure is { } stopFailure)
		{
			return RebuildStopFailed(stopFailure);
		}

		// The old disk's id is stored before the rebuild call, so if the process stops after the
		// call, the next request still learns which disk was being replaced and can see that it is
		// gone.
		await _marks.WriteAsync(
			server.Id, UpCloudMark.Rebuilding, UpCloudReferences.Format(disks[0]), cancellationToken);

		if ((await api.RebuildServerAsync(
				new UpCloudRebuild(server.Id, templateId, disks[0], sshPublicKey),
				cancellationToken)).Failure is { } rebuildFailure)
		{
			// A failed rebuild clears the mark, so the next request starts a fresh rebuild instead
			// of waiting on one that never ran.
			await _marks.SetAsync(server.Id, UpCloudMark.Rebuilding, false, cancellationToken);
			return UpCloudServerAccess.ValueFor<VirtualServerRootPassword>(rebuildFailure);
		}

		// An accepted rebuild is answered as done, so the panel does not repeat it: the mark is
		// cleared, and a later request is a new rebuild rather than a repeat of this one.
		await _marks.SetAsync(server.Id, UpCloudMark.Rebuilding, false, cancellationToken);
		_logger.LogInformation("UpCloud server of service {ServiceId} is being rebuilt.", context.Service.ServiceId);
		return ValueResult<VirtualServerRootPassword, PanelRefusalReason>.Done(
			new VirtualServerRootPassword(null) { SshKeyOnly = true });
	}

	/// <summary>
	///     Moves the server to another plan of the catalogue. A shrink of a running
	///     server is refused.
	/// </summary>
	public async Task<PanelActionResult> ChangePlanAsync(
		IUpCloudApi api, PanelChangePackageContext context, CancellationToken cancellationToken)
	{
		UpCloudResult<UpCloudServer> got = await UpCloudServerAccess.LoadAsync(api, context.Service, cancellationToken);
		if (got.Failure is { } failure)
		{
			return UpCloudServerAccess.ActionFor(failure);
		}

		UpCloudServer server = got.Value;
		if (await _marks.IsSetAsync(server.Id, UpCloudMark.Suspended, cancellationToken))
		{
			return UpCloudServerAccess.Suspended();
		}

		// This check comes before RequireSettled, so a request repeated while the change is still
		// settling gets Pending.
		if (server.Plan == context.Package.Name)
		{
			return server.IsSettled ? PanelActionResult.AlreadyDone() : PanelActionResult.Pending();
		}

		UpCloudServerAccess.RequireSettled(server);

		if (!UpCloudPlanNames.IsValid(context.Package.Name))
		{
			return PanelActionResult.Refused(PanelRefusalReason.UnsupportedPackage);
		}

		UpCloudResult<IReadOnlyList<UpCloudPlan>> plans = await api.ListPlansAsync(cancellationToken);
		if (plans.Failure is { } plansFailure)
		{
			return UpCloudServerAccess.ActionFor(plansFailure);
		}

		UpCloudPlan? plan = plans.Value.FirstOrDefault(candidate => candidate.Name == context.Package.Name);
		if (plan is null)
		{
			return PanelActionResult.Refused(PanelRefusalReason.UnsupportedPackage);
		}

		// A shrink is refused only while the server is started. A stopped server may move to any
		// plan in the catalogue.
		if (server.State == UpCloudServerState.Started && Shrinks(server, plan))
		{
			return PanelActionResult.Refused(PanelRefusalReason.InvalidCredentials);
		}

		UpCloudResult change = await api.ChangePlanAsync(server.Id, plan.Name, cancellationToken);
		if (change.Failure is null)
		{
			_logger.LogInformation(
				"UpCloud server of service {ServiceId} moved to another plan.", context.Service.ServiceId);
		}

		return UpCloudServerAccess.ActionFor(change, PanelActionResult.Done());
	}

	/// <summary>
	///     The root password cannot be reset here, so once the server is found the
	///     request is refused as not supported rather than claimed as done.
	/// </summary>
	public async Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> ResetRootPasswordAsync(
		IUpCloudApi api, PanelChangePasswordContext context, CancellationToken ct)
	{
		// The server is loaded first, so a missing server reports its own failure rather than
		// NotSupported.
		if ((await UpCloudServerAccess.LoadAsync(api, context.Service, ct)).Failure is { } failure)
		{
			return UpCloudServerAccess.ValueFor<VirtualServerRootPassword>(failure);
		}

		return ValueResult<VirtualServerRootPassword, PanelRefusalReason>.NotSupported();
	}

	private static ValueResult<VirtualServerRootPassword, PanelRefusalReason> RebuildRefused(
		PanelRefusalReason reason)
		=> ValueResult<VirtualServerRootPassword, PanelRefusalReason>.Refused(reason);

	private static ValueResult<VirtualServerRootPassword, PanelRefusalReason> RebuildStopFailed(
		UpCloudFailure failure)
		=> failure == UpCloudFailure.Unfinished
			? throw new UpCloudApiException(
				UpCloudApiFailureKind.Unsettled, "the server did not stop within the wait before the rebuild")
			: UpCloudServerAccess.ValueFor<VirtualServerRootPassword>(failure);

	/// <summary>
	///     A rebuild already under way, or a request repeated after a restart, must
	///     not start it a second time. The mark holds the disk replaced by the first
	///     attempt; once that disk is no longer among the server's disks the first
	///     attempt went ahead, and the mark is cleared.
	/// </summary>
	private async Task<bool> EarlierRebuildIsDoneAsync(UpCloudServer server, CancellationToken ct)
	{
		string? marked = await _marks.ReadAsync(server.Id, UpCloudMark.Rebuilding, ct);
		if (marked is null)
		{
			return false;
		}

		// A mark that is not a disk id cannot be checked against the server, so this throws rather
		// than guessing.
		if (!UpCloudReferences.TryParse(marked, out Guid olderDisk))
		{
			throw new UpCloudApiException(
				UpCloudApiFailureKind.Unexpected, "the rebuild mark of the server holds no disk id");
		}

		UpCloudServerAccess.RequireSettled(server);
		// An empty or unknown disk list gives no way to judge the earlier attempt, so this throws
		// instead of rebuilding blind.
		if (server.DiskIds is not { Count: > 0 } disks)
		{
			throw new UpCloudApiException(
				UpCloudApiFailureKind.Unexpected, "the disks of the server cannot be told apart");
		}

		// While the old disk is still attached it has not been replaced yet, so the mark is kept
		// and this request goes on to the rebuild.
		if (disks.Contains(olderDisk))
		{
			return false;
		}

		await _marks.SetAsync(server.Id, UpCloudMark.Rebuilding, false, ct);
		return true;
	}

	private static ValueResult<VirtualServerInstance, PanelRefusalReason> Refused(PanelRefusalReason reason)
		=> ValueResult<VirtualServerInstance, PanelRefusalReason>.Refused(reason);

	/// <summary>
	///     A plan with fewer cores or less memory, or a server whose size is not
	///     known, is answered as a shrink.
	/// </summary>
	private static bool Shrinks(UpCloudServer server, UpCloudPlan plan)
		=> server.CoreNumber is not { } cores
			|| server.MemoryMebibytes is not { } memory
			|| plan.CoreNumber < cores
			|| plan.MemoryMebibytes < memory;

	/// <summary>
	///     The server of an earlier attempt is read again and answered as already
	///     done; its password is no longer known.
	/// </summary>
	private static async Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> EarlierAttemptAsync(
		IUpCloudApi api, UpCloudServer earlier, bool withKey, CancellationToken ct)
	{
		// The server is read again so its current addresses are returned. A failed read throws
		// instead of refusing.
		UpCloudResult<UpCloudServer> reread = await api.GetServerAsync(earlier.Id, ct);
		if (reread.Failure is not null)
		{
			throw new UpCloudApiException(
				UpCloudApiFailureKind.Unsettled, "the server of an earlier attempt could not be read");
		}

		UpCloudServer server = reread.Value;
		// PasswordUnknown is set only for a server created without a key. With a key the server is
		// key-only.
		return ValueResult<VirtualServerInstance, PanelRefusalReason>.AlreadyDone(
			new VirtualServerInstance(server.Reference, server.Ipv4Address, server.Ipv6Address, null)
			{
				PasswordUnknown = !withKey,
				SshKeyOnly = withKey,
			});
	}

	/// <summary>
	///     The zone, the plan and the template asked for are checked to be in the
	///     account's catalogue before the create call, with the plan found by name
	///     since the create call takes the plan object.
	/// </summary>
	private static async Task<UpCloudCatalogueCheck> CheckCatalogueAsync(
		IUpCloudApi api, string zone, string planName, Guid templateId, string? sshPublicKey, CancellationToken ct)
	{
		UpCloudResult<IReadOnlyList<string>> zones = await api.ListZonesAsync(ct);
		if (zones.Failure is { } zonesFailure)
		{
			return UpCloudCatalogueCheck.Refuse(UpCloudErrors.ToRefusal(zonesFailure));
		}

		// The zone must match a listed zone exactly, case included.
		if (!zones.Value.Contains(zone, StringComparer.Ordinal))
		{
			return UpCloudCatalogueCheck.Refuse(PanelRefusalReason.InvalidCredentials);
		}

		UpCloudResult<IReadOnlyList<UpCloudPlan>> plans = await api.ListPlansAsync(ct);
		if (plans.Failure is { } plansFailure)
		{
			return UpCloudCatalogueCheck.Refuse(UpCloudErrors.ToRefusal(plansFailure));
		}

		UpCloudPlan? plan = plans.Value.FirstOrDefault(candidate => candidate.Name == planName);

		// A plan that has no disk is refused as an unsupported package.
		if (plan is null || !plan.HasDisk)
		{
			return UpCloudCatalogueCheck.Refuse(PanelRefusalReason.UnsupportedPackage);
		}

		UpCloudResult<IReadOnlyList<UpCloudTemplate>> templates = await api.ListTemplatesAsync(ct);
		if (templates.Failure is { } templatesFailure)
		{
			return UpCloudCatalogueCheck.Refuse(UpCloudErrors.ToRefusal(templatesFailure));
		}

		UpCloudTemplate? template = templates.Value.FirstOrDefault(candidate => candidate.Id == templateId);
		if (template is null)
		{
			return UpCloudCatalogueCheck.Refuse(PanelRefusalReason.UnsupportedImage);
		}

		// A cloud-init template cannot be created without a key, so a request without one is
		// refused.
		if (template.IsCloudInit && sshPublicKey is null)
		{
			return UpCloudCatalogueCheck.Refuse(PanelRefusalReason.InvalidCredentials);
		}

		return UpCloudCatalogueCheck.Accept(plan, template);
	}

	private async Task<PanelActionResult> GoneOrRefusedAsync(Guid id, UpCloudFailure failure, CancellationToken ct)
	{
		if (failure != UpCloudFailure.NotFound)
		{
			return UpCloudServerAccess.ActionFor(failure);
		}

		// A server that is already gone gets its marks cleared and is reported as done, so
		// repeating a termination succeeds.
		await _marks.ClearAsync(id, ct);
		return PanelActionResult.AlreadyDone();
	}
}
