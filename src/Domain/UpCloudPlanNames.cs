namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The shape a plan's name must keep, so that a name that does not keep it fails before
/// anything is asked of the platform at all.
/// </summary>
public static class UpCloudPlanNames
{
    /// <summary>The longest a name may be.</summary>
    public const int MaxLength = 64;

    /// <summary>
    /// Decides whether a name keeps the shape: up to 64 characters of ASCII letters, digits
    /// and hyphens.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Whether the name keeps the shape.</returns>
    public static bool IsValid(string name) =>
        !string.IsNullOrEmpty(name)
        && name.Length <= MaxLength
        && name.All(static character => char.IsAsciiLetterOrDigit(character) || character == '-');
}
