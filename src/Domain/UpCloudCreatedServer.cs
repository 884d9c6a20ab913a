namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
///     One created upCloud server and the root password that only the create response contains.
///     The password must never surface in logs or exceptions; callers that persist or log the
///     fields must copy only <see cref="UpCloudServer.Reference" />.
/// </summary>
public sealed record UpCloudCreatedServer(UpCloudServer Server, string Password)
{
    /// <inheritdoc />
    public override string ToString()
    {
        // Replaces the record's generated ToString, which would print Password; only the server's
        // Reference is shown.
        return $"UpCloudCreatedServer {{ Server = {Server.Reference}, Password = *** }}";
    }
}
