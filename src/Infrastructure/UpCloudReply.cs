using System.Net;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;

/// <summary>A successful UpCloud answer, kept as the platform gave it.</summary>
/// <remarks>
/// <para>
/// Only the status and the body text are kept after the body is read —
/// <see cref="UpCloudSender"/> classifies the status and disposes of the response.
/// </para>
/// </remarks>
internal sealed record UpCloudReply(HttpStatusCode Status, string Text)
{
    /// <summary>Keeps the body out of logs that print the record.</summary>
    public override string ToString() => $"UpCloudReply {{ Status = {(int)Status}, Text = *** }}";
}
