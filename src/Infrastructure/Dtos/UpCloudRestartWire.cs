/*
 * Holds restart settings as three JSON string fields; Timeout is a string too, so a number
 * serializes quoted.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudRestartWire(
    [property: JsonPropertyName("stop_type")] string StopType,
    [property: JsonPropertyName("timeout")] string Timeout,
    [property: JsonPropertyName("timeout_action")] string TimeoutAction);
