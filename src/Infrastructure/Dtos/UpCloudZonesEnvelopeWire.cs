/*
 * Unwraps the nested zones-then-zone JSON shape of an upCloud zone list down to the zone records.
 */
namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record UpCloudZoneListWire(
    [property: JsonPropertyName("zone")] IReadOnlyList<UpCloudZoneWire> Zone);

internal sealed record UpCloudZonesEnvelopeWire(
    [property: JsonPropertyName("zones")] UpCloudZoneListWire Zones);
