/*
 * Wraps a single server object under the server key for JSON mapping.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudServerEnvelopeWire(
    [property: JsonPropertyName("server")] UpCloudServerWire Server);
