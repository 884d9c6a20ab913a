/*
 * Reads only a zone's id from upCloud JSON; the id may be null.
 */
namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record UpCloudZoneWire([property: JsonPropertyName("id")] string? Id);
