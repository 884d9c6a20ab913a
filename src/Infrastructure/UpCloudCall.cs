using System.Net.Http;
using System.Text.Json;

using Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure;

/// <summary>Describes one UpCloud request before it is sent.</summary>
/// <remarks>
/// <para>
/// <see cref="Method"/>, <see cref="Path"/> and <see cref="Query"/> say <em>which</em>
/// endpoint is meant. <see cref="Operation"/> says how the request reads in logs and
/// failures. <see cref="Body"/> is the serialised request body, when there is one.
/// </para>
/// <para>
/// Two things are deliberately absent: the bearer, and the absolute address.
/// <see cref="UpCloudSender"/> attaches the authorization and resolves every call against
/// its own <see cref="Configuration.UpCloudEndpoint"/>. <see cref="ToString"/> leaves the
/// query and the body out.
/// </para>
/// </remarks>
internal sealed record UpCloudCall(
    HttpMethod Method,
    string Operation,
    string Path,
    IReadOnlyList<KeyValuePair<string, string>> Query,
    string? Body)
{
    /// <summary>Keeps the query and the body out of logs that print the record.</summary>
    public override string ToString() => $"UpCloudCall {{ Method = {Method}, Operation = {Operation}, Path = {Path} }}";

    /// <summary>Builds a read: bodiless, with a query the platform reads as given.</summary>
    /// <param name="operation">The method's own operation name, as every plugin logs it.</param>
    /// <param name="path">The endpoint's path, exactly as the platform names it.</param>
    /// <param name="query">The query, which may be empty.</param>
    public static UpCloudCall Get(
        string operation,
        string path,
        params IReadOnlyList<KeyValuePair<string, string>> query)
    {
        // No body, so BuildMessage attaches no content and a read carries no Content-Type header.
        return new UpCloudCall(HttpMethod.Get, operation, path, query, Body: null);
    }

    /// <summary>Builds a creation that carries neither a query nor a body.</summary>
    /// <param name="operation">The method's own operation name, as every plugin logs it.</param>
    /// <param name="path">The endpoint's path, exactly as the platform names it.</param>
    public static UpCloudCall Post(string operation, string path)
    {
        // The query is an empty list rather than null, so code that resolves the path can always
        // walk it.
        return new UpCloudCall(HttpMethod.Post, operation, path, [], Body: null);
    }

    /// <summary>Builds a creation: no query, and a body serialised as JSON.</summary>
    /// <typeparam name="TBody">The wire contract of the request body.</typeparam>
    /// <param name="operation">The method's own operation name, as every plugin logs it.</param>
    /// <param name="path">The endpoint's path, exactly as the platform names it.</param>
    /// <param name="body">The call's parameters, handed to the platform.</param>
    public static UpCloudCall Post<TBody>(string operation, string path, TBody body) where TBody : class
    {
        // The body is turned into text once, here, so later changes to the object passed in never
        // reach the request.
        return new UpCloudCall(HttpMethod.Post, operation, path, [], Serialize(body));
    }

    /// <summary>Builds a replacement: no query.</summary>
    public static UpCloudCall Put<TBody>(string operation, string path, TBody body) where TBody : class
    {
        return new UpCloudCall(HttpMethod.Put, operation, path, [], Serialize(body));
    }

    /// <summary>Builds a removal: no body, whatever the query says.</summary>
    public static UpCloudCall Delete(
        string operation,
        string path,
        params IReadOnlyList<KeyValuePair<string, string>> query)
    {
        // The query passes through unchanged, but the body is always null, so a removal never
        // carries content.
        return new UpCloudCall(HttpMethod.Delete, operation, path, query, Body: null);
    }

    private static string Serialize<TBody>(TBody body) where TBody : class
    {
        // These are the options Read and ReadErrorCode decode with, so property names agree in
        // both directions.
        return JsonSerializer.Serialize(body, UpCloudJson.Options);
    }
}
