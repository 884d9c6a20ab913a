using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The keys under which the plugin's own state marks are kept at the platform.
/// </summary>
public static class UpCloudMarkKeys
{
    /// <summary>The beginning every key of the plugin's own state marks has.</summary>
    public const string Prefix = "server:";

    /// <summary>
    /// The value a mark that is set at all stands at.
    /// </summary>
    public const string SetValue = "1";

    private const string SuspendedWord = "suspended";
    private const string RebuildingWord = "rebuilding";

    /// <summary>
    /// The key of one of a server's own state marks.
    /// </summary>
    /// <param name="id">The server's identity at the platform.</param>
    /// <param name="mark">The mark.</param>
    /// <returns>The key.</returns>
    /// <exception cref="InvalidOperationException">The mark is a value the code does not handle.</exception>
    public static string For(Guid id, UpCloudMark mark)
    {
        // A number cast into the enum outside its named values throws here instead of producing a
        // key with no word.
        string word = mark switch
        {
            UpCloudMark.Suspended => SuspendedWord,
            UpCloudMark.Rebuilding => RebuildingWord,
            _ => throw new InvalidOperationException("The mark is a value this code does not handle.")
        };
        // Gives "server:", the id as UpCloudReferences.Format writes it, then ":suspended" or
        // ":rebuilding". Keys made earlier match only while that id text stays the same.
        return Prefix + UpCloudReferences.Format(id) + ":" + word;
    }
}
