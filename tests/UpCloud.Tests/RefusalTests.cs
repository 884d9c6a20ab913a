using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using UpCloudApi;

namespace UpCloud.Tests;

/// <summary>The repeat paths, the refusals of a suspended server, and the refusals of the jobs.</summary>
public sealed class RefusalTests(StandIn standIn) : IClassFixture<StandIn>
{
    private readonly Panel _panel = new(standIn);

    [Fact]
    public async Task Create_asked_twice_reaches_the_first_server()
    {
        var service = Panel.NewService();
        var first = await _panel.CreateAsync(service);

        var again = await _panel.CreateAsync(service);

        Assert.Equal(PanelOutcome.AlreadyDone, again.Outcome);
        Assert.Equal(first.Value!.Reference, again.Value!.Reference);
        Assert.True(again.Value.PasswordUnknown);
        Assert.Null(again.Value.RootPassword);
    }

    [Fact]
    public async Task Terminate_asked_twice_is_already_done()
    {
        var service = await _panel.NewServerAsync();
        await _panel.Provider.TerminateServerAsync(new(_panel.Server, service), default);

        var again = await _panel.Provider.TerminateServerAsync(new(_panel.Server, service), default);

        Assert.Equal(PanelOutcome.AlreadyDone, again.Outcome);
    }

    [Fact]
    public async Task Rebuild_repeated_after_an_unanswered_attempt_learns_it_replaced_the_disk()
    {
        var service = await _panel.NewServerAsync(Panel.Key);
        // The mark an attempt leaves when it stops after the rebuild call, before its answer.
        await _panel.Store.SetAsync($"server:{service.ProvisioningRef}:rebuilding", Guid.NewGuid().ToString(), default);

        var again = await _panel.RebuildAsync(service);
        var third = await _panel.RebuildAsync(service);

        Assert.Equal(PanelOutcome.AlreadyDone, again.Outcome);
        Assert.Equal(PanelOutcome.Done, third.Outcome);
    }

    [Fact]
    public async Task Suspend_asked_twice_is_already_done()
    {
        var service = await _panel.NewServerAsync();
        await _panel.Provider.SuspendServerAsync(new(_panel.Server, service), default);

        var again = await _panel.Provider.SuspendServerAsync(new(_panel.Server, service), default);

        Assert.Equal(PanelOutcome.AlreadyDone, again.Outcome);
    }

    [Fact]
    public async Task A_suspended_server_refuses_start_reboot_console_rebuild_and_plan_change()
    {
        var service = await _panel.NewServerAsync();
        var account = _panel.On(service);
        await _panel.Provider.SuspendServerAsync(new(_panel.Server, service), default);

        Assert.Equal(PanelRefusalReason.Suspended, (await _panel.Provider.StartServerAsync(account, default)).Reason);
        Assert.Equal(PanelRefusalReason.Suspended, (await _panel.Provider.RebootServerAsync(account, default)).Reason);
        Assert.Equal(PanelRefusalReason.Suspended, (await _panel.Provider.CreateConsoleSessionAsync(account, default)).Reason);
        Assert.Equal(PanelRefusalReason.Suspended, (await _panel.RebuildAsync(service)).Reason);
        Assert.Equal(PanelRefusalReason.Suspended,
            (await _panel.Provider.ChangePlanAsync(new(_panel.Server, service, new("2xCPU-4GB")), default)).Reason);
    }

    [Theory]
    [InlineData("Web", "1xCPU-1GB", Panel.Plain, null, null, PanelRefusalReason.UnsupportedName)]
    [InlineData("web", "1xCPU 1GB", Panel.Plain, null, null, PanelRefusalReason.UnsupportedPackage)]
    [InlineData("web", "NODISK-1xCPU-2GB", Panel.Plain, null, null, PanelRefusalReason.UnsupportedPackage)]
    [InlineData("web", "8xCPU-32GB", Panel.Plain, null, null, PanelRefusalReason.UnsupportedPackage)]
    [InlineData("web", "1xCPU-1GB", "C5CC8ACA-9A96-4669-806B-8DF85DBF9AC9", null, null, PanelRefusalReason.UnsupportedImage)]
    [InlineData("web", "1xCPU-1GB", "00000000-0000-4000-8000-000000000000", null, null, PanelRefusalReason.UnsupportedImage)]
    [InlineData("web", "1xCPU-1GB", UpCloudApiStandIn.CloudInitTemplate, null, null, PanelRefusalReason.InvalidCredentials)]
    [InlineData("web", "1xCPU-1GB", Panel.Plain, "ssh-dss AAAA", null, PanelRefusalReason.InvalidCredentials)]
    [InlineData("web", "1xCPU-1GB", Panel.Plain, null, "xx-nowhere1", PanelRefusalReason.InvalidCredentials)]
    [InlineData("web", "1xCPU-1GB", Panel.Plain, null, "Fi-Hel1", PanelRefusalReason.InvalidCredentials)]
    public async Task Create_refuses_what_the_catalogue_or_the_rules_do_not_take(
        string name, string plan, string image, string? key, string? location, PanelRefusalReason reason)
    {
        var created = await _panel.CreateAsync(Panel.NewService(), plan, image, key, name, location);

        Assert.Equal(reason, created.Reason);
    }

    [Fact]
    public async Task Change_plan_refuses_a_shrink_of_a_started_server_and_a_plan_not_in_the_catalogue()
    {
        var service = await _panel.NewServerAsync();
        await _panel.Provider.ChangePlanAsync(new(_panel.Server, service, new("2xCPU-4GB")), default);

        var shrink = await _panel.Provider.ChangePlanAsync(new(_panel.Server, service, new("1xCPU-1GB")), default);
        var unknown = await _panel.Provider.ChangePlanAsync(new(_panel.Server, service, new("8xCPU-32GB")), default);
        var same = await _panel.Provider.ChangePlanAsync(new(_panel.Server, service, new("2xCPU-4GB")), default);

        Assert.Equal(PanelRefusalReason.InvalidCredentials, shrink.Reason);
        Assert.Equal(PanelRefusalReason.UnsupportedPackage, unknown.Reason);
        Assert.Equal(PanelOutcome.AlreadyDone, same.Outcome);
    }

    [Fact]
    public async Task A_reference_that_names_no_server_is_not_found_and_its_termination_already_done()
    {
        PanelService unparsed = new(1, "not-a-reference");
        PanelService gone = new(2, "00000000-0000-4000-8000-000000000000");

        Assert.Equal(PanelRefusalReason.NotFound, (await _panel.Provider.StartServerAsync(_panel.On(unparsed), default)).Reason);
        Assert.Equal(PanelRefusalReason.NotFound, (await _panel.UsageAsync(gone)).Reason);
        Assert.Equal(PanelOutcome.AlreadyDone, (await _panel.Provider.TerminateServerAsync(new(_panel.Server, unparsed), default)).Outcome);
    }

    [Fact]
    public async Task An_unusable_connection_is_refused_and_a_refused_token_is_access_denied()
    {
        Panel plain = new(standIn, useSsl: false);
        Panel wrong = new(standIn, token: "wrong");

        Assert.Equal(PanelRefusalReason.Denied, (await plain.Provider.ListImagesAsync(new(plain.Server), default)).Reason);
        Assert.Equal(PanelRefusalReason.Denied, (await plain.Provider.ListServersAsync(new(plain.Server, null), default)).Reason);
        Assert.Equal(PanelConnectionOutcome.InvalidCredentials,
            (await plain.Provider.TestServerConnectionAsync(new(plain.Server), default)).Outcome);
        Assert.Equal(PanelRefusalReason.AccessDenied, (await wrong.Provider.ListPlansAsync(new(wrong.Server), default)).Reason);
        Assert.Equal(PanelRefusalReason.AccessDenied,
            (await wrong.Provider.StopServerAsync(wrong.On(new(3, "00000000-0000-4000-8000-000000000000")), default)).Reason);
    }
}
