using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.UpCloud.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Application;

/// <summary>
/// The spine the per-server operations share: find the service's server, make sure no change is
/// in flight, and turn a failure into the panel's answer, the same way for every operation.
/// </summary>
internal static class UpCloudServerAccess
{
    /// <summary>
    /// Reads the server the service's reference names. A reference that does not parse names no
    /// server this plugin made, so it is NotFound without a call.
    /// </summary>
    public static Task<UpCloudResult<UpCloudServer>> LoadAsync(IUpCloudApi api, PanelService service, CancellationToken ct)
        => UpCloudReferences.TryParse(service.ProvisioningRef, out Guid id)
            ? api.GetServerAsync(id, ct)
            : Task.FromResult(UpCloudResult<UpCloudServer>.Fail(UpCloudFailure.NotFound));

    /// <summary>Refuses a server with a change in flight, so no call is issued over it.</summary>
    /// <exception cref="UpCloudApiException">The server is neither started nor stopped.</exception>
    public static void RequireSettled(UpCloudServer server)
    {
        if (!server.IsSettled)
        {
            throw new UpCloudApiException(UpCloudApiFailureKind.Unsettled, "the server has a change in flight");
        }
    }

    public static PanelActionResult ActionFor(UpCloudFailure failure)
        => RefusalFor(failure) is { } reason ? PanelActionResult.Refused(reason) : PanelActionResult.Pending();

    public static ValueResult<T, PanelRefusalReason> ValueFor<T>(UpCloudFailure failure)
        => RefusalFor(failure) is { } reason
            ? ValueResult<T, PanelRefusalReason>.Refused(reason)
            : ValueResult<T, PanelRefusalReason>.Pending();

    /// <summary>Gives <paramref name="done"/> where the call was accepted.</summary>
    public static PanelActionResult ActionFor(UpCloudResult result, PanelActionResult done)
        => result.Failure is { } failure ? ActionFor(failure) : done;

    public static PanelActionResult Suspended() => PanelActionResult.Refused(PanelRefusalReason.Suspended);

    public static ValueResult<T, PanelRefusalReason> Suspended<T>()
        => ValueResult<T, PanelRefusalReason>.Refused(PanelRefusalReason.Suspended);

    /// <summary>
    /// Nothing for work the platform accepted but did not finish, which the panel asks again
    /// about; a refusal for everything else.
    /// </summary>
    private static PanelRefusalReason? RefusalFor(UpCloudFailure failure) => failure switch
    {
        UpCloudFailure.NotFound => PanelRefusalReason.NotFound,
        UpCloudFailure.Unfinished => null,
        _ => UpCloudErrors.ToRefusal(failure),
    };
}
