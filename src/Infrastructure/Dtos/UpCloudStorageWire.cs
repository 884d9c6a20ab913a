/*
 * Holds one storage object as read from upCloud JSON, keyed by its snake_case property names.
 */
namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

using System.Text.Json.Serialization;

/// <summary>
/// Every field is nullable, so absent JSON properties read as null.
/// </summary>
internal sealed record UpCloudStorageWire(
    [property: JsonPropertyName("uuid")] string? Uuid,
    [property: JsonPropertyName("title")] string? Title,
    [property: JsonPropertyName("type")] string? Type,
    [property: JsonPropertyName("state")] string? State,
    [property: JsonPropertyName("template_type")] string? TemplateType);
