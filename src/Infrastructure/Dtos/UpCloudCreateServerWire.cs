/*
 * Immutable records whose properties System.Text.Json binds to the snake_case JSON names in their
 * attributes, forming the body for creating a server. The top record holds scalar fields plus
 * nested labels, login user and storage objects; storage is wrapped twice, an object under
 * "storage_devices" holding a list under "storage_device".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudCreateServerWire(
    [property: JsonPropertyName("zone")]
    string Zone,
    [property: JsonPropertyName("title")]
    string Title,
    [property: JsonPropertyName("hostname")]
    string Hostname,
    [property: JsonPropertyName("plan")]
    string Plan,
    [property: JsonPropertyName("labels")]
    UpCloudLabelsWire Labels,
    [property: JsonPropertyName("storage_devices")]
    UpCloudCreateStorageDevicesWire StorageDevices,
    [property: JsonPropertyName("login_user")]
    UpCloudLoginUserWire LoginUser,
    [property: JsonPropertyName("password_delivery")]
    string PasswordDelivery,
    [property: JsonPropertyName("metadata")]
    string Metadata);

/// <summary>
/// This wrapper only exists to add a nesting level: the list sits one level down under
/// "storage_device", so serializing the list directly would drop that key.
/// </summary>
internal sealed record UpCloudCreateStorageDevicesWire(
    [property: JsonPropertyName("storage_device")]
    IReadOnlyList<UpCloudCreateStorageDeviceWire> StorageDevice);

internal sealed record UpCloudCreateStorageDeviceWire(
    [property: JsonPropertyName("action")]
    string Action,
    [property: JsonPropertyName("storage")]
    string Storage,
    [property: JsonPropertyName("title")]
    string Title,
    [property: JsonPropertyName("size")]
    long Size,
    [property: JsonPropertyName("tier")]
    string Tier);
