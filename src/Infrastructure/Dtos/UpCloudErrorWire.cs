/*
 * Records for reading an error response, where the error code string sits inside an "error"
 * object.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudErrorEnvelopeWire(
    [property: JsonPropertyName("error")]
    UpCloudErrorWire Error);

internal sealed record UpCloudErrorWire(
    [property: JsonPropertyName("error_code")]
    string ErrorCode);
