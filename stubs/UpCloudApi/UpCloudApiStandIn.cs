// Stands in for UpCloud's REST API (api.upcloud.com/1.3), which can't be reached here: an HTTPS
// server on loopback, and a transport that takes the plugin's calls for api.upcloud.com:443 there.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Hostpanel.Sdk.Plugins.Provisioning;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace UpCloudApi;

/// <summary>
/// UpCloud's API on a free loopback port, with a self-signed certificate for api.upcloud.com
/// made at start. Only the API token it was started with is let in.
/// </summary>
public sealed class UpCloudApiStandIn : IAsyncDisposable
{
    /// <summary>The API token the stand-in accepts unless it is started with another.</summary>
    public const string DefaultToken = "upcloud-stand-in-token";

    public const string CloudInitTemplate = UpCloudApiState.CloudInitTemplate;

    public const string PlainTemplate = UpCloudApiState.PlainTemplate;

    private const string ApiHost = "api.upcloud.com";

    private readonly WebApplication _app;

    private UpCloudApiStandIn(WebApplication app, IPanelTransport transport)
    {
        _app = app;
        Transport = transport;
    }

    /// <summary>The panel's transport, pointed at this stand-in.</summary>
    public IPanelTransport Transport { get; }

    public static async Task<UpCloudApiStandIn> StartAsync(string token = DefaultToken)
    {
        X509Certificate2 certificate = MakeCertificate();
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(kestrel =>
            kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate)));
        WebApplication app = builder.Build();

        app.Use(async (context, next) =>
        {
            if (context.Request.Headers.Authorization != "Bearer " + token)
            {
                await UpCloudApiState.Error(StatusCodes.Status401Unauthorized, "AUTHENTICATION_FAILED").ExecuteAsync(context);
                return;
            }

            await next(context);
        });

        UpCloudApiState state = new();
        app.MapGet("/1.3/account", state.Account);
        app.MapGet("/1.3/zone", state.ListZones);
        app.MapGet("/1.3/plan", state.ListPlans);
        app.MapGet("/1.3/storage/template", state.ListTemplates);
        app.MapGet("/1.3/server", (string? label, int? limit, int? offset) => state.ListServers(label, limit, offset));
        app.MapGet("/1.3/server/{uuid}", (string uuid) => state.GetServer(uuid));
        app.MapPost("/1.3/server", (JsonObject body) => state.Create(body));
        app.MapPost("/1.3/server/{uuid}/start", (string uuid) => state.SetState(uuid, "started"));
        app.MapPost("/1.3/server/{uuid}/stop", (string uuid) => state.SetState(uuid, "stopped"));
        app.MapPost("/1.3/server/{uuid}/restart", (string uuid) => state.SetState(uuid, "started"));
        app.MapPut("/1.3/server/{uuid}", (string uuid, JsonObject body) => state.Modify(uuid, body));
        app.MapPost("/1.3/server/{uuid}/rebuild", (string uuid, JsonObject body) => state.Rebuild(uuid, body));
        app.MapDelete("/1.3/server/{uuid}", (string uuid) => state.Delete(uuid));

        await app.StartAsync();
        string address = app.Services.GetRequiredService<IServer>().Features
            .GetRequiredFeature<IServerAddressesFeature>().Addresses.Single();
        return new UpCloudApiStandIn(app, new LoopbackTransport(new Uri(address).Port, certificate));
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();

    private static X509Certificate2 MakeCertificate()
    {
        using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        CertificateRequest request = new("CN=" + ApiHost, key, HashAlgorithmName.SHA256);
        SubjectAlternativeNameBuilder names = new();
        names.AddDnsName(ApiHost);
        request.CertificateExtensions.Add(names.Build());
        using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
    }

    /// <summary>
    /// Connects every call for api.upcloud.com:443 to the stand-in's port, trusts exactly its
    /// certificate and follows no redirect. The request URI stays https://api.upcloud.com/….
    /// </summary>
    private sealed class LoopbackTransport(int port, X509Certificate2 certificate) : IPanelTransport
    {
        private readonly SocketsHttpHandler _handler = new()
        {
            AllowAutoRedirect = false,
            ConnectCallback = async (context, ct) =>
            {
                if (!string.Equals(context.DnsEndPoint.Host, ApiHost, StringComparison.OrdinalIgnoreCase)
                    || context.DnsEndPoint.Port != 443)
                {
                    throw new HttpRequestException("The stand-in's transport reaches " + ApiHost + ":443 only.");
                }

                Socket socket = new(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    await socket.ConnectAsync(IPAddress.Loopback, port, ct);
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            },
            SslOptions =
            {
                RemoteCertificateValidationCallback = (_, presented, _, _) =>
                    presented is not null && presented.GetRawCertData().AsSpan().SequenceEqual(certificate.RawData),
            },
        };

        public HttpClient CreateClient() => new(_handler, disposeHandler: false);
    }
}
