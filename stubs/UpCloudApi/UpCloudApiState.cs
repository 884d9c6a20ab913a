// Stands in for UpCloud's REST API (api.upcloud.com/1.3), which can't be reached here: the
// catalogue and the servers live in memory for the life of the process.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace UpCloudApi;

/// <summary>The stand-in's account: a fixed catalogue and the servers made through it.</summary>
internal sealed class UpCloudApiState
{
    public const string CloudInitTemplate = "c5cc8aca-9a96-4669-806b-8df85dbf9ac9";
    public const string PlainTemplate = "569ada29-a70b-4d28-846c-05e97d76fc05";

    private static readonly string[] Zones = ["fi-hel1", "de-fra1", "uk-lon1"];

    private static readonly Plan[] Plans =
    [
        new("1xCPU-1GB", 1, 1024, 25, "maxiops"),
        new("2xCPU-4GB", 2, 4096, 80, "maxiops"),
        new("4xCPU-8GB", 4, 8192, 160, "maxiops"),
        new("NODISK-1xCPU-2GB", 1, 2048, 0, null),
    ];

    private static readonly Template[] Templates =
    [
        new(CloudInitTemplate, "Ubuntu Server 24.04 LTS", "cloud-init"),
        new(PlainTemplate, "Debian GNU/Linux 12", "native"),
    ];

    private readonly Lock _gate = new();
    private readonly List<Server> _servers = [];
    private int _made;

    public IResult Account() => Results.Json(new { account = new { username = "standin" } });

    public IResult ListZones() => Results.Json(new { zones = new { zone = Zones.Select(id => new { id }) } });

    public IResult ListPlans() => Results.Json(new
    {
        plans = new
        {
            plan = Plans.Select(plan => new
            {
                name = plan.Name,
                core_number = plan.Cores,
                memory_amount = plan.Memory,
                storage_size = plan.Storage,
                storage_tier = plan.Tier,
            }),
        },
    });

    public IResult ListTemplates() => Results.Json(new
    {
        storages = new
        {
            storage = Templates.Select(template => new
            {
                uuid = template.Uuid,
                title = template.Title,
                type = "template",
                state = "online",
                template_type = template.Kind,
            }),
        },
    });

    /// <summary>The servers whose label matches <c>key=value</c>, one page of them.</summary>
    public IResult ListServers(string? label, int? limit, int? offset)
    {
        lock (_gate)
        {
            IEnumerable<Server> found = _servers;
            if (label?.Split('=', 2) is [var key, var value])
            {
                found = found.Where(server => server.Labels.Any(pair => pair.Key == key && pair.Value == value));
            }

            found = found.Skip(offset ?? 0).Take(limit ?? 100);
            return Results.Json(new { servers = new { server = found.Select(Show).ToList() } });
        }
    }

    public IResult GetServer(string uuid) => OnServer(uuid, server => Answer(server));

    public IResult Create(JsonObject body)
    {
        JsonNode? wish = body["server"];
        string zone = Text(wish?["zone"]);
        Plan? plan = Plans.FirstOrDefault(candidate => candidate.Name == Text(wish?["plan"]));
        JsonNode? device = wish?["storage_devices"]?["storage_device"]?[0];
        Template? template = Templates.FirstOrDefault(candidate => candidate.Uuid == Text(device?["storage"]));
        if (!Zones.Contains(zone))
        {
            return Error(StatusCodes.Status400BadRequest, "ZONE_INVALID");
        }

        if (plan is null)
        {
            return Error(StatusCodes.Status400BadRequest, "PLAN_INVALID");
        }

        if (template is null)
        {
            return Error(StatusCodes.Status404NotFound, "STORAGE_NOT_FOUND");
        }

        lock (_gate)
        {
            int number = ++_made;
            Server server = new()
            {
                Uuid = Guid.NewGuid().ToString(),
                Hostname = Text(wish?["hostname"]),
                Zone = zone,
                Labels = (wish?["labels"]?["label"]?.AsArray() ?? [])
                    .Select(pair => new KeyValuePair<string, string>(Text(pair?["key"]), Text(pair?["value"])))
                    .ToList(),
                Ipv4 = "192.0.2." + ((number - 1) % 254 + 1).ToString(CultureInfo.InvariantCulture),
                Ipv6 = "2001:db8::" + number.ToString("x", CultureInfo.InvariantCulture),
                RemotePort = 5900 + number,
            };
            server.MoveTo(plan);
            server.Disks.Add(new Disk(Guid.NewGuid().ToString(), plan.Storage));
            _servers.Add(server);
            string? password = Text(wish?["login_user"]?["create_password"]) == "yes"
                ? RandomNumberGenerator.GetString("abcdefghijkmnopqrstuvwxyz23456789", 16)
                : null;
            return Answer(server, StatusCodes.Status202Accepted, password);
        }
    }

    public IResult SetState(string uuid, string state) => OnServer(uuid, server =>
    {
        server.State = state;
        return Answer(server, StatusCodes.Status202Accepted);
    });

    /// <summary>A plan change, or remote access turned on with the password sent.</summary>
    public IResult Modify(string uuid, JsonObject body) => OnServer(uuid, server =>
    {
        JsonNode? change = body["server"];
        if (change?["plan"] is { } planName)
        {
            if (Plans.FirstOrDefault(candidate => candidate.Name == Text(planName)) is not { } plan)
            {
                return Error(StatusCodes.Status400BadRequest, "PLAN_INVALID");
            }

            server.MoveTo(plan);
        }

        if (Text(change?["remote_access_enabled"]) == "yes")
        {
            server.RemotePassword = Text(change?["remote_access_password"]);
        }

        return Answer(server, StatusCodes.Status202Accepted);
    });

    /// <summary>The detached disk gives way to a new one cloned from the template.</summary>
    public IResult Rebuild(string uuid, JsonObject body) => OnServer(uuid, server =>
    {
        JsonNode? rebuild = body["server_rebuild"];
        Template? template = Templates.FirstOrDefault(candidate => candidate.Uuid == Text(rebuild?["clone_source"]));
        Disk? detached = server.Disks.FirstOrDefault(disk => disk.Uuid == Text(rebuild?["detach_disk"]));
        if (template is null || detached is null)
        {
            return Error(StatusCodes.Status404NotFound, "STORAGE_NOT_FOUND");
        }

        server.Disks.Remove(detached);
        server.Disks.Add(new Disk(Guid.NewGuid().ToString(), detached.Size));
        return Answer(server, StatusCodes.Status202Accepted);
    });

    public IResult Delete(string uuid) => OnServer(uuid, server =>
    {
        _servers.Remove(server);
        return Results.NoContent();
    });

    public static IResult Error(int status, string code) =>
        Results.Json(new { error = new { error_code = code } }, statusCode: status);

    private static string Text(JsonNode? node) => node?.GetValueKind() == System.Text.Json.JsonValueKind.String
        ? node.GetValue<string>()
        : string.Empty;

    private static IResult Answer(Server server, int status = StatusCodes.Status200OK, string? password = null)
    {
        JsonObject shown = Show(server);
        if (password is not null)
        {
            shown["password"] = password;
        }

        return Results.Json(new JsonObject { ["server"] = shown }, statusCode: status);
    }

    /// <summary>The server in UpCloud's shape: its counts and its console port are strings.</summary>
    private static JsonObject Show(Server server)
    {
        JsonObject shown = new()
        {
            ["uuid"] = server.Uuid,
            ["hostname"] = server.Hostname,
            ["state"] = server.State,
            ["plan"] = server.Plan,
            ["zone"] = server.Zone,
            ["core_number"] = server.Cores.ToString(CultureInfo.InvariantCulture),
            ["memory_amount"] = server.Memory.ToString(CultureInfo.InvariantCulture),
            ["labels"] = new JsonObject
            {
                ["label"] = new JsonArray(server.Labels
                    .Select(pair => (JsonNode)new JsonObject { ["key"] = pair.Key, ["value"] = pair.Value }).ToArray()),
            },
            ["ip_addresses"] = new JsonObject
            {
                ["ip_address"] = new JsonArray(
                    new JsonObject { ["access"] = "public", ["address"] = server.Ipv4, ["family"] = "IPv4" },
                    new JsonObject { ["access"] = "public", ["address"] = server.Ipv6, ["family"] = "IPv6" }),
            },
            ["storage_devices"] = new JsonObject
            {
                ["storage_device"] = new JsonArray(server.Disks
                    .Select(disk => (JsonNode)new JsonObject
                    {
                        ["type"] = "disk", ["storage"] = disk.Uuid, ["storage_size"] = disk.Size,
                    }).ToArray()),
            },
            ["remote_access_enabled"] = server.RemotePassword is null ? "no" : "yes",
        };
        if (server.RemotePassword is not null)
        {
            shown["remote_access_type"] = "vnc";
            shown["remote_access_host"] = "console." + server.Zone + ".upcloud.invalid";
            shown["remote_access_port"] = server.RemotePort.ToString(CultureInfo.InvariantCulture);
            shown["remote_access_password"] = server.RemotePassword;
        }

        return shown;
    }

    private IResult OnServer(string uuid, Func<Server, IResult> act)
    {
        lock (_gate)
        {
            return _servers.FirstOrDefault(server => server.Uuid == uuid) is { } server
                ? act(server)
                : Error(StatusCodes.Status404NotFound, "SERVER_NOT_FOUND");
        }
    }

    private sealed record Plan(string Name, int Cores, long Memory, long Storage, string? Tier);

    private sealed record Template(string Uuid, string Title, string Kind);

    private sealed record Disk(string Uuid, long Size);

    private sealed class Server
    {
        public required string Uuid { get; init; }
        public required string Hostname { get; init; }
        public required string Zone { get; init; }
        public required List<KeyValuePair<string, string>> Labels { get; init; }
        public required string Ipv4 { get; init; }
        public required string Ipv6 { get; init; }
        public required int RemotePort { get; init; }
        public List<Disk> Disks { get; } = [];
        public string State { get; set; } = "started";
        public string Plan { get; private set; } = string.Empty;
        public int Cores { get; private set; }
        public long Memory { get; private set; }
        public string? RemotePassword { get; set; }

        public void MoveTo(Plan plan)
        {
            Plan = plan.Name;
            Cores = plan.Cores;
            Memory = plan.Memory;
        }
    }
}
