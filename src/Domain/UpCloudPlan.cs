namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// A plan of the platform's own catalogue, under the name the catalogue gives it.
/// </summary>
/// <param name="Name">The name of the plan.</param>
/// <param name="CoreNumber">How many cores it has.</param>
/// <param name="MemoryMebibytes">How much memory it has, in mebibytes.</param>
/// <param name="StorageGibibytes">How big the disk is, in gibibytes, or 0 where the plan has no disk.</param>
/// <param name="StorageTier">The kind of storage the disk lies on, or nothing where the plan has no disk.</param>
public sealed record UpCloudPlan(string Name, int CoreNumber, long MemoryMebibytes, long StorageGibibytes, string? StorageTier)
{
    /// <summary>Whether the plan has a disk at all.</summary>
    public bool HasDisk => StorageGibibytes > 0 && !string.IsNullOrWhiteSpace(StorageTier);
}
