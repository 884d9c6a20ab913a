namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;

/// <summary>The upCloud API deadline and body cap, one fixed set and never settings.</summary>
internal sealed record UpCloudLimits(TimeSpan Deadline, int MaxBodyBytes)
{
    private const int DeadlineSeconds = 30;
    /// <summary>
    /// 4 MiB is 4,194,304 bytes, well within int range.
    /// </summary>
    private const int BodyBytes = 4 * 1024 * 1024;

    /// <summary>30 seconds and 4 MB.</summary>
    public static UpCloudLimits Default { get; } = new(TimeSpan.FromSeconds(DeadlineSeconds), BodyBytes);
}
