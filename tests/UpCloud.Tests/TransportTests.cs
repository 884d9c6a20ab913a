using System.Net;
using Hostpanel.Sdk.Plugins.Provisioning;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Time.Testing;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

namespace UpCloud.Tests;

/// <summary>What the sender refuses to take as UpCloud's answer, and how the waiter waits.</summary>
public sealed class TransportTests
{
    private static readonly UpCloudCall Call = UpCloudCall.Get("get account", UpCloudPaths.Account);

    public static TheoryData<Func<HttpRequestMessage, HttpResponseMessage>, UpCloudApiFailureKind, string> Refusals => new()
    {
        { request => Answer(request, HttpStatusCode.Found, ""), UpCloudApiFailureKind.Unexpected, "redirect" },
        {
            request => Answer(new HttpRequestMessage(HttpMethod.Get, "https://api.upcloud.com.evil.example/1.3/account"), HttpStatusCode.OK, "{}"),
            UpCloudApiFailureKind.Unexpected, "did not come from the platform's address"
        },
        { request => Answer(request, HttpStatusCode.OK, new string(' ', 65)), UpCloudApiFailureKind.Unexpected, "larger than" },
        {
            request => Answer(request, HttpStatusCode.BadGateway, """{"error":{"error_code":"BACKEND_DOWN"}}"""),
            UpCloudApiFailureKind.ServerError, "HTTP 502"
        },
        { request => Answer(request, HttpStatusCode.Conflict, "busy"), UpCloudApiFailureKind.Unsettled, "HTTP 409" },
    };

    [Theory]
    [MemberData(nameof(Refusals))]
    public async Task The_sender_refuses_what_is_not_the_platforms_own_answer(
        Func<HttpRequestMessage, HttpResponseMessage> answer, UpCloudApiFailureKind kind, string message)
    {
        var refused = await Assert.ThrowsAsync<UpCloudApiException>(
            () => Sender(answer).SendAsync<UpCloudAccountEnvelopeWire>(Call, default));

        Assert.Equal(kind, refused.Kind);
        Assert.Contains(message, refused.Message);
    }

    [Fact]
    public async Task The_sender_turns_a_named_refusal_into_a_failure_and_sends_the_bearer()
    {
        HttpRequestMessage? sent = null;
        var result = await Sender(request =>
        {
            sent = request;
            return Answer(request, HttpStatusCode.Forbidden, """{"error":{"error_code":"SERVER_LIMIT_REACHED"}}""");
        }).SendAsync<UpCloudAccountEnvelopeWire>(Call, default);

        Assert.Equal(UpCloudFailure.LimitReached, result.Failure);
        Assert.Equal("Bearer token", sent!.Headers.Authorization!.ToString());
        Assert.Equal("https://api.upcloud.com/1.3/account", sent.RequestUri!.AbsoluteUri);
    }

    [Fact]
    public async Task A_wait_reads_again_each_interval_until_the_state_is_reached()
    {
        FakeTimeProvider time = new();
        var reads = Reads(UpCloudServerState.Started, UpCloudServerState.Started, UpCloudServerState.Stopped);
        UpCloudWaiter waiter = new(reads.Next, time);

        var wait = await Finish(time, waiter.WaitForAsync(Guid.Empty, "stop server",
            server => server.State == UpCloudServerState.Stopped, UpCloudPolling.ChangeWait, default));

        Assert.True(wait.IsReached);
        Assert.Equal(3, reads.Count);
    }

    [Fact]
    public async Task A_read_in_the_end_state_before_the_change_is_seen_is_not_taken()
    {
        FakeTimeProvider time = new();
        var reads = Reads(UpCloudServerState.Stopped, UpCloudServerState.Maintenance, UpCloudServerState.Stopped);
        UpCloudWaiter waiter = new(reads.Next, time);

        var wait = await Finish(time, waiter.WaitForAsync(Guid.Empty, "stop server",
            server => server.State == UpCloudServerState.Maintenance,
            server => server.State == UpCloudServerState.Stopped, UpCloudPolling.ChangeWait, default));

        Assert.True(wait.IsReached);
        Assert.Equal(3, reads.Count);
    }

    [Fact]
    public async Task A_wait_runs_out_after_its_patience_and_says_whether_the_change_was_seen()
    {
        FakeTimeProvider time = new();
        var reads = Reads(UpCloudServerState.Started);
        UpCloudWaiter waiter = new(reads.Next, time);

        var unseen = await Finish(time, waiter.WaitForAsync(Guid.Empty, "stop server",
            _ => false, _ => true, UpCloudPolling.ChangeWait, default));
        var seen = await Finish(time, waiter.WaitForAsync(Guid.Empty, "stop server",
            server => server.State == UpCloudServerState.Stopped, TimeSpan.Zero, default));

        Assert.False(unseen.IsReached);
        Assert.Contains("did not show the change", Assert.Throws<UpCloudApiException>(() => unseen.Require("stop server")).Message);
        var late = Assert.Throws<UpCloudApiException>(() => seen.Require("stop server"));
        Assert.Equal(UpCloudApiFailureKind.Unsettled, late.Kind);
        Assert.Contains("did not reach the wanted state", late.Message);
    }

    [Fact]
    public async Task A_failed_read_ends_the_wait_with_an_exception()
    {
        UpCloudWaiter waiter = new((_, _) => Task.FromResult(UpCloudResult<UpCloudServer>.Fail(UpCloudFailure.NotFound)), new FakeTimeProvider());

        var failed = await Assert.ThrowsAsync<UpCloudApiException>(() => waiter.WaitForAsync(
            Guid.Empty, "start server", _ => true, UpCloudPolling.ChangeWait, default));

        Assert.Equal(UpCloudApiFailureKind.Unexpected, failed.Kind);
    }

    private static UpCloudSender Sender(Func<HttpRequestMessage, HttpResponseMessage> answer) => new(
        new HttpClient(new Canned(answer)),
        UpCloudEndpoint.TryCreate(new PanelServerConnection("api.upcloud.com", null, true, "token", null, null))!,
        NullLogger.Instance,
        new UpCloudLimits(TimeSpan.FromSeconds(30), 64),
        TimeProvider.System);

    private static HttpResponseMessage Answer(HttpRequestMessage request, HttpStatusCode status, string body) =>
        new(status) { RequestMessage = request, Content = new StringContent(body) };

    /// <summary>Advances the clock an interval at a time until the wait ends.</summary>
    private static async Task<UpCloudWait> Finish(FakeTimeProvider time, Task<UpCloudWait> wait)
    {
        while (!wait.IsCompleted)
        {
            time.Advance(UpCloudPolling.Interval);
            await Task.Delay(1);
        }

        return await wait;
    }

    private static ServerReads Reads(params UpCloudServerState[] states) => new(states);

    /// <summary>Gives the states in turn, the last one from then on.</summary>
    private sealed class ServerReads(UpCloudServerState[] states)
    {
        public int Count { get; private set; }

        public Task<UpCloudResult<UpCloudServer>> Next(Guid id, CancellationToken ct) =>
            Task.FromResult(UpCloudResult<UpCloudServer>.Accept(new UpCloudServer(
                id, "web", states[Math.Min(Count++, states.Length - 1)], "1xCPU-1GB", "fi-hel1", 1, 1024, 25, null, null, [])));
    }

    private sealed class Canned(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(answer(request));
    }
}
