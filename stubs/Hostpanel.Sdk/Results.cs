// Stands in for the hosting panel's plugin SDK (Hostpanel.Sdk), which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Results;

/// <summary>A job's answer that carries a value when it is done.</summary>
public sealed record ValueResult<T, TReason>(PanelOutcome Outcome, T? Value, TReason? Reason) where TReason : struct
{
    public static ValueResult<T, TReason> Done(T value) => new(PanelOutcome.Done, value, null);

    public static ValueResult<T, TReason> AlreadyDone(T value) => new(PanelOutcome.AlreadyDone, value, null);

    public static ValueResult<T, TReason> Pending() => new(PanelOutcome.Pending, default, null);

    public static ValueResult<T, TReason> Refused(TReason reason) => new(PanelOutcome.Refused, default, reason);

    public static ValueResult<T, TReason> NotSupported() => new(PanelOutcome.NotSupported, default, null);
}

/// <summary>The answer of a connection test.</summary>
public sealed record PanelConnectionTestResult(PanelConnectionOutcome Outcome)
{
    public static PanelConnectionTestResult Succeeded() => new(PanelConnectionOutcome.Connected);

    public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) => new(outcome);
}

/// <summary>One account the plugin found at its platform.</summary>
public sealed record PanelAccount(
    string Reference, string Hostname, string State, string Plan, string Location, string? Ipv4Address, string? Ipv6Address);

/// <summary>One page of accounts and the cursor of the next, or a refusal.</summary>
public sealed record PanelAccountListResult(
    IReadOnlyList<PanelAccount> Accounts, string? NextCursor, PanelRefusalReason? Reason)
{
    public static PanelAccountListResult Page(IReadOnlyList<PanelAccount> accounts, string? nextCursor) =>
        new(accounts, nextCursor, null);

    public static PanelAccountListResult Refused(PanelRefusalReason reason) => new([], null, reason);
}
