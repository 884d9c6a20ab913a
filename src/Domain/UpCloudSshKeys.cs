using System.Linq;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// What counts as a usable public key for <c>login_user.ssh_keys</c>.
/// </summary>
public static class UpCloudSshKeys
{
    /// <summary>The longest key UpCloud accepts.</summary>
    public const int MaxLength = 8192;

    private static readonly string[] KeyTypes = { "ssh-rsa ", "ssh-ed25519 ", "ecdsa-sha2-", "sk-ssh-ed25519@", "sk-ecdsa-" };

    /// <summary>
    /// A key starts with a type OpenSSH recognises and is printable ASCII. The space after the type is what tells a
    /// key of one type from another type sharing its prefix.
    /// </summary>
    public static bool IsValid(string key)
    {
        // Rejects empty or overlong keys and any control or non-ASCII character, including a
        // newline that would split the key.
        if (key.Length is 0 || key.Length > MaxLength || key.Any(character => character is < ' ' or > '~'))
        {
            return false;
        }

        // Ordinal, so the type must match in exact case.
        return KeyTypes.Any(type => key.StartsWith(type, System.StringComparison.Ordinal));
    }
}
