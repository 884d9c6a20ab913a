// Stands in for the hosting panel's plugin SDK (Hostpanel.Sdk), which no registry serves.
namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>Why an outbound call of a plugin was cut off.</summary>
public enum PluginHttpFault
{
    TimedOut = 1,
    Unreachable,
    TooLarge,
    EscapesHost
}

public sealed class PluginHttpException(PluginHttpFault fault, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public PluginHttpFault Fault { get; } = fault;
}

/// <summary>
/// The panel's bounded HTTP: every send and every body read ends at a deadline on the given
/// clock, and no body is read past its cap. A cancellation by the caller's own token stays an
/// <see cref="OperationCanceledException"/>.
/// </summary>
public sealed class PluginHttp(TimeProvider time)
{
    private const int ChunkBytes = 81920;

    /// <summary>Sends <paramref name="message"/> and returns once the answer's headers arrive.</summary>
    public Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage message, TimeSpan deadline, CancellationToken ct) =>
        WithinAsync(deadline, ct, async token =>
        {
            try
            {
                return await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
            }
            catch (HttpRequestException exception)
            {
                throw new PluginHttpException(PluginHttpFault.Unreachable, "The host could not be reached.", exception);
            }
        });

    /// <summary>Reads the whole body, refusing one larger than <paramref name="maxBytes"/>.</summary>
    public Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan deadline, CancellationToken ct) =>
        WithinAsync(deadline, ct, async token =>
        {
            // A declared length past the cap is refused before a byte is read.
            if (response.Content.Headers.ContentLength > maxBytes)
            {
                throw TooLarge();
            }

            await using Stream stream = await response.Content.ReadAsStreamAsync(token);
            using MemoryStream body = new();
            byte[] buffer = new byte[ChunkBytes];
            int read;
            while ((read = await stream.ReadAsync(buffer, token)) > 0)
            {
                if (body.Length + read > maxBytes)
                {
                    throw TooLarge();
                }

                body.Write(buffer, 0, read);
            }

            return body.ToArray();
        });

    /// <summary>Refuses an answer whose request did not go to the scheme, host and port of <paramref name="address"/>.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri address)
    {
        Uri? final = response.RequestMessage?.RequestUri;
        if (final is null || Uri.Compare(final, address, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) != 0)
        {
            throw new PluginHttpException(PluginHttpFault.EscapesHost, "The answer came from another address.");
        }
    }

    private static PluginHttpException TooLarge() =>
        new(PluginHttpFault.TooLarge, "The answer is larger than the plugin reads.");

    private async Task<T> WithinAsync<T>(TimeSpan deadline, CancellationToken ct, Func<CancellationToken, Task<T>> work)
    {
        using CancellationTokenSource timer = new(deadline, time);
        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timer.Token);
        try
        {
            return await work(linked.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.TimedOut, "The call ran past its deadline.");
        }
    }
}
