using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;

using Renrelia.Hostpanel.Plugins.UpCloud.Domain;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Enums;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Dtos;

using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;

/// <summary>Carries one UpCloud request over the pinned client and reads the answer.</summary>
/// <remarks>
/// <para>
/// Each request goes through <see cref="PluginHttp"/> with the deadline and the body limit
/// of the <c>limits</c> the sender is constructed with. The authorization is attached to the
/// message, and redirects and answers from another host are refused before a single byte is
/// decoded.
/// </para>
/// <para>
/// A refusal the platform names becomes a failed result; an answer that is neither a
/// success nor such a refusal becomes an exception.
/// </para>
/// </remarks>
/// <exception cref="UpCloudApiException">
/// The platform was not reached in time, could not be reached, answered from another
/// address, answered with a redirect, answered with more than the plugin reads, or
/// answered with a status this module does not decide on.
/// </exception>
internal sealed class UpCloudSender(
    HttpClient http,
    UpCloudEndpoint endpoint,
    ILogger logger,
    UpCloudLimits limits,
    TimeProvider time)
{
    /// <summary>The media type the platform's own calls ask for.</summary>
    private const string JsonMediaType = "application/json";

    private readonly HttpClient _client = http;
    private readonly PluginHttp _http = new(time);
    private readonly UpCloudEndpoint _endpoint = endpoint;
    private readonly ILogger _logger = logger;
    private readonly UpCloudLimits _limits = limits;

    /// <summary>
    /// Exchanges <paramref name="call"/> for a verdict, when the answer needs no body.
    /// </summary>
    /// <returns>The accepted verdict, or the refusal the platform named.</returns>
    public async Task<UpCloudResult> SendAsync(UpCloudCall call, CancellationToken ct)
    {
        // The reply's text is read but dropped; only whether the platform refused matters here.
        UpCloudResult<UpCloudReply> exchanged = await ExchangeAsync(call, ct);
        return exchanged.Failure is { } failure
            ? UpCloudResult.Fail(failure)
            : UpCloudResult.Accept();
    }

    /// <summary>
    /// Exchanges <paramref name="call"/> for the platform's answer as
    /// <typeparamref name="TWire"/>.
    /// </summary>
    /// <typeparam name="TWire">The wire contract the answer is decoded into.</typeparam>
    /// <returns>The accepted answer, or the refusal the platform named.</returns>
    public async Task<UpCloudResult<TWire>> SendAsync<TWire>(UpCloudCall call, CancellationToken ct) where TWire : class
    {
        UpCloudResult<UpCloudReply> exchanged = await ExchangeAsync(call, ct);

        // Value is only read when there is no failure, and ExchangeAsync only accepts with a
        // reply. A success whose body does not decode throws from Read rather than becoming a
        // failed result.
        return exchanged.Failure is { } failure
            ? UpCloudResult<TWire>.Fail(failure)
            : UpCloudResult<TWire>.Accept(Read<TWire>(call, exchanged.Value!));
    }

    /// <summary>Reads the error code a refusal's body names, when it names one.</summary>
    private static string? ReadErrorCode(string text)
    {
        try
        {
            UpCloudErrorEnvelopeWire? envelope = JsonSerializer.Deserialize<UpCloudErrorEnvelopeWire>(
                text, UpCloudJson.Options);

            // A body of JSON null, or an envelope without an error, gives no code. The refusal is
            // then left to UpCloudErrors.Classify with the status alone.
            return envelope?.Error?.ErrorCode;
        }
        catch (JsonException)
        {
            // A body that is not JSON leaves the refusal to its status.
            return null;
        }
    }

    /// <summary>Decodes the platform's body as <typeparamref name="TWire"/>.</summary>
    /// <exception cref="UpCloudApiException">
    /// The body is not the contract's own JSON, or it names no value.
    /// </exception>
    private static TWire Read<TWire>(UpCloudCall call, UpCloudReply reply) where TWire : class
    {
        try
        {
            TWire? decoded = JsonSerializer.Deserialize<TWire>(reply.Text, UpCloudJson.Options);

            // A body of the literal null decodes to null for a class, so it ends here, as "empty",
            // with the status attached.
            return decoded ?? throw new UpCloudApiException(
                UpCloudApiFailureKind.Unexpected, call.Operation, reply.Status,
                "the answer is empty");
        }
        catch (JsonException)
        {
            // The JsonException and the body text are left out, so the exception never carries
            // what the platform sent.
            throw new UpCloudApiException(
                UpCloudApiFailureKind.Unexpected, call.Operation, reply.Status,
                "the answer is not the expected JSON");
        }
    }

    /// <summary>
    /// Refuses any answer that is not the platform's own, before it can become one.
    /// </summary>
    /// <remarks>
    /// A redirect is refused outright, and an answer whose final address is not on the
    /// configured host is refused by <see cref="PluginHttp.EnsureFinalHost"/>, so it is never
    /// decoded as UpCloud's.
    /// </remarks>
    /// <exception cref="UpCloudApiException">The answer is a redirect.</exception>
    private void RequireApiAnswer(UpCloudCall call, HttpResponseMessage response)
    {
        // Any status from 300 to 399 that reaches this point is refused, whatever the handler does
        // with redirects itself.
        if ((int)response.StatusCode is >= 300 and < 400)
        {
            throw new UpCloudApiException(
                UpCloudApiFailureKind.Unexpected, call.Operation, response.StatusCode,
                "the platform answered with a redirect");
        }

        // The host is checked before the body is read, so a body from another host is never
        // decoded.
        PluginHttp.EnsureFinalHost(response, _endpoint.BaseAddress);
    }

    /// <summary>Sends one call and hands its answer over, as a result or a named refusal.</summary>
    private async Task<UpCloudResult<UpCloudReply>> ExchangeAsync(UpCloudCall call, CancellationToken ct)
    {
        using HttpRequestMessage message = BuildMessage(call);
        // The response is declared outside the try so the using below owns it only once a send has
        // succeeded.
        HttpResponseMessage response;

        try
        {
            // Failures here happen before any answer arrives, so they are translated without a
            // status.
            response = await _http.SendAsync(_client, message, _limits.Deadline, ct);
        }
        catch (PluginHttpException attempt)
        {
            // No answer arrived, so no status goes with the failure.
            throw Translate(call, status: null, attempt);
        }

        // The response is disposed on every path, including the exceptions from RequireApiAnswer
        // and Classify.
        using (response)
        {
            try
            {
                RequireApiAnswer(call, response);
                // The body is capped at MaxBodyBytes before anything looks at it, so refusals are
                // bounded too. The same deadline is passed to the read.
                byte[] body = await _http.ReadBoundedAsync(response, _limits.MaxBodyBytes, _limits.Deadline, ct);

                // Encoding.UTF8 replaces invalid bytes instead of throwing, so a malformed body
                // reaches Classify as text.
                return Classify(call, response, Encoding.UTF8.GetString(body));
            }
            catch (PluginHttpException attempt)
            {
                // An answer arrived, so a body that is too large or comes from the wrong host is
                // reported with its status.
                throw Translate(call, response.StatusCode, attempt);
            }
        }
    }

    /// <summary>
    /// Decides what the platform's status and body say between a result and an exception.
    /// </summary>
    private UpCloudResult<UpCloudReply> Classify(UpCloudCall call, HttpResponseMessage response, string text)
    {
        // Only 200 to 299 count as success. The error code is read only from bodies outside that
        // range.
        if (response.IsSuccessStatusCode)
        {
            return UpCloudResult<UpCloudReply>.Accept(new UpCloudReply(response.StatusCode, text));
        }

        // A null from UpCloudErrors.Classify means the status and code are not a refusal this
        // module decides on. That case falls through to the exception below.
        if (UpCloudErrors.Classify(response.StatusCode, ReadErrorCode(text)) is { } failure)
        {
            // Only the operation and the numeric status are logged, never the body.
            _logger.LogWarning(
                "UpCloud {Operation} was refused (HTTP {Status}).",
                call.Operation, (int)response.StatusCode);

            return UpCloudResult<UpCloudReply>.Fail(failure);
        }

        // The platform names no reason this module reads, so its status line is the only
        // account available — which is all an exception can take.
        throw new UpCloudApiException(
            UpCloudErrors.KindOf(response.StatusCode), call.Operation, response.StatusCode, "unexpected answer");
    }

    /// <summary>Turns a transport or read failure into a typed exception.</summary>
    private static UpCloudApiException Translate(
        UpCloudCall call, HttpStatusCode? status, PluginHttpException exception)
    {
        // TimedOut and Unreachable never carry a status. A fault value not listed here throws
        // InvalidOperationException rather than an UpCloud failure.
        return exception.Fault switch
        {
            PluginHttpFault.TooLarge
                => Refuse(call, status, "the answer is larger than the plugin reads"),
            PluginHttpFault.EscapesHost
                => Refuse(call, status, "the answer did not come from the platform's address"),
            PluginHttpFault.TimedOut
                => new UpCloudApiException(
                    UpCloudApiFailureKind.TimedOut, call.Operation,
                    "the platform did not answer within the deadline"),
            PluginHttpFault.Unreachable
                => new UpCloudApiException(
                    UpCloudApiFailureKind.Unreachable, call.Operation,
                    "the platform could not be reached"),
            _ => throw new InvalidOperationException("Unknown HTTP fault."),
        };
    }

    /// <summary>Builds the exception for a refused answer, with its status when there is one.</summary>
    private static UpCloudApiException Refuse(
        UpCloudCall call, HttpStatusCode? status, string problem)
    {
        // A failure before any answer arrived has no status to show.
        if (status is not { } named)
        {
            return new UpCloudApiException(UpCloudApiFailureKind.Unexpected, call.Operation, problem);
        }

        return new UpCloudApiException(UpCloudApiFailureKind.Unexpected, call.Operation, named, problem);
    }

    /// <summary>
    /// Builds the message: the method, the pinned path and its query, the bearer, and JSON.
    /// </summary>
    /// <remarks>
    /// The address and the authorization come from this sender's own endpoint, so two
    /// senders keep their own servers and their own bearers.
    /// </remarks>
    private HttpRequestMessage BuildMessage(UpCloudCall call)
    {
        // The address and the bearer are read from this sender's endpoint each time a message is
        // built.
        HttpRequestMessage message = new(call.Method, _endpoint.Resolve(call.Path, call.Query))
        {
            Headers =
            {
                Authorization = _endpoint.Authorization(),
                Accept = { new MediaTypeWithQualityHeaderValue(JsonMediaType) },
            },
        };

        // Content, and with it a Content-Type header, exists only for calls built with a body.
        if (call.Body is { } body)
        {
            // This sends Content-Type application/json with charset utf-8.
            message.Content = new StringContent(body, Encoding.UTF8, JsonMediaType);
        }

        return message;
    }
}
