using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// Which datacentre new servers are built in.
/// </summary>
public static class UpCloudZones
{
    /// <summary>The longest zone name UpCloud accepts.</summary>
    public const int MaxLength = 64;

    /// <summary>
    /// The location id wins when given, then the <c>zone</c> option, then the configured setting; with none of them
    /// there is no zone.
    /// </summary>
    public static string? Choose(string? locationId, IReadOnlyDictionary<string, string>? options, string? setting)
    {
        // Only whitespace counts as absent, so a blank location id falls through to the option
        // instead of blanking the zone.
        if (!string.IsNullOrWhiteSpace(locationId))
        {
            return locationId.Trim();
        }

        // A missing options dictionary, a missing zone key and a blank value all fall through
        // alike.
        if (options is not null && options.TryGetValue(UpCloudConfigKeys.ZoneOption, out var chosen) && !string.IsNullOrWhiteSpace(chosen))
        {
            return chosen.Trim();
        }

        // Every branch trims, but none checks the result against IsValid.
        return string.IsNullOrWhiteSpace(setting) ? null : setting.Trim();
    }

    /// <summary>
    /// Zone names are <c>fi-hel1</c>-shaped: at least two lowercase letters, digits and hyphens, neither starting nor
    /// ending with a hyphen.
    /// </summary>
    public static bool IsValid(string zone) =>
        zone is [_, _, ..] && zone.Length <= MaxLength && zone[0] is not '-' && zone[^1] is not '-'
        && zone.All(character => character is >= 'a' and <= 'z' || character is >= '0' and <= '9' || character == '-');
}
