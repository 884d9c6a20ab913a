using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The verdict of a call that returns nothing: accepted, or the failure the platform named.
/// </summary>
public sealed record UpCloudResult
{
    private static readonly UpCloudResult Accepted = new((UpCloudFailure?)null);

    private UpCloudResult(UpCloudFailure? failure) => Failure = failure;

    /// <summary>Why the call failed, or nothing where it was accepted.</summary>
    public UpCloudFailure? Failure { get; }

    public static UpCloudResult Accept() => Accepted;

    public static UpCloudResult Fail(UpCloudFailure failure) => new(failure);
}

/// <summary>
/// The verdict of a call that returns a value: the value, or the failure the platform named.
/// </summary>
/// <typeparam name="T">What the call returns.</typeparam>
public sealed record UpCloudResult<T>
{
    private UpCloudResult(T value, UpCloudFailure? failure)
    {
        Value = value;
        Failure = failure;
    }

    /// <summary>Why the call failed, or nothing where it was accepted.</summary>
    public UpCloudFailure? Failure { get; }

    /// <summary>What the call returned; only read where <see cref="Failure"/> is nothing.</summary>
    public T Value { get; }

    public static UpCloudResult<T> Accept(T value) => new(value, null);

    public static UpCloudResult<T> Fail(UpCloudFailure failure) => new(default!, failure);
}
