/*
 * Deserializes the outer JSON object whose "account" property holds the account.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

internal sealed record UpCloudAccountEnvelopeWire(
    [property: JsonPropertyName("account")] UpCloudAccountWire Account);
