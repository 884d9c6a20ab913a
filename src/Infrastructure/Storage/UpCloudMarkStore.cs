/*
 * Persists per-id flags and short string values in the plugin store, with one key per id and mark
 * kind. A flag counts as set whenever any value exists at its key. So IsSetAsync also reports true
 * for a mark that WriteAsync filled with its own value. ClearAsync removes every mark kind for one
 * id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.UpCloud.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Storage;

/// <summary>
/// Marks kept in the SDK plugin store, so they survive worker restarts.
/// Keys come from <see cref="UpCloudMarkKeys"/>, never restated.
/// </summary>
internal sealed class UpCloudMarkStore : IUpCloudMarks
{
    private readonly IPluginStore _store;

    public UpCloudMarkStore(IPluginStore store)
    {
        _store = store;
    }

    public async Task<bool> IsSetAsync(Guid id, UpCloudMark mark, CancellationToken ct)
        => await _store.GetAsync(UpCloudMarkKeys.For(id, mark), ct) is not null;

    public async Task SetAsync(Guid id, UpCloudMark mark, bool present, CancellationToken ct)
    {
        var key = UpCloudMarkKeys.For(id, mark);
        if (present)
        {
            // Only the key's presence matters, so every flag stores the same shared constant.
            await _store.SetAsync(key, UpCloudMarkKeys.SetValue, ct);
        }
        else
        {
            await _store.RemoveAsync(key, ct);
        }
    }

    public Task<string?> ReadAsync(Guid id, UpCloudMark mark, CancellationToken ct)
        => _store.GetAsync(UpCloudMarkKeys.For(id, mark), ct);

    public Task WriteAsync(Guid id, UpCloudMark mark, string value, CancellationToken ct)
    {
        // Null or empty text is refused here instead of being written.
        ArgumentException.ThrowIfNullOrEmpty(value);
        return _store.SetAsync(UpCloudMarkKeys.For(id, mark), value, ct);
    }

    public async Task ClearAsync(Guid id, CancellationToken ct)
    {
        // The loop walks the enum's values, so a mark kind added to the enum is cleared without
        // changing this method.
        foreach (var mark in Enum.GetValues<UpCloudMark>())
        {
            await _store.RemoveAsync(UpCloudMarkKeys.For(id, mark), ct);
        }
    }
}
