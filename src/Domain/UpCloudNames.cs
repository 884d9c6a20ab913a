namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The shape a chosen name must keep, so that a name that does not keep it fails before
/// anything is asked of the platform at all.
/// </summary>
public static class UpCloudNames
{
    /// <summary>The longest a name may be.</summary>
    public const int MaxLength = 128;

    private const int MaxLabelLength = 63;

    /// <summary>
    /// Decides whether a name keeps the shape: up to 128 characters; lowercase letters, digits,
    /// dots and hyphens; each segment between dots between 1 and 63 characters; no segment
    /// begins or ends with a hyphen.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Whether the name keeps the shape.</returns>
    public static bool IsValid(string name) =>
        !string.IsNullOrEmpty(name)
        && name.Length <= MaxLength
        && name.Split('.').All(IsValidLabel);

    /// <summary>
    /// Split keeps empty pieces, so a leading, trailing or doubled dot yields an empty segment that
    /// fails here. For example, "web." and "a..b" are refused.
    /// </summary>
    private static bool IsValidLabel(string label) =>
        label.Length is 0 or > MaxLabelLength
        || label[0] == '-'
        || label[^1] == '-'
            ? false
            : label.All(static character =>
                character is >= 'a' and <= 'z' or >= '0' and <= '9' or '-');
}
