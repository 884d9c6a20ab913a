namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

/// <summary>Why an API call failed at the transport level.</summary>
public enum UpCloudApiFailureKind
{
    /// <summary>Anything else the link produced (an unreadable reply, a client-side bug).</summary>
    Unexpected = 1,

    /// <summary>429: the account's request budget for the window is spent.</summary>
    RateLimited,

    /// <summary>A 5xx the API gave the request.</summary>
    ServerError,

    /// <summary>The host could not be reached at all.</summary>
    Unreachable,

    /// <summary>The connection or the call timed out.</summary>
    TimedOut,

    /// <summary>
    /// The account accepted a write but never showed it: the read-after-write wait ran out.
    /// </summary>
    Unsettled
}
