/*
 * Turns each server-management request into one HTTP call through a shared sender, maps the
 * returned wire envelopes to domain objects, and passes any failure reported by the sender
 * straight back as a failed result. Start, stop and plan changes then poll the server through a
 * waiter until it shows the wanted state or the wait ends, reporting Unfinished when it does not
 * get there. The waiter reads the server through GetServerAsync, so each poll goes through the
 * same sender and mapping as a direct read. Some answers that arrive without a failure but lack
 * the expected content raise UpCloudApiException instead of returning a failed result.
 */
using System.Linq; using System.Net.Http; using System.Threading.Tasks; using Microsoft.Extensions.Logging; using Renrelia.Hostpanel.Plugins.UpCloud.Application.Interfaces; using Renrelia.Hostpanel.Plugins.UpCloud.Domain; using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums; using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration; using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;
namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;
/// <summary>
/// Implements IUpCloudApi as a thin layer over UpCloudSender and UpCloudWaiter, which hold all
/// transport and polling logic.
/// </summary>
internal sealed class UpCloudApiClient:IUpCloudApi{
/// <summary>
/// Both helpers are built once in the constructor and shared by every call on this instance.
/// </summary>
private readonly UpCloudSender _sender; private readonly UpCloudWaiter _waiter;
/// <summary>
/// The waiter is given GetServerAsync as its way to read a server, so every poll makes a fresh
/// GetServer request.
/// </summary>
public UpCloudApiClient(HttpClient http,UpCloudEndpoint endpoint,System.TimeProvider time,ILogger logger,UpCloudLimits limits){_sender=new UpCloudSender(http,endpoint,logger,limits,time);_waiter=new UpCloudWaiter(GetServerAsync,time);}
/// <summary>
/// The operation name passed to ToServer is GetServer here, while the list, create and read paths
/// each pass their own.
/// </summary>
public async Task<UpCloudResult<UpCloudServer>> GetServerAsync(System.Guid id,System.Threading.CancellationToken ct){var answer=await _sender.SendAsync<UpCloudServerEnvelopeWire>(UpCloudCall.Get(UpCloudOperations.GetServer,UpCloudPaths.Server(id)),ct);return answer.Failure is{}failure?UpCloudResult<UpCloudServer>.Fail(failure):UpCloudResult<UpCloudServer>.Accept(UpCloudWireMapper.ToServer(answer.Value.Server,UpCloudOperations.GetServer));}
/// <summary>
/// The label query narrows the list on the API side, and IsOwnedBy checks each returned server
/// again, so only servers whose labels belong to serviceId are returned. A missing servers list
/// gives an empty list, not a failure.
/// </summary>
public async Task<UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudServer>>> FindServersOfServiceAsync(int serviceId,System.Threading.CancellationToken ct){var answer=await _sender.SendAsync<UpCloudServersEnvelopeWire>(UpCloudCall.Get(UpCloudOperations.ListServers,UpCloudPaths.Servers,new System.Collections.Generic.KeyValuePair<string,string>(UpCloudQuery.Label,UpCloudLabels.FilterFor(serviceId))),ct);if(answer.Failure is{} failure)return UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudServer>>.Fail(failure);return UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudServer>>.Accept((answer.Value.Servers?.Server??System.Array.Empty<UpCloudServerWire>()).Select(s=>UpCloudWireMapper.ToServer(s,UpCloudOperations.ListServers)).Where(s=>UpCloudLabels.IsOwnedBy(s.Labels,serviceId)).ToList());}
/// <summary>
/// Asks for PageSize servers from offset, with both numbers written in invariant culture. A page
/// larger than PageSize throws rather than being trimmed. The next cursor comes from
/// UpCloudPaging.NextCursor given the offset and the number of servers actually received.
/// </summary>
public async Task<UpCloudResult<UpCloudPage<UpCloudServer>>> ListServersAsync(int offset,System.Threading.CancellationToken ct){var answer=await _sender.SendAsync<UpCloudServersEnvelopeWire>(UpCloudCall.Get(UpCloudOperations.ListServers,UpCloudPaths.Servers,new System.Collections.Generic.KeyValuePair<string,string>(UpCloudQuery.Limit,UpCloudPaging.PageSize.ToString(System.Globalization.CultureInfo.InvariantCulture)),new System.Collections.Generic.KeyValuePair<string,string>(UpCloudQuery.Offset,offset.ToString(System.Globalization.CultureInfo.InvariantCulture))),ct);if(answer.Failure is{} failure)return UpCloudResult<UpCloudPage<UpCloudServer>>.Fail(failure);var page=(answer.Value.Servers?.Server??System.Array.Empty<UpCloudServerWire>()).Select(s=>UpCloudWireMapper.ToServer(s,UpCloudOperations.ListServers)).ToList();if(page.Count>UpCloudPaging.PageSize)throw new Domain.Exceptions.UpCloudApiException(UpCloudApiFailureKind.Unexpected,UpCloudOperations.ListServers,"the page holds more servers than were asked for");return UpCloudResult<UpCloudPage<UpCloudServer>>.Accept(new UpCloudPage<UpCloudServer>(page,UpCloudPaging.NextCursor(offset,page.Count)));}
public async Task<UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudPlan>>> ListPlansAsync(System.Threading.CancellationToken ct){var answer=await _sender.SendAsync<UpCloudPlansEnvelopeWire>(UpCloudCall.Get(UpCloudOperations.ListPlans,UpCloudPaths.Plans),ct);return answer.Failure is{}failure?UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudPlan>>.Fail(failure):UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudPlan>>.Accept(UpCloudWireMapper.ToPlans(answer.Value));}
public async Task<UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudTemplate>>> ListTemplatesAsync(System.Threading.CancellationToken ct){var answer=await _sender.SendAsync<UpCloudStoragesEnvelopeWire>(UpCloudCall.Get(UpCloudOperations.ListTemplates,UpCloudPaths.Templates),ct);return answer.Failure is{}failure?UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudTemplate>>.Fail(failure):UpCloudResult<System.Collections.Generic.IReadOnlyList<UpCloudTemplate>>.Accept(UpCloudWireMapper.ToTemplates(answer.Value));}
public async Task<UpCloudResult<System.Collections.Generic.IReadOnlyList<string>>> ListZonesAsync(System.Threading.CancellationToken ct){var answer=await _sender.SendAsync<UpCloudZonesEnvelopeWire>(UpCloudCall.Get(UpCloudOperations.ListZones,UpCloudPaths.Zones),ct);return answer.Failure is{}failure?UpCloudResult<System.Collections.Generic.IReadOnlyList<string>>.Fail(failure):UpCloudResult<System.Collections.Generic.IReadOnlyList<string>>.Accept(UpCloudWireMapper.ToZones(answer.Value));}
/// <summary>
/// Success needs both no failure and an account in the body; a body without one throws instead of
/// returning a failed result.
/// </summary>
public async Task<UpCloudResult> CheckAccountAsync(System.Threading.CancellationToken ct){var answer=await _sender.SendAsync<UpCloudAccountEnvelopeWire>(UpCloudCall.Get(UpCloudOperations.GetAccount,UpCloudPaths.Account),ct);return answer.Failure is{}failure?UpCloudResult.Fail(failure):answer.Value.Account is not null?UpCloudResult.Accept():throw new Domain.Exceptions.UpCloudApiException(UpCloudApiFailureKind.Unexpected,UpCloudOperations.GetAccount,"the answer holds no account");}
/// <summary>
/// An empty or missing password becomes null, so callers never receive an empty string as the
/// password.
/// </summary>
public async Task<UpCloudResult<UpCloudCreatedServer>> CreateServerAsync(UpCloudNewServer server,System.Threading.CancellationToken ct){var answer=await _sender.SendAsync<UpCloudServerEnvelopeWire>(UpCloudCall.Post(UpCloudOperations.CreateServer,UpCloudPaths.Servers,UpCloudWireMapper.ToCreate(server)),ct);if(answer.Failure is{}failure)return UpCloudResult<UpCloudCreatedServer>.Fail(failure);var wire=answer.Value.Server;var password=wire?.Password is{Length:>0}given?given:null;return UpCloudResult<UpCloudCreatedServer>.Accept(new UpCloudCreatedServer(UpCloudWireMapper.ToServer(wire,UpCloudOperations.CreateServer),password));}
/// <summary>
/// An accepted start request is not enough: the result succeeds only once a poll shows the server
/// as Started.
/// </summary>
public async Task<UpCloudResult> StartAsync(System.Guid id,System.Threading.CancellationToken ct){if((await _sender.SendAsync(UpCloudCall.Post(UpCloudOperations.StartServer,UpCloudPaths.Start(id)),ct)).Failure is{}failure)return UpCloudResult.Fail(failure);return await WaitForStateAsync(id,UpCloudOperations.StartServer,UpCloudServerState.Started,ct);}
/// <summary>
/// The hard flag picks HardStop or SoftStop, and SoftStopSeconds is sent as the timeout string in
/// both cases. Success waits for the Stopped state.
/// </summary>
public async Task<UpCloudResult> StopAsync(System.Guid id,bool hard,System.Threading.CancellationToken ct){var body=new UpCloudStopEnvelopeWire(new UpCloudStopWire(hard?UpCloudQuery.HardStop:UpCloudQuery.SoftStop,UpCloudPolling.SoftStopSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture)));if((await _sender.SendAsync(UpCloudCall.Post(UpCloudOperations.StopServer,UpCloudPaths.Stop(id),body),ct)).Failure is{}failure)return UpCloudResult.Fail(failure);return await WaitForStateAsync(id,UpCloudOperations.StopServer,UpCloudServerState.Stopped,ct);}
/// <summary>
/// Unlike start and stop, this returns as soon as the restart request is accepted, with no polling.
/// The body asks for a soft stop with the SoftStopSeconds timeout and the DestroyOnTimeout option.
/// </summary>
public Task<UpCloudResult> RestartAsync(System.Guid id,System.Threading.CancellationToken ct){var body=new UpCloudRestartEnvelopeWire(new UpCloudRestartWire(UpCloudQuery.SoftStop,UpCloudPolling.SoftStopSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture),UpCloudQuery.DestroyOnTimeout));return _sender.SendAsync(UpCloudCall.Post(UpCloudOperations.RestartServer,UpCloudPaths.Restart(id),body),ct);}
/// <summary>
/// The PUT sets only the plan field. On a single poll the server must both show the new plan and be
/// settled, so a plan that has changed on a server that has not yet settled keeps the wait going.
/// </summary>
public async Task<UpCloudResult> ChangePlanAsync(System.Guid id,string plan,System.Threading.CancellationToken ct){if((await _sender.SendAsync(UpCloudCall.Put(UpCloudOperations.ChangePlan,UpCloudPaths.Server(id),new UpCloudModifyServerEnvelopeWire(new UpCloudModifyServerWire(plan,null,null))),ct)).Failure is{}failure)return UpCloudResult.Fail(failure);var wait=await _waiter.WaitForAsync(id,UpCloudOperations.ChangePlan,s=>s.Plan==plan&&s.IsSettled,UpCloudPolling.ChangeWait,ct);return wait.IsReached?UpCloudResult.Accept():UpCloudResult.Fail(UpCloudFailure.Unfinished);}
/// <summary>
/// After the PUT the server is read again. A failed read is returned as a failure, while a
/// successful read with missing or not-ready remote access throws.
/// </summary>
public async Task<UpCloudResult<UpCloudRemoteAccess>> EnableRemoteAccessAsync(System.Guid id,string password,System.Threading.CancellationToken ct){if((await _sender.SendAsync(UpCloudCall.Put(UpCloudOperations.EnableRemoteAccess,UpCloudPaths.Server(id),new UpCloudModifyServerEnvelopeWire(new UpCloudModifyServerWire(null,UpCloudQuery.YesWord,password))),ct)).Failure is{}failure)return UpCloudResult<UpCloudRemoteAccess>.Fail(failure);var after=await GetServerAsync(id,ct);if(after.Failure is{}reread)return UpCloudResult<UpCloudRemoteAccess>.Fail(reread);var access=after.Value.RemoteAccess;return access is not null&&access.IsReady?UpCloudResult<UpCloudRemoteAccess>.Accept(access):throw new Domain.Exceptions.UpCloudApiException(UpCloudApiFailureKind.Unexpected,UpCloudOperations.EnableRemoteAccess,"the server shows no usable remote access after it was turned on");}
/// <summary>
/// Returns as soon as the rebuild request is accepted; the server is not polled afterwards.
/// </summary>
public Task<UpCloudResult> RebuildServerAsync(UpCloudRebuild rebuild,System.Threading.CancellationToken ct)=>_sender.SendAsync(UpCloudCall.Post(UpCloudOperations.RebuildServer,UpCloudPaths.Rebuild(rebuild.ServerId),UpCloudWireMapper.ToRebuild(rebuild)),ct);
/// <summary>
/// The query options ask the API to remove the server's storages and to handle its backups as the
/// DeleteBackups option says.
/// </summary>
public Task<UpCloudResult> DeleteServerAsync(System.Guid id,System.Threading.CancellationToken ct)=>_sender.SendAsync(UpCloudCall.Delete(UpCloudOperations.DeleteServer,UpCloudPaths.Server(id),new System.Collections.Generic.KeyValuePair<string,string>(UpCloudQuery.Storages,UpCloudQuery.Yes),new System.Collections.Generic.KeyValuePair<string,string>(UpCloudQuery.Backups,UpCloudQuery.DeleteBackups)),ct);
/// <summary>
/// Shared by start and stop. Only the server state is compared, and a wait that ends without
/// reaching it becomes UpCloudFailure.Unfinished.
/// </summary>
private async Task<UpCloudResult> WaitForStateAsync(System.Guid id,string operation,UpCloudServerState state,System.Threading.CancellationToken ct){var wait=await _waiter.WaitForAsync(id,operation,s=>s.State==state,UpCloudPolling.ChangeWait,ct);return wait.IsReached?UpCloudResult.Accept():UpCloudResult.Fail(UpCloudFailure.Unfinished);}
}
