using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Application.Interfaces;

/// <summary>
/// Reads and writes the plugin's marks on one server.
/// </summary>
public interface IUpCloudMarks
{
    /// <summary>
    /// For a presence mark such as Suspended. A value mark such as Rebuilding is read with
    /// ReadAsync, which gives null when it is not set.
    /// </summary>
    Task<bool> IsSetAsync(Guid id, UpCloudMark mark, CancellationToken ct);

    /// <summary>Adds or removes a marker.</summary>
    Task SetAsync(Guid id, UpCloudMark mark, bool present, CancellationToken ct);

    /// <summary>A value mark's text, or null where it is not set.</summary>
    Task<string?> ReadAsync(Guid id, UpCloudMark mark, CancellationToken ct);

    /// <summary>Sets a value mark.</summary>
    Task WriteAsync(Guid id, UpCloudMark mark, string? value, CancellationToken ct);

    /// <summary>Removes the plugin's marks from the server.</summary>
    Task ClearAsync(Guid id, CancellationToken ct);
}
