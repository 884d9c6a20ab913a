/*
 * Nests the server list under servers, giving the JSON shape servers.server as an array.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudServersEnvelopeWire(
    [property: JsonPropertyName("servers")] UpCloudServerListWire Servers);
