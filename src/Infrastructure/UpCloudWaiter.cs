using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;

/// <summary>What happened while a method waited for one server to reach a state.</summary>
/// <remarks>
/// <para>
/// A wait ends in one of two ways: the server reached the state, or the patience ran out
/// before that happened. In the second case the exception a caller sees is built here,
/// and it tells apart whether the change was seen at all.
/// </para>
/// </remarks>
internal sealed class UpCloudWait
{
    /// <summary>
    /// A null server is what marks a wait that ran out; IsReached rests on it alone.
    /// </summary>
    private readonly UpCloudServer? _server;
    /// <summary>
    /// This flag is only read when the server is null; Reached always sets it to true.
    /// </summary>
    private readonly bool _changeSeen;

    private UpCloudWait(UpCloudServer? server, bool changeSeen)
    {
        _server = server;
        _changeSeen = changeSeen;
    }

    /// <summary>Whether the server reached the wanted state before the wait ended.</summary>
    public bool IsReached => _server is not null;

    /// <summary>Names a server that reached the wanted state.</summary>
    public static UpCloudWait Reached(UpCloudServer server) => new(server, changeSeen: true);

    /// <summary>Names a wait that ended with the clock's patience.</summary>
    /// <param name="changeSeen">
    /// Whether a read showed the change before patience ran out. When it did, the server
    /// only did not finish in time; when it did not, the change was never confirmed either.
    /// </param>
    public static UpCloudWait RanOut(bool changeSeen) => new(null, changeSeen);

    /// <summary>States the server, or the account of why none is coming.</summary>
    /// <exception cref="UpCloudApiException">The wait ran out before the server reached the state.</exception>
    public UpCloudServer Require(string operation)
    {
        // Both outcomes use the Unsettled kind. Only the message tells "never changed" apart from
        // "changed but did not finish".
        return _server ?? throw new UpCloudApiException(
            UpCloudApiFailureKind.Unsettled, operation,
            _changeSeen
                ? "the server did not reach the wanted state in time"
                : "the server did not show the change in time");
    }
}

/// <summary>Waits for a server to reach a wanted state, one bounded read at a time.</summary>
internal sealed class UpCloudWaiter(
    Func<Guid, CancellationToken, Task<UpCloudResult<UpCloudServer>>> read,
    TimeProvider time)
{
    private readonly Func<Guid, CancellationToken, Task<UpCloudResult<UpCloudServer>>> _read = read;
    private readonly TimeProvider _time = time;

    /// <summary>Waits for one read of the server to satisfy <paramref name="reached"/>.</summary>
    public Task<UpCloudWait> WaitForAsync(
        Guid id, string operation, Func<UpCloudServer, bool> reached, TimeSpan patience, CancellationToken ct)
        => WaitForAsync(id, operation, _ => true, reached, patience, ct);

    /// <summary>
    /// Waits for the server to reach a wanted state.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <paramref name="began"/> names the reads at which the change is visible at all, and
    /// the wait demands a visible change before it accepts <paramref name="reached"/>: a
    /// wait for an end state may observe a state the change has not yet left, and without
    /// the mark that first read is accepted as success against the state it was asked
    /// <em>not</em> to be in.
    /// </para>
    /// <para>
    /// The first read is made before any delay, so a server that is already there answers
    /// at once rather than after the polling interval.
    /// </para>
    /// <para>
    /// The wait ends once <paramref name="patience"/> has elapsed since it began; at least
    /// one read is always made.
    /// </para>
    /// <para>
    /// The delay between reads runs on the injected clock and observes
    /// <paramref name="ct"/>, so cancellation ends a wait exactly as it ends a call.
    /// </para>
    /// </remarks>
    /// <returns>
    /// What the wait found: the server, which reached the state; or a record that patience
    /// ran out and whether a change had been observed at all.
    /// </returns>
    /// <exception cref="UpCloudApiException">A read of the server failed.</exception>
    public async Task<UpCloudWait> WaitForAsync(
        Guid id,
        string operation,
        Func<UpCloudServer, bool> began,
        Func<UpCloudServer, bool> reached,
        TimeSpan patience,
        CancellationToken ct)
    {
        // Elapsed time is measured on the injected clock, so a replaced TimeProvider controls when
        // patience runs out.
        long start = _time.GetTimestamp();
        bool changing = false;

        while (true)
        {
            UpCloudResult<UpCloudServer> read = await _read(id, ct);

            if (read.Failure is not null)
            {
                // The refusal's own failure is dropped. The caller sees Unexpected, with no
                // status, whatever the platform said.
                throw new UpCloudApiException(
                    UpCloudApiFailureKind.Unexpected, operation, "the server could not be read while waiting");
            }

            // Relies on a result without a failure always carrying a server.
            UpCloudServer current = read.Value!;
            // Once a read matches began, the flag stays set. Later reads need only satisfy
            // reached, even after the server has left the began state.
            changing = changing || began(current);

            // For example, a wait for "stopped" whose first read still shows the old stopped state
            // before the change started: began is false, so that read is not success.
            if (changing && reached(current))
            {
                return UpCloudWait.Reached(current);
            }

            // The check follows the read, so patience of zero still makes exactly one read. A wait
            // can overrun patience by up to one interval plus one read.
            if (_time.GetElapsedTime(start) >= patience)
            {
                return UpCloudWait.RanOut(changing);
            }

            // A cancelled token makes Task.Delay throw, so cancellation leaves the wait as an
            // exception, never as RanOut.
            await Task.Delay(UpCloudPolling.Interval, _time, ct);
        }
    }
}
