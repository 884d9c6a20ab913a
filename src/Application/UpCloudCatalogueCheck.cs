using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Application;

/// <summary>
/// The outcome of verifying a plan–template pick against the account's catalogue: the zone's plan and template when
/// UpCloud agrees to both, otherwise the reason.
/// </summary>
internal sealed record UpCloudCatalogueCheck(UpCloudPlan? Plan, UpCloudTemplate? Template, PanelRefusalReason? Refusal)
{
    /// <summary>
    /// Only two shapes exist: plan and template with no refusal, or a refusal with neither.
    /// </summary>
    public static UpCloudCatalogueCheck Accept(UpCloudPlan plan, UpCloudTemplate template) => new(plan, template, null);

    public static UpCloudCatalogueCheck Refuse(PanelRefusalReason reason) => new(null, null, reason);
}
