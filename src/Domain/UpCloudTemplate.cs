using System;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// An OS template the panel can install from, and whether it enables cloud-init.
/// </summary>
public sealed record UpCloudTemplate(Guid Id, string Title, bool IsCloudInit)
{
    /// <summary>The value the panel stores—simply the template's id.</summary>
    public string Reference => UpCloudReferences.Format(Id);
}
