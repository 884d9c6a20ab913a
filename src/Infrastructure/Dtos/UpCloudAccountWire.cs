/*
 * Holds the username read from the account JSON, or null when it is absent.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudAccountWire(
    [property: JsonPropertyName("username")] string? Username);
