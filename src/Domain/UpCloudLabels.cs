using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The mark every server of this plugin carries, and the one rule that decides whether a server
/// is one of them at all.
/// </summary>
public static class UpCloudLabels
{
    /// <summary>The key every mark of this plugin has.</summary>
    public const string ServiceKey = "hostpanel_service";

    /// <summary>
    /// Key and value are joined without escaping. The value is only the invariant digits of the id,
    /// with a minus sign for a negative id, so it never holds this separator.
    /// </summary>
    private const string FilterSeparator = "=";

    /// <summary>
    /// The mark of one service, exactly as it is put on a server and compared in every answer.
    /// </summary>
    /// <param name="serviceId">The number of the service.</param>
    /// <returns>The mark.</returns>
    public static UpCloudLabel ForService(int serviceId) => new(ServiceKey, serviceId.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Restricts a listing of the platform to one service.
    /// </summary>
    /// <param name="serviceId">The number of the service.</param>
    /// <returns>The text for the restricting parameter of the listing.</returns>
    public static string FilterFor(int serviceId)
    {
        // Built from ForService so the filter text and the mark put on a server cannot drift
        // apart. For example, service 42 gives "hostpanel_service=42".
        UpCloudLabel label = ForService(serviceId);
        return label.Key + FilterSeparator + label.Value;
    }

    /// <summary>
    /// Decides whether a server is one of those of one service: only an exact match counts, a
    /// mark that merely contains the asked value does not.
    /// </summary>
    /// <param name="labels">The marks of the server.</param>
    /// <param name="serviceId">The number of the service.</param>
    /// <returns>Whether the server is the service's.</returns>
    public static bool IsOwnedBy(IReadOnlyList<UpCloudLabel> labels, int serviceId)
    {
        UpCloudLabel wanted = ForService(serviceId);
        // Record equality compares key and value ordinally and in full, so a mark "420" never
        // counts for service 42.
        return labels.Any(label => label == wanted);
    }
}
