// Stands in for the hosting panel's plugin SDK (Hostpanel.Sdk), which no registry serves.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>What every provisioning plugin the panel loads is built on: its logger and its settings.</summary>
public abstract class ProvisioningProviderBase
{
    private readonly IConfiguration _configuration;

    protected ProvisioningProviderBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        _configuration = configuration;
        Logger = logger;
    }

    protected ILogger Logger { get; }

    /// <summary>The panel's setting for <paramref name="key"/>, or null where none is set.</summary>
    protected string? GetConfig(string key) => _configuration[key];
}
