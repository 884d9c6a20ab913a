/*
 * Wraps the server-creation request under a "server" JSON property when serialized.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudCreateServerEnvelopeWire(
    [property: JsonPropertyName("server")] UpCloudCreateServerWire Server);
