// The start: a short host that does the hosting panel's part. It starts the UpCloud stand-in,
// loads UpCloudProvisioningProvider as the panel does, and runs one command a line from
// standard input (see README.md), printing one line for each. The plugin's log goes to stderr.
using System.Collections;
using System.Globalization;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.Store;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.UpCloud.Application;
using UpCloudApi;

IConfiguration configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
await using UpCloudApiStandIn upCloud = await UpCloudApiStandIn.StartAsync();
using ILoggerFactory logging = LoggerFactory.Create(builder =>
    builder.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));
UpCloudProvisioningProvider provider = new(
    configuration, logging.CreateLogger<UpCloudProvisioningProvider>(), upCloud.Transport, new InMemoryPluginStore());
PanelServerConnection server = new(
    "api.upcloud.com", null, true, configuration["token"] ?? UpCloudApiStandIn.DefaultToken, null, null);
CancellationToken ct = CancellationToken.None;

// The panel's record of each service: the reference create returned for it.
Dictionary<int, string> references = [];

while (Console.ReadLine() is { } line)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }

    try
    {
        Console.WriteLine(await RunAsync(words));
    }
    catch (Exception exception)
    {
        Console.WriteLine(exception.Message);
    }
}

async Task<string> RunAsync(string[] words)
{
    VirtualServerCatalogContext catalog = new(server);
    switch (words[0])
    {
        case "images": return Show(await provider.ListImagesAsync(catalog, ct));
        case "plans": return Show(await provider.ListPlansAsync(catalog, ct));
        case "locations": return Show(await provider.ListLocationsAsync(catalog, ct));
        case "test": return (await provider.TestServerConnectionAsync(new(server), ct)).Outcome.ToString();
        case "list":
            PanelAccountListResult listed = await provider.ListServersAsync(new(server, words.ElementAtOrDefault(1)), ct);
            return listed.Reason is { } reason
                ? $"{PanelOutcome.Refused}: {reason}"
                : $"{listed.Accounts.Count} servers: {Describe(listed.Accounts)}; next cursor: {listed.NextCursor ?? "none"}";
    }

    int serviceId = int.Parse(words[1], CultureInfo.InvariantCulture);
    PanelService service = new(serviceId, references.GetValueOrDefault(serviceId));
    PanelAccountContext account = new(server, service);
    switch (words[0])
    {
        case "create":
            ValueResult<VirtualServerInstance, PanelRefusalReason> created = await provider.CreateServerAsync(
                new(server, service, words[2], new PanelPackage(words[3]), words[4], Rest(words, 6),
                    words[5] == "-" ? null : words[5], null), ct);
            if (created.Value is { } instance)
            {
                references[serviceId] = instance.Reference;
            }

            return Show(created);
        case "start": return ShowAction(await provider.StartServerAsync(account, ct));
        case "stop": return ShowAction(await provider.StopServerAsync(account, ct));
        case "poweroff": return ShowAction(await provider.PowerOffServerAsync(account, ct));
        case "reboot": return ShowAction(await provider.RebootServerAsync(account, ct));
        case "suspend": return ShowAction(await provider.SuspendServerAsync(new(server, service), ct));
        case "unsuspend": return ShowAction(await provider.UnsuspendServerAsync(account, ct));
        case "terminate": return ShowAction(await provider.TerminateServerAsync(new(server, service), ct));
        case "resetpassword": return Show(await provider.ResetRootPasswordAsync(new(server, service), ct));
        case "console": return Show(await provider.CreateConsoleSessionAsync(account, ct));
        case "usage": return Show(await provider.GetServerUsageAsync(account, ct));
        case "rebuild": return Show(await provider.RebuildServerAsync(new(server, service, words[2], Rest(words, 3)), ct));
        case "changeplan": return ShowAction(await provider.ChangePlanAsync(new(server, service, new PanelPackage(words[2])), ct));
        default: return "unknown command: " + words[0];
    }
}

// A public key holds spaces, so it is the rest of the line.
static string? Rest(string[] words, int from) => words.Length > from ? string.Join(' ', words[from..]) : null;

static string Show<T>(ValueResult<T, PanelRefusalReason> result) =>
    result.Reason is { } reason ? $"{result.Outcome}: {reason}"
    : result.Value is null ? result.Outcome.ToString()
    : $"{result.Outcome}: {Describe(result.Value)}";

static string ShowAction(PanelActionResult result) =>
    result.Reason is { } reason ? $"{result.Outcome}: {reason}" : result.Outcome.ToString();

static string Describe(object? value) =>
    value is IEnumerable items and not string ? string.Join("; ", items.Cast<object>()) : $"{value}";
