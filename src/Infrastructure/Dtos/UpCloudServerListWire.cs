/*
 * Maps a JSON array under the singular server key to a read-only list of servers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudServerListWire(
    [property: JsonPropertyName("server")] IReadOnlyList<UpCloudServerWire> Server);
