namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The wish to have a new server created.
/// </summary>
/// <param name="Name">The name chosen for the server.</param>
/// <param name="Zone">The zone the server is to stand in.</param>
/// <param name="Plan">The plan the server is to have.</param>
/// <param name="Template">The prepared image the server is built from.</param>
/// <param name="ServiceId">The service the server is held for.</param>
/// <param name="SshPublicKey">The public key for logging in.</param>
public sealed record UpCloudNewServer(string Name, string Zone, UpCloudPlan Plan, UpCloudTemplate Template, int ServiceId, string SshPublicKey);
