namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// One page of a listing of the platform, with where the next piece may be asked for.
/// </summary>
/// <typeparam name="T">What the page is made up of.</typeparam>
/// <param name="Items">What the page is made up of.</param>
/// <param name="NextCursor">Where the next piece is asked for, or nothing where it was the last.</param>
public sealed record UpCloudPage<T>(IReadOnlyList<T> Items, string? NextCursor);
