namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

/// <summary>
/// Why a link call failed: the module sees one of these and maps it to its own words.
/// </summary>
public enum UpCloudFailure
{
    /// <summary>The server is not there.</summary>
    NotFound = 1,

    /// <summary>The account refused the call (bad credentials, missing role).</summary>
    AccessDenied,

    /// <summary>A request budget is spent; back off and retry.</summary>
    LimitReached,

    /// <summary>
    /// The account accepted the work but never settled it: the read-after-write wait ran out.
    /// </summary>
    Unfinished
}
