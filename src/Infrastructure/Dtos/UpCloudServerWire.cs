/*
 * Records that System.Text.Json maps to and from UpCloud's JSON through JsonPropertyName, so C#
 * names can differ from the snake_case keys. The server record nests the storage-device wrapper,
 * and the envelope records wrap a payload under one named key. Counts, sizes and timeouts such as
 * core_number, memory_amount and timeout are typed as strings.
 */
namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

using System.Collections.Generic;
using System.Text.Json.Serialization;

// Wire DTOs and envelope records for UpCloud's REST API.
internal sealed record UpCloudServerWire(
    [property: JsonPropertyName("uuid")] string Uuid,
    [property: JsonPropertyName("hostname")] string Hostname,
    [property: JsonPropertyName("state")] string State,
    [property: JsonPropertyName("plan")] string Plan,
    [property: JsonPropertyName("zone")] string Zone,
    [property: JsonPropertyName("core_number")] string CoreNumber,
    [property: JsonPropertyName("memory_amount")] string MemoryAmount,
    [property: JsonPropertyName("labels")] UpCloudLabelsWire Labels,
    [property: JsonPropertyName("ip_addresses")] UpCloudIpAddressesWire IpAddresses,
    [property: JsonPropertyName("storage_devices")] UpCloudStorageDevicesWire StorageDevices,
    [property: JsonPropertyName("password")] string Password,
    [property: JsonPropertyName("remote_access_enabled")] string RemoteAccessEnabled = null,
    [property: JsonPropertyName("remote_access_type")] string RemoteAccessType = null,
    [property: JsonPropertyName("remote_access_host")] string RemoteAccessHost = null,
    [property: JsonPropertyName("remote_access_port")] string RemoteAccessPort = null,
    [property: JsonPropertyName("remote_access_password")] string RemoteAccessPassword = null)
{
    // Keeps the password out of logs and debug output.
    public override string ToString() =>
        $"UpCloudServerWire {{ Uuid = {Uuid}, State = {State}, Password = *** }}";
}

/// <summary>
/// Serializes as {"ssh_key": [...]}, one string per key.
/// </summary>
internal sealed record UpCloudSshKeysWire(
    [property: JsonPropertyName("ssh_key")] IReadOnlyList<string> SshKey);

/// <summary>
/// Timeout is a string, so a value like 60 is sent as "60".
/// </summary>
internal sealed record UpCloudStopWire(
    [property: JsonPropertyName("stop_type")] string StopType,
    [property: JsonPropertyName("timeout")] string Timeout);

/// <summary>
/// Produces {"stop_server": {"stop_type": ..., "timeout": ...}}, putting the stop payload under
/// that key.
/// </summary>
internal sealed record UpCloudStopEnvelopeWire(
    [property: JsonPropertyName("stop_server")] UpCloudStopWire StopServer);

/// <summary>
/// Mirrors the two-level nesting: storage_devices holds an object whose storage_device key is the
/// array.
/// </summary>
internal sealed record UpCloudStorageDevicesWire(
    [property: JsonPropertyName("storage_device")] IReadOnlyList<UpCloudStorageDeviceWire> StorageDevice);

/// <summary>
/// StorageSize is nullable, so a missing or null storage_size reads as null rather than zero.
/// </summary>
internal sealed record UpCloudStorageDeviceWire(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("storage_size")] long? StorageSize,
    [property: JsonPropertyName("storage")] string Storage = null);
