/*
 * Wraps restart settings in an outer JSON object under the restart_server key.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudRestartEnvelopeWire(
    [property: JsonPropertyName("restart_server")] UpCloudRestartWire RestartServer);
