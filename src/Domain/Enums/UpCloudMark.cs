namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;

/// <summary>
/// One of the plugin's own marks on a server: <see cref="Suspended"/> records that the module
/// suspended the service; <see cref="Rebuilding"/> carries an in-flight rebuild's details.
/// </summary>
public enum UpCloudMark
{
    /// <summary>The suspend marker.</summary>
    Suspended = 1,

    /// <summary>The in-flight rebuild marker.</summary>
    Rebuilding
}
