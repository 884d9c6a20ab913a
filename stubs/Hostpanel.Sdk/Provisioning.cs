// Stands in for the hosting panel's plugin SDK (Hostpanel.Sdk), which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Provisioning;

/// <summary>The panel's outbound HTTP, handed to plugins so that they open no sockets of their own.</summary>
public interface IPanelTransport
{
    HttpClient CreateClient();
}

/// <summary>A server connection as the panel's administrator configured it.</summary>
public sealed record PanelServerConnection(
    string Hostname, int? Port, bool UseSsl, string? ApiToken, string? Username, string? Password);

/// <summary>The panel's service; ProvisioningRef is what create returned for it.</summary>
public sealed record PanelService(int ServiceId, string? ProvisioningRef);

/// <summary>A package of the panel's catalogue.</summary>
public sealed record PanelPackage(string Name);

public sealed record PanelAccountContext(PanelServerConnection Server, PanelService Service);

public sealed record PanelSuspendContext(PanelServerConnection Server, PanelService Service);

public sealed record PanelTerminateContext(PanelServerConnection Server, PanelService Service);

public sealed record PanelChangePackageContext(PanelServerConnection Server, PanelService Service, PanelPackage Package);

public sealed record PanelChangePasswordContext(PanelServerConnection Server, PanelService Service);

public sealed record PanelTestConnectionContext(PanelServerConnection Server);

public sealed record PanelListAccountsContext(PanelServerConnection Server, string? Cursor);

/// <summary>The answer of a job that carries no value.</summary>
public sealed record PanelActionResult(PanelOutcome Outcome, PanelRefusalReason? Reason)
{
    public static PanelActionResult Done() => new(PanelOutcome.Done, null);

    public static PanelActionResult AlreadyDone() => new(PanelOutcome.AlreadyDone, null);

    public static PanelActionResult Pending() => new(PanelOutcome.Pending, null);

    public static PanelActionResult Refused(PanelRefusalReason reason) => new(PanelOutcome.Refused, reason);
}
