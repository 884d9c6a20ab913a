/*
 * Unwraps the nested storages-then-storage JSON shape of an upCloud storage list into records.
 */
namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record UpCloudStorageListWire(
    [property: JsonPropertyName("storage")] IReadOnlyList<UpCloudStorageWire> Storage);

/// <summary>
/// The outer object; the list sits at storages.storage.
/// </summary>
internal sealed record UpCloudStoragesEnvelopeWire(
    [property: JsonPropertyName("storages")] UpCloudStorageListWire Storages);
