using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The one spelling of an id in paths, marks and panel references: lowercase and hyphenated.
/// </summary>
public static class UpCloudReferences
{
    private const string IdFormat = "D";

    /// <summary>Writes the id, for example "00e4a1c2-5b1e-4f0c-9d7e-3a2b1c0d9e8f".</summary>
    public static string Format(Guid id) => id.ToString(IdFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads an id back. Only the spelling Format writes is accepted, so one id never stands
    /// under two keys; an uppercase or unhyphenated id, or nothing, is refused.
    /// </summary>
    public static bool TryParse([NotNullWhen(true)] string? text, out Guid id)
    {
        if (Guid.TryParseExact(text, IdFormat, out id) && text == Format(id))
        {
            return true;
        }

        id = Guid.Empty;
        return false;
    }
}
