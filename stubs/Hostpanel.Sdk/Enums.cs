// Stands in for the hosting panel's plugin SDK (Hostpanel.Sdk), which no registry serves.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>How a plugin answered one job.</summary>
public enum PanelOutcome
{
    Done = 1,
    AlreadyDone,
    Pending,
    Refused,
    NotSupported
}

/// <summary>Why a plugin refused a job.</summary>
public enum PanelRefusalReason
{
    Denied = 1,
    NotSupported,
    NotFound,
    Suspended,
    InvalidCursor,
    UnsupportedName,
    UnsupportedPackage,
    UnsupportedImage,
    InvalidCredentials,
    AccessDenied,
    LimitReached
}

/// <summary>What a connection test found.</summary>
public enum PanelConnectionOutcome
{
    Connected = 1,
    InvalidCredentials,
    LimitReached
}
