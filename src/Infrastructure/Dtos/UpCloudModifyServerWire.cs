/*
 * Records that System.Text.Json maps to and from the JSON of the plan listing, server modify,
 * server rebuild, login user and label payloads. The wire names come from the JsonPropertyName
 * attributes, not the C# names. The nesting follows the wire format, so a plans reply is read as
 * "plans", then "plan", then the item list.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

/// <summary>
/// DTOs for the UpCloud Plans + ServerModify/ServerRebuild endpoints.
/// </summary>
internal sealed record UpCloudModifyServerWire(
    [property: JsonPropertyName("plan")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? Plan = null,
    [property: JsonPropertyName("remote_access_enabled")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? RemoteAccessEnabled = null,
    [property: JsonPropertyName("remote_access_password")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? RemoteAccessPassword = null)
{
    /// <summary>Prints the record with the remote access password hidden.</summary>
    public override string ToString() =>
        $"UpCloudModifyServerWire {{ Plan = {Plan}, RemoteAccessEnabled = {RemoteAccessEnabled}, RemoteAccessPassword = *** }}";
}

/// <summary>
/// Wraps the modify body under a "server" key. Each inner field is dropped when null, so a request
/// that sets only Plan serializes as {"server":{"plan":...}}.
/// </summary>
internal sealed record UpCloudModifyServerEnvelopeWire(
    [property: JsonPropertyName("server")] UpCloudModifyServerWire Server);

internal sealed record UpCloudPlansEnvelopeWire(
    [property: JsonPropertyName("plans")] UpCloudPlanListWire Plans);

/// <summary>
/// The list sits one level below "plans", under its own "plan" key.
/// </summary>
internal sealed record UpCloudPlanListWire(
    [property: JsonPropertyName("plan")] IReadOnlyList<UpCloudPlanWire> Plan);

/// <summary>
/// Every field but Name is nullable, so a plan without core_number, memory_amount, storage_size or
/// storage_tier still reads, with that value left null.
/// </summary>
internal sealed record UpCloudPlanWire(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("core_number")] int? CoreNumber,
    [property: JsonPropertyName("memory_amount")] long? MemoryAmount,
    [property: JsonPropertyName("storage_size")] long? StorageSize,
    [property: JsonPropertyName("storage_tier")] string? StorageTier);

internal sealed record UpCloudRebuildServerEnvelopeWire(
    [property: JsonPropertyName("server_rebuild")] UpCloudRebuildServerWire ServerRebuild);

/// <summary>
/// Only ssh_keys is left out when null. Username and create_password are always written, even as
/// null.
/// </summary>
internal sealed record UpCloudLoginUserWire(
    [property: JsonPropertyName("username")] string Username,
    [property: JsonPropertyName("create_password")] string CreatePassword,
    [property: JsonPropertyName("ssh_keys")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    UpCloudSshKeysWire? SshKeys = null);

internal sealed record UpCloudLabelsWire([property: JsonPropertyName("label")]
    IReadOnlyList<UpCloudLabelWire> Label);

internal sealed record UpCloudLabelWire(
    [property: JsonPropertyName("key")] string Key,
    [property: JsonPropertyName("value")] string Value);
