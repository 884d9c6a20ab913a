namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;

/// <summary>
///     The polling budgets for a long-running upCloud change or removal; polling is never infinite.
/// </summary>
public static class UpCloudPolling
{
    /// <summary>The delay between two polls of an object that is still busy.</summary>
    public const int IntervalSeconds = 3;

    /// <summary>The maximum wait for one change or removal.</summary>
    public const int ChangeSeconds = 90;

    /// <summary>The maximum wait for a clean soft shutdown of a running server.</summary>
    public const int SoftStopSeconds = 60;

    /// <summary><see cref="IntervalSeconds" /> as a time span.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(IntervalSeconds);

    /// <summary><see cref="ChangeSeconds" /> as a time span.</summary>
    public static readonly TimeSpan ChangeWait = TimeSpan.FromSeconds(ChangeSeconds);
}
