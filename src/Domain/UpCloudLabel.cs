namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// A mark the platform files with a server, the same way in the request and in every answer.
/// </summary>
/// <param name="Key">The key of the mark.</param>
/// <param name="Value">The value the mark holds.</param>
public sealed record UpCloudLabel(string Key, string Value);
