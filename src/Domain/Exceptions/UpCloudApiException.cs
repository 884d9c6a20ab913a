/*
 * Describes a failed UpCloud call. Each constructor builds the message from the operation name,
 * HTTP status and problem text it is given, and stores the kind unchanged for callers to branch
 * on.
 */
using System;
using System.Net;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain.Exceptions;

/// <summary>
/// A call to UpCloud failed. <see cref="Kind" /> says whether the panel can recover.
/// </summary>
public sealed class UpCloudApiException : Exception
{
    public UpCloudApiException(UpCloudApiFailureKind kind, string problem) : base($"UpCloud: {problem}.")
    {
        Kind = kind;
    }

    public UpCloudApiException(UpCloudApiFailureKind kind, string operation, string problem) : base($"UpCloud {operation}: {problem}.")
    {
        Kind = kind;
    }

    /// <summary>
    /// Casting to int makes the message read "HTTP 404" instead of the enum name "NotFound".
    /// </summary>
    public UpCloudApiException(UpCloudApiFailureKind kind, string operation, HttpStatusCode httpStatus, string problem)
        : base($"UpCloud {operation} failed with HTTP {(int)httpStatus}: {problem}.")
    {
        Kind = kind;
    }

    public UpCloudApiFailureKind Kind { get; }
}
