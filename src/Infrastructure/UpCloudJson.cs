using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;

/// <summary>The one encoding both directions of a conversation with UpCloud share.</summary>
/// <remarks>
/// Request bodies are serialised and answers are decoded with these options, so a
/// change to them reaches every place that writes or reads the wire contracts at once.
/// </remarks>
internal static class UpCloudJson
{
    /// <summary>The one encoding every UpCloud wire exchange shares.</summary>
    /// <remarks>
    /// It is left at the defaults of <see cref="JsonSerializerOptions"/>: the names the
    /// wire uses are carried by each contract.
    /// </remarks>
    public static readonly JsonSerializerOptions Options = new();
}
