namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The wish to have a server's one disk replaced by a fresh clone of a template.
/// </summary>
/// <param name="ServerId">The server to rebuild.</param>
/// <param name="TemplateId">The template the new disk is cloned from.</param>
/// <param name="DiskId">The disk that is detached and deleted.</param>
/// <param name="SshPublicKey">The public key for logging in to the rebuilt server.</param>
public sealed record UpCloudRebuild(Guid ServerId, Guid TemplateId, Guid DiskId, string SshPublicKey);
