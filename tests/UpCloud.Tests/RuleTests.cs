using System.Net;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

namespace UpCloud.Tests;

/// <summary>The rules the jobs rest on: error codes, cursors, names, the endpoint and the wire.</summary>
public sealed class RuleTests
{
    [Theory]
    [InlineData(HttpStatusCode.NotFound, "SERVER_NOT_FOUND", UpCloudFailure.NotFound)]
    [InlineData(HttpStatusCode.NotFound, "INSUFFICIENT_CREDITS", null)]
    [InlineData(HttpStatusCode.Unauthorized, "AUTHENTICATION_FAILED", UpCloudFailure.AccessDenied)]
    [InlineData(HttpStatusCode.Forbidden, "SERVER_FORBIDDEN", UpCloudFailure.AccessDenied)]
    [InlineData(HttpStatusCode.Forbidden, "SERVER_LIMIT_REACHED", UpCloudFailure.LimitReached)]
    [InlineData(HttpStatusCode.Forbidden, "SERVER_STATE_ILLEGAL", null)]
    [InlineData(HttpStatusCode.PaymentRequired, "INSUFFICIENT_CREDITS", UpCloudFailure.LimitReached)]
    [InlineData(HttpStatusCode.Unauthorized, "server_not_found", null)]
    [InlineData(HttpStatusCode.Unauthorized, null, null)]
    [InlineData(HttpStatusCode.Unauthorized, "A_CODE_OF_SIXTY_FIVE_CHARACTERS_IS_LONGER_THAN_ANY_CODE_THE_API_HAS", null)]
    [InlineData(HttpStatusCode.InternalServerError, "SERVER_NOT_FOUND", null)]
    public void Classify_names_a_failure_only_for_a_code_of_the_right_shape_under_its_status(
        HttpStatusCode status, string? code, UpCloudFailure? expected)
    {
        Assert.Equal(expected, UpCloudErrors.Classify(status, code));
    }

    [Theory]
    [InlineData(null, true, 0)]
    [InlineData("200", true, 200)]
    [InlineData("1000000", true, 1000000)]
    [InlineData("150", false, 150)]
    [InlineData("0", false, 0)]
    [InlineData("0100", false, 0)]
    [InlineData("1000100", false, 1000100)]
    [InlineData("-100", false, 0)]
    [InlineData("", false, 0)]
    [InlineData("10000000", false, 0)]
    public void A_cursor_is_read_back_only_in_the_form_the_plugin_gives_out(string? cursor, bool accepted, int offset)
    {
        Assert.Equal(accepted, UpCloudPaging.TryReadCursor(cursor, out int read));
        Assert.Equal(offset, read);
    }

    [Theory]
    [InlineData(0, 100, "100")]
    [InlineData(0, 99, null)]
    [InlineData(999900, 100, "1000000")]
    [InlineData(1000000, 100, null)]
    public void The_next_cursor_is_given_only_after_a_full_page_within_the_largest_offset(int offset, int count, string? next)
    {
        Assert.Equal(next, UpCloudPaging.NextCursor(offset, count));
    }

    [Theory]
    [InlineData("web-1.example", true)]
    [InlineData("Web", false)]
    [InlineData("-web", false)]
    [InlineData("web-", false)]
    [InlineData("web.", false)]
    [InlineData("a..b", false)]
    [InlineData("web_1", false)]
    public void A_server_name_is_lowercase_labels_between_dots(string name, bool valid)
    {
        Assert.Equal(valid, UpCloudNames.IsValid(name));
    }

    [Fact]
    public void Names_plan_names_and_keys_are_bounded_in_length()
    {
        Assert.False(UpCloudNames.IsValid(new string('a', 64)));
        Assert.True(UpCloudNames.IsValid(string.Join('.', Enumerable.Repeat(new string('a', 63), 2))));
        Assert.False(UpCloudNames.IsValid(string.Join('.', Enumerable.Repeat(new string('a', 63), 3))));
        Assert.True(UpCloudPlanNames.IsValid(new string('a', 64)));
        Assert.False(UpCloudPlanNames.IsValid(new string('a', 65)));
        Assert.False(UpCloudSshKeys.IsValid("ssh-rsa " + new string('A', UpCloudSshKeys.MaxLength)));
    }

    [Theory]
    [InlineData("2xCPU-4GB", true)]
    [InlineData("2xCPU 4GB", false)]
    [InlineData("", false)]
    [InlineData("2xCPU_4GB", false)]
    public void A_plan_name_is_ascii_letters_digits_and_hyphens(string name, bool valid)
    {
        Assert.Equal(valid, UpCloudPlanNames.IsValid(name));
    }

    [Theory]
    [InlineData("fi-hel1", true)]
    [InlineData("f", false)]
    [InlineData("-fi-hel1", false)]
    [InlineData("fi-hel1-", false)]
    [InlineData("FI-HEL1", false)]
    public void A_zone_is_lowercase_letters_digits_and_inner_hyphens(string zone, bool valid)
    {
        Assert.Equal(valid, UpCloudZones.IsValid(zone));
    }

    [Fact]
    public void The_zone_is_the_location_then_the_option_then_the_setting()
    {
        Dictionary<string, string> options = new() { ["zone"] = " de-fra1 " };

        Assert.Equal("uk-lon1", UpCloudZones.Choose(" uk-lon1", options, "fi-hel1"));
        Assert.Equal("de-fra1", UpCloudZones.Choose(" ", options, "fi-hel1"));
        Assert.Equal("fi-hel1", UpCloudZones.Choose(null, new Dictionary<string, string> { ["zone"] = "" }, "fi-hel1"));
        Assert.Null(UpCloudZones.Choose(null, null, " "));
    }

    [Theory]
    [InlineData("ssh-ed25519 AAAAC3Nza user@host", true)]
    [InlineData("ssh-rsa AAAAB3Nza", true)]
    [InlineData("ecdsa-sha2-nistp256 AAAAE2Vj", true)]
    [InlineData("ssh-rsaAAAAB3Nza", false)]
    [InlineData("SSH-RSA AAAAB3Nza", false)]
    [InlineData("ssh-dss AAAAB3Nza", false)]
    [InlineData("ssh-ed25519 AAAA\nssh-rsa BBBB", false)]
    [InlineData("ssh-ed25519 AAAA é", false)]
    [InlineData("", false)]
    public void An_ssh_key_has_a_known_type_and_printable_ascii_only(string key, bool valid)
    {
        Assert.Equal(valid, UpCloudSshKeys.IsValid(key));
    }

    [Theory]
    [InlineData("api.upcloud.com", null, true, "token", null, null, "Bearer token")]
    [InlineData("API.UpCloud.com", 443, true, "token", "alice", "pw", "Bearer token")]
    [InlineData("api.upcloud.com", null, true, null, "alice", "p:w", "Basic YWxpY2U6cDp3")]
    [InlineData("api.upcloud.com", null, true, "to ken", "a", "b", "Basic YTpi")]
    [InlineData("api.upcloud.com", null, false, "token", null, null, null)]
    [InlineData("api.upcloud.com.evil.example", null, true, "token", null, null, null)]
    [InlineData("api.upcloud.com", 8443, true, "token", null, null, null)]
    [InlineData("api.upcloud.com", null, true, null, "a:b", "c", null)]
    [InlineData("api.upcloud.com", null, true, null, "alice", "", null)]
    [InlineData("api.upcloud.com", null, true, "", "alice", "p\n", null)]
    public void An_endpoint_is_made_only_for_the_api_over_https_with_clean_credentials(
        string host, int? port, bool useSsl, string? token, string? username, string? password, string? authorization)
    {
        var endpoint = UpCloudEndpoint.TryCreate(new PanelServerConnection(host, port, useSsl, token, username, password));

        Assert.Equal(authorization, endpoint?.Authorization().ToString());
    }

    [Fact]
    public void A_query_is_escaped_so_that_a_value_starts_no_new_argument()
    {
        var endpoint = UpCloudEndpoint.TryCreate(new PanelServerConnection("api.upcloud.com", null, true, "token", null, null))!;

        Assert.Equal(
            "https://api.upcloud.com/1.3/server?label=hostpanel_service%3D42&zone=de%20fra1",
            endpoint.Resolve("1.3/server", [new("label", UpCloudLabels.FilterFor(42)), new("zone", "de fra1")]).AbsoluteUri);
    }

    [Fact]
    public void A_server_is_read_from_the_wire_with_counts_as_text_and_disks_summed()
    {
        var wire = JsonSerializer.Deserialize<UpCloudServerEnvelopeWire>("""
            {"server":{"uuid":"6C1E2F50-0E0A-4C5F-9D5B-2E3F4A5B6C7D","hostname":"web","state":"started","plan":"2xCPU-4GB",
             "zone":"fi-hel1","core_number":"2","memory_amount":"3000000000",
             "labels":{"label":[{"key":"hostpanel_service","value":"420"},{"key":"","value":"x"}]},
             "ip_addresses":{"ip_address":[{"access":"private","address":"10.0.0.2","family":"IPv4"},
               {"access":"public","address":"192.0.2.7","family":"IPv4"}]},
             "storage_devices":{"storage_device":[{"type":"disk","storage_size":25,"storage":"11111111-1111-4111-8111-111111111111"},
               {"type":"cdrom","storage_size":1},{"type":"disk","storage_size":50,"storage":"22222222-2222-4222-8222-222222222222"}]},
             "remote_access_enabled":"yes","remote_access_type":"vnc","remote_access_host":"console","remote_access_port":" 22"}}
            """, UpCloudJson.Options)!;

        var server = UpCloudWireMapper.ToServer(wire.Server, "get server");

        Assert.Equal("6c1e2f50-0e0a-4c5f-9d5b-2e3f4a5b6c7d", server.Reference);
        Assert.Equal((2, (long?)null, (long?)75), (server.CoreNumber, server.MemoryMebibytes, server.StorageGibibytes));
        Assert.Equal(("192.0.2.7", (string?)null), (server.Ipv4Address, server.Ipv6Address));
        Assert.False(UpCloudLabels.IsOwnedBy(server.Labels, 42));
        Assert.Single(server.Labels);
        Assert.Equal(2, server.DiskIds!.Count);
        Assert.False(server.RemoteAccess!.IsReady);
    }

    [Fact]
    public void The_catalogue_keeps_only_usable_plans_and_online_templates_once()
    {
        var plans = UpCloudWireMapper.ToPlans(JsonSerializer.Deserialize<UpCloudPlansEnvelopeWire>("""
            {"plans":{"plan":[{"name":"1xCPU-1GB","core_number":1,"memory_amount":1024,"storage_size":25,"storage_tier":"maxiops"},
             {"name":"1xCPU-1GB","core_number":2,"memory_amount":2048,"storage_size":50,"storage_tier":"maxiops"},
             {"name":"NODISK","core_number":1,"memory_amount":1024,"storage_size":0},
             {"name":"NOCORES","core_number":0,"memory_amount":1024,"storage_size":25},
             {"name":"bad name","core_number":1,"memory_amount":1024,"storage_size":25}]}}
            """, UpCloudJson.Options)!);
        var templates = UpCloudWireMapper.ToTemplates(JsonSerializer.Deserialize<UpCloudStoragesEnvelopeWire>("""
            {"storages":{"storage":[{"uuid":"11111111-1111-4111-8111-111111111111","title":"A","type":"template","state":"online","template_type":"cloud-init"},
             {"uuid":"22222222-2222-4222-8222-222222222222","title":"B","type":"template","state":"maintenance"},
             {"uuid":"33333333-3333-4333-8333-333333333333","title":"C","type":"normal","state":"online"},
             {"uuid":"44444444-4444-4444-8444-444444444444","title":" ","type":"template","state":"online"},
             {"uuid":"11111111-1111-4111-8111-111111111111","title":"A2","type":"template","state":"online"}]}}
            """, UpCloudJson.Options)!);

        Assert.Equal(["1xCPU-1GB", "NODISK"], plans.Select(plan => plan.Name));
        Assert.Equal((1, true, false), (plans[0].CoreNumber, plans[0].HasDisk, plans[1].HasDisk));
        var template = Assert.Single(templates);
        Assert.Equal(("A", true), (template.Title, template.IsCloudInit));
    }
}
