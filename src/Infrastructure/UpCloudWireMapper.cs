/*
 * Converts UpCloud API wire records into domain records, and builds the request bodies for
 * creating and rebuilding servers. Reading a server throws an Unexpected failure naming the
 * caller's operation only when the uuid is unusable. Other missing fields fall back to empty
 * strings, nulls or zero. The plan, template and zone mappers silently drop invalid entries and
 * keep the first of any duplicate.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;

/// <summary>
/// The one place raw wire shapes turn into domain records. A bad server is
/// reported as <see cref="UpCloudApiFailureKind.Unexpected"/>: after a
/// successful 2xx the payload should be sound, so the mapper guards rather
/// than assumes.
/// </summary>
internal static class UpCloudWireMapper
{
    public static UpCloudServer ToServer(UpCloudServerWire? wire, string operation)
    {
        // The uuid is lowercased before parsing, and a null wire or a null uuid both lead to the
        // throw below.
        if (wire is null || !UpCloudReferences.TryParse(wire.Uuid?.ToLowerInvariant(), out var id))
        {
            throw new UpCloudApiException(UpCloudApiFailureKind.Unexpected, operation, "a server has no usable id");
        }

        // A missing address list is treated as empty, so both address lookups then return null.
        var addresses = wire.IpAddresses?.IpAddress ?? System.Array.Empty<UpCloudIpAddressWire>();
        // Core and memory counts go through ParseCount, so signed text or text above int.MaxValue
        // yields null instead of a number.
        return new UpCloudServer(
            id,
            wire.Hostname ?? string.Empty,
            UpCloudServerStates.Parse(wire.State),
            wire.Plan ?? string.Empty,
            wire.Zone ?? string.Empty,
            ParseCount(wire.CoreNumber) is { } cores ? (int?)cores : null,
            ParseCount(wire.MemoryAmount),
            DiskSize(wire.StorageDevices),
            PublicAddress(addresses, UpCloudQuery.Ipv4),
            PublicAddress(addresses, UpCloudQuery.Ipv6),
            ToLabels(wire.Labels))
        {
            // Disk ids are null if any disk lacks a parsable storage uuid, and an empty list if
            // there are no disks.
            RemoteAccess = ToRemoteAccess(wire),
            DiskIds = DiskIds(wire.StorageDevices),
        };
    }

    private static UpCloudRemoteAccess ToRemoteAccess(UpCloudServerWire wire)
    {
        // NumberStyles.None rejects signs, whitespace and separators, so a missing port or text
        // such as " 5900" becomes 0.
        var port = int.TryParse(wire.RemoteAccessPort, NumberStyles.None, CultureInfo.InvariantCulture, out var value)
            ? value
            : 0;

        // Enabled needs an exact, case-sensitive yes word; an absent type counts as VNC; an empty
        // password becomes null.
        return new UpCloudRemoteAccess(
            Enabled: string.Equals(wire.RemoteAccessEnabled, UpCloudQuery.YesWord, System.StringComparison.Ordinal),
            Vnc: wire.RemoteAccessType is null || string.Equals(wire.RemoteAccessType, UpCloudQuery.Vnc, System.StringComparison.OrdinalIgnoreCase),
            Host: wire.RemoteAccessHost ?? string.Empty,
            Port: port,
            Password: wire.RemoteAccessPassword is { Length: > 0 } ? wire.RemoteAccessPassword : null);
    }

    public static IReadOnlyList<UpCloudPlan> ToPlans(UpCloudPlansEnvelopeWire wire)
    {
        var plans = new List<UpCloudPlan>();
        // A later plan whose name matches a plan already kept is dropped, so the first one wins.
        // Storage of 0 is accepted, while cores and memory must exceed 0.
        foreach (var entry in wire.Plans?.Plan ?? System.Array.Empty<UpCloudPlanWire>())
        {
            // Only a plan naming cores, memory and storage is kept.
            if (entry is { Name: { } name, CoreNumber: { } cores, MemoryAmount: { } memory, StorageSize: { } storage }
                && cores > 0 && memory > 0 && storage >= 0
                && UpCloudPlanNames.IsValid(name)
                && plans.TrueForAll(known => known.Name != name))
            {
                plans.Add(new UpCloudPlan(name, cores, memory, storage, entry.StorageTier));
            }
        }

        return plans;
    }

    public static IReadOnlyList<UpCloudTemplate> ToTemplates(UpCloudStoragesEnvelopeWire wire)
    {
        var templates = new List<UpCloudTemplate>();
        foreach (var entry in wire.Storages?.Storage ?? System.Array.Empty<UpCloudStorageWire>())
        {
            // Keeps only online templates with a non-blank title and a parsable uuid, with the
            // first entry per id winning. The cloud-init flag requires an exact match on
            // TemplateType.
            if (entry.Type == UpCloudQuery.TemplateType
                && entry.State == UpCloudQuery.Online
                && !string.IsNullOrWhiteSpace(entry.Title)
                && UpCloudReferences.TryParse(entry.Uuid?.ToLowerInvariant(), out var id)
                && templates.TrueForAll(known => known.Id != id))
            {
                templates.Add(new UpCloudTemplate(id, entry.Title!, entry.TemplateType == UpCloudQuery.CloudInit));
            }
        }

        return templates;
    }

    public static IReadOnlyList<string> ToZones(UpCloudZonesEnvelopeWire wire)
    {
        // OfType drops null ids and IsValid drops invalid ones. The ordinal Distinct keeps ids
        // that differ only in case as separate entries.
        return (wire.Zones?.Zone ?? System.Array.Empty<UpCloudZoneWire>())
            .Select(zone => zone.Id)
            .OfType<string>()
            .Where(UpCloudZones.IsValid)
            .Distinct(System.StringComparer.Ordinal)
            .ToList();
    }

    public static UpCloudCreateServerEnvelopeWire ToCreate(UpCloudNewServer server)
    {
        var label = UpCloudLabels.ForService(server.ServiceId);
        var sshKeys = server.SshPublicKey is { } key ? new UpCloudSshKeysWire(new[] { key }) : null;
        // The login user gets the yes word only when there is no SSH key and the template isn't
        // cloud-init. For example, supplying a key gives the no word.
        var cloudInit = server.Template.IsCloudInit;
        // The server name fills two fields of the server record and names the single cloned disk.
        // That disk takes the plan's storage size, and a null tier is sent as an empty string.
        return new UpCloudCreateServerEnvelopeWire(new UpCloudCreateServerWire(
            server.Zone,
            server.Name,
            server.Name,
            server.Plan.Name,
            new UpCloudLabelsWire(new[] { new UpCloudLabelWire(label.Key, label.Value) }),
            new UpCloudCreateStorageDevicesWire(new[]
            {
                new UpCloudCreateStorageDeviceWire(
                    UpCloudQuery.Clone,
                    server.Template.Reference,
                    server.Name,
                    server.Plan.StorageGibibytes,
                    server.Plan.StorageTier ?? string.Empty),
            }),
            new UpCloudLoginUserWire(UpCloudQuery.RootUser, sshKeys is null && !cloudInit ? UpCloudQuery.YesWord : UpCloudQuery.NoWord, sshKeys),
            UpCloudQuery.NoDelivery,
            cloudInit ? UpCloudQuery.YesWord : UpCloudQuery.NoWord));
    }

    /// <summary>
    /// Unlike creation, a rebuild always sends the yes word in the third field and always passes
    /// the rebuild's SSH key for root, alongside the no word.
    /// </summary>
    public static UpCloudRebuildServerEnvelopeWire ToRebuild(UpCloudRebuild rebuild)
        => new(new UpCloudRebuildServerWire(
            UpCloudReferences.Format(rebuild.TemplateId),
            UpCloudReferences.Format(rebuild.DiskId),
            UpCloudQuery.YesWord,
            UpCloudQuery.NoDelivery,
            new UpCloudLoginUserWire(UpCloudQuery.RootUser, UpCloudQuery.NoWord, new UpCloudSshKeysWire(new[] { rebuild.SshPublicKey }))));

    /// <summary>
    /// Accepts plain digits only: "8192" gives 8192, while "-1", "1.5" or anything above
    /// int.MaxValue gives null.
    /// </summary>
    private static long? ParseCount(string? text)
        => long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value) && value <= int.MaxValue
            ? value
            : null;

    /// <summary>
    /// Sums the non-negative sizes of disk-type devices; for example, disks of 25 and 50 plus one
    /// non-disk device give 75. Having no qualifying disk gives null, not 0.
    /// </summary>
    private static long? DiskSize(UpCloudStorageDevicesWire? devices)
    {
        var disks = (devices?.StorageDevice ?? System.Array.Empty<UpCloudStorageDeviceWire>())
            .Where(device => device.Type == UpCloudQuery.Disk && device.StorageSize is >= 0)
            .Select(device => device.StorageSize!.Value)
            .ToList();
        return disks.Count == 0 ? null : disks.Sum();
    }

    /// <summary>
    /// Unlike DiskSize, a single disk with an unparsable storage uuid voids the whole result
    /// instead of being skipped.
    /// </summary>
    private static IReadOnlyList<System.Guid>? DiskIds(UpCloudStorageDevicesWire? devices)
    {
        var ids = new List<System.Guid>();
        foreach (var device in devices?.StorageDevice ?? System.Array.Empty<UpCloudStorageDeviceWire>())
        {
            if (device.Type != UpCloudQuery.Disk)
            {
                continue;
            }

            if (!UpCloudReferences.TryParse(device.Storage?.ToLowerInvariant(), out var id))
            {
                return null;
            }

            ids.Add(id);
        }

        return ids;
    }

    private static string? PublicAddress(IReadOnlyList<UpCloudIpAddressWire> addresses, string family)
        => addresses.FirstOrDefault(address => address.Access == UpCloudQuery.PublicAccess
            && address.Family == family
            && !string.IsNullOrWhiteSpace(address.Address))?.Address;

    /// <summary>
    /// Labels with null or empty keys are dropped, and a null value becomes an empty string.
    /// </summary>
    private static IReadOnlyList<UpCloudLabel> ToLabels(UpCloudLabelsWire? labels)
        => (labels?.Label ?? System.Array.Empty<UpCloudLabelWire>())
            .Where(label => !string.IsNullOrEmpty(label.Key))
            .Select(label => new UpCloudLabel(label.Key!, label.Value ?? string.Empty))
            .ToList();
}
