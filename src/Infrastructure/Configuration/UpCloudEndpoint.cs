namespace Renrelia.Hostpanel.Plugins.UpCloud.Infrastructure.Configuration;

using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Text;
using global::Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
///     The upCloud API endpoint, built from the admin-configured server connection.
///     upCloud authenticates with either a single <c>Authorization: Bearer</c> API token or
///     HTTP Basic credentials, so the immutable API address is paired with the matching header.
/// </summary>
public sealed class UpCloudEndpoint
{
    private const string BearerScheme = "Bearer";
    private const string BasicScheme = "Basic";
    private const char BasicSeparator = ':';
    private const string ArgumentSeparator = "&";
    private const string ValueSeparator = "=";

    /// <summary>
    /// Built once from constants, so no server connection can redirect requests or credentials to
    /// another host.
    /// </summary>
    private static readonly Uri ApiAddress = new UriBuilder(Uri.UriSchemeHttps, UpCloudConnectionDefaults.Host, UpCloudConnectionDefaults.Port).Uri;

    private readonly string _scheme;
    private readonly string _parameter;

    private UpCloudEndpoint(string scheme, string parameter)
    {
        _scheme = scheme;
        _parameter = parameter;
    }

    /// <summary>api.upcloud.com:443 over HTTPS; never taken from the connection.</summary>
    public Uri BaseAddress => ApiAddress;

    /// <summary>True when the scheme is the API-token header scheme.</summary>
    public bool UsesToken => _scheme == BearerScheme;

    /// <summary>
    ///     Builds the endpoint, or null for anything other than the immutable https default with
    ///     usable credentials.
    /// </summary>
    public static UpCloudEndpoint? TryCreate(PanelServerConnection server)
    {
        // SSL off sends the token in clear text; it never falls back to plain HTTP.
        if (!server.UseSsl || !IsApiServer(server))
        {
            return null;
        }

        // A usable token wins even when a username and password are also set.
        if (IsUsable(server.ApiToken))
        {
            return new UpCloudEndpoint(BearerScheme, server.ApiToken);
        }

        // Basic credentials encode as username:password, so each part must be clean.
        var passwordUsable = !string.IsNullOrEmpty(server.Password)
                             && !server.Password.Any(char.IsControl);
        // The first colon splits username from password, so only the username must be colon-free.
        // For example, "alice" and "p:w" give "alice:p:w".
        if (IsUsable(server.Username) && passwordUsable && !server.Username.Contains(BasicSeparator))
        {
            var credentials = server.Username + BasicSeparator + server.Password;
            // Base64 of the UTF-8 bytes; for example, "a:b" becomes "YTpi".
            return new UpCloudEndpoint(BasicScheme, Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
        }

        return null;
    }

    /// <summary>https://api.upcloud.com:443/{path}?{escaped query}.</summary>
    public Uri Resolve(string path, IEnumerable<KeyValuePair<string, string>> query)
    {
        // Keys and values are escaped, so an "&" or "=" inside a value cannot start a new
        // argument. For example, ("zone", "de fra1") gives "zone=de%20fra1". An empty query gives
        // an empty string and no "?" part.
        var arguments = string.Join(
            ArgumentSeparator,
            query.Select(pair => Uri.EscapeDataString(pair.Key) + ValueSeparator
                                 + Uri.EscapeDataString(pair.Value)));
        // The leading slash is added here, so callers pass paths without one, as the UpCloudPaths
        // constants are written.
        return new UriBuilder(BaseAddress) { Path = "/" + path, Query = arguments }.Uri;
    }

    /// <summary>Authorization credentials for one request; the token or header value is only set here.</summary>
    public AuthenticationHeaderValue Authorization()
    {
        return new AuthenticationHeaderValue(_scheme, _parameter);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"UpCloudEndpoint {{ BaseAddress = {BaseAddress}, Scheme = {_scheme}, Credentials = *** }}";
    }

    private static bool IsApiServer(PanelServerConnection server)
    {
        // The host matches in any letter case, and a connection with no port counts as 443.
        return string.Equals(server.Hostname, UpCloudConnectionDefaults.Host, StringComparison.OrdinalIgnoreCase)
               && (!server.Port.HasValue || server.Port == UpCloudConnectionDefaults.Port);
    }

    /// <summary>
    /// Null, empty, or any whitespace or control character makes the value unusable as a header
    /// credential.
    /// </summary>
    private static bool IsUsable([NotNullWhen(true)] string? value)
    {
        return !string.IsNullOrEmpty(value) && !value.Any(
            static character => char.IsWhiteSpace(character) || char.IsControl(character));
    }
}
