/*
 * Describes the body of a server rebuild in JSON, with each positional property mapped to its
 * snake_case field name.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

/// <summary>
/// DetachDisk and DeleteDetachedDisk are typed string, so they serialize as JSON strings rather
/// than booleans.
/// </summary>
internal sealed record UpCloudRebuildServerWire(
    [property: JsonPropertyName("clone_source")] string CloneSource,
    [property: JsonPropertyName("detach_disk")] string DetachDisk,
    [property: JsonPropertyName("delete_detached_disk")] string DeleteDetachedDisk,
    [property: JsonPropertyName("password_delivery")] string PasswordDelivery,
    [property: JsonPropertyName("login_user")] UpCloudLoginUserWire LoginUser);
