using System.Net;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Exceptions;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The platform names its own failures by a code text of its own. This class holds what those
/// names may be and what each failure turns into.
/// </summary>
public static class UpCloudErrors
{
    /// <summary>The fixed name for a failure caused by too little credit on the account.</summary>
    public const string InsufficientCredits = "INSUFFICIENT_CREDITS";

    /// <summary>The ending of every name of a resource the platform did not find.</summary>
    public const string NotFoundSuffix = "_NOT_FOUND";

    /// <summary>The ending of every name of a failure about access.</summary>
    public const string ForbiddenSuffix = "_FORBIDDEN";

    /// <summary>The ending of every name of a failure about a limit on the account.</summary>
    public const string LimitSuffix = "_LIMIT_REACHED";

    /// <summary>
    /// Upper bound used by IsCode, which gates Classify. A text longer than 64 characters, or one
    /// holding a lowercase letter, space or any other sign, gets no kind whatever the status. A
    /// text that passes is matched by its ending or in full. For example, 404 with
    /// "SERVER_NOT_FOUND" is NotFound, 404 with "INSUFFICIENT_CREDITS" is none, and 401 is
    /// AccessDenied for any text of the right shape.
    /// </summary>
    private const int MaxCodeLength = 64;

    /// <summary>
    /// Tells whether a text has the shape of a name at all.
    /// </summary>
    /// <param name="code">The text the platform sent, with nothing decided about it before.</param>
    /// <returns>Whether the text is 1 to 64 characters of uppercase letters, digits and underscores.</returns>
    public static bool IsCode(string? code) =>
        code is { Length: > 0 and <= MaxCodeLength } && code.All(static character =>
            character is >= 'A' and <= 'Z' or >= '0' and <= '9' or '_');

    /// <summary>
    /// Decides what kind of failure a status together with a name names. Nothing is decided
    /// where the name does not have the shape of a name.
    /// </summary>
    /// <param name="httpStatus">The answering status.</param>
    /// <param name="code">The name; nothing has been decided about it yet.</param>
    /// <returns>The kind of failure, or none if no kind covers the pair.</returns>
    public static UpCloudFailure? Classify(HttpStatusCode httpStatus, string? code) =>
        !IsCode(code) ? null : httpStatus switch
        {
            HttpStatusCode.NotFound when code!.EndsWith(NotFoundSuffix, StringComparison.Ordinal) => UpCloudFailure.NotFound,
            HttpStatusCode.Unauthorized => UpCloudFailure.AccessDenied,
            HttpStatusCode.Forbidden when code!.EndsWith(ForbiddenSuffix, StringComparison.Ordinal) => UpCloudFailure.AccessDenied,
            HttpStatusCode.Forbidden when code!.EndsWith(LimitSuffix, StringComparison.Ordinal) => UpCloudFailure.LimitReached,
            HttpStatusCode.PaymentRequired when code == InsufficientCredits => UpCloudFailure.LimitReached,
            _ => null
        };

    /// <summary>
    /// Turns a failure into the refusal the interface tier shows.
    /// </summary>
    /// <param name="failure">The failure the panel speaks in.</param>
    /// <returns>The refusal reason.</returns>
    /// <exception cref="UpCloudApiException">The failure is no refusal.</exception>
    public static PanelRefusalReason ToRefusal(UpCloudFailure failure) => failure switch
    {
        UpCloudFailure.AccessDenied => PanelRefusalReason.AccessDenied,
        UpCloudFailure.LimitReached => PanelRefusalReason.LimitReached,
        _ => throw new UpCloudApiException(UpCloudApiFailureKind.Unexpected, "the platform answered something that is no refusal where a refusal was expected")
    };

    /// <summary>
    /// Turns a failure with no place of its own among the failures the panel speaks in into its
    /// kind: rate limited or unsettled for trying later, server error for the platform's own faults.
    /// </summary>
    /// <param name="httpStatus">The answering status.</param>
    /// <returns>The kind; everything else is unexpected.</returns>
    public static UpCloudApiFailureKind KindOf(HttpStatusCode httpStatus) => httpStatus switch
    {
        HttpStatusCode.TooManyRequests => UpCloudApiFailureKind.RateLimited,
        HttpStatusCode.Conflict => UpCloudApiFailureKind.Unsettled,
        _ when (int)httpStatus >= 500 => UpCloudApiFailureKind.ServerError,
        _ => UpCloudApiFailureKind.Unexpected
    };
}
