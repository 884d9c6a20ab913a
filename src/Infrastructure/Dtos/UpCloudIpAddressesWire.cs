/*
 * Records for a JSON object whose "ip_address" key holds a list of entries, each carrying access,
 * address and family as plain strings.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudIpAddressesWire(
    [property: JsonPropertyName("ip_address")]
    IReadOnlyList<UpCloudIpAddressWire> IpAddress);

internal sealed record UpCloudIpAddressWire(
    [property: JsonPropertyName("access")]
    string Access,
    [property: JsonPropertyName("address")]
    string Address,
    [property: JsonPropertyName("family")]
    string Family);
