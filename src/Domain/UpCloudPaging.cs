using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The numbers the platform pages by, and the rules that keep a cursor of its own within them.
/// </summary>
public static class UpCloudPaging
{
    /// <summary>How many answers one piece comes in at the most.</summary>
    public const int PageSize = 100;

    /// <summary>The largest offset the platform accepts at all.</summary>
    public const int MaxOffset = 1_000_000;

    /// <summary>
    /// Seven digits reach 9,999,999. That covers MaxOffset and never overflows int.Parse.
    /// </summary>
    private const int MaxDigits = 7;

    /// <summary>
    /// Reads a cursor the plugin gave out itself back in, and decides whether it is one of its
    /// own. A cursor of its own is always a positive whole multiple of the piece size, written
    /// without leading zeros and not beyond the largest offset; anything else is refused.
    /// </summary>
    /// <param name="cursor">The text it was handed, or nothing where no cursor was given.</param>
    /// <param name="offset">The offset it stands at; 0 where none was given.</param>
    /// <returns>Whether the cursor was accepted.</returns>
    public static bool TryReadCursor(string? cursor, out int offset)
    {
        offset = 0;
        if (cursor is null)
        {
            // No cursor means the first piece, at offset 0.
            return true;
        }

        // Leading zeros are refused so each offset has one spelling: "0100" fails, while "100"
        // passes. "0" passes this check and fails the positive test below.
        if (cursor is not { Length: > 0 and <= MaxDigits } || !cursor.All(char.IsAsciiDigit) || (cursor.Length > 1 && cursor[0] == '0'))
        {
            return false;
        }

        offset = int.Parse(cursor, NumberStyles.None, CultureInfo.InvariantCulture);
        // For example, "200" is accepted. "150", "0" and "1000100" are refused, though offset
        // still holds the parsed value on refusal.
        return offset > 0 && offset <= MaxOffset && offset % PageSize == 0;
    }

    /// <summary>
    /// The cursor of the next piece. A cursor beyond the largest offset would be refused at the
    /// next reading anyway, so it is not handed out at all and the listing ends here instead.
    /// </summary>
    /// <param name="offset">Where this piece stands.</param>
    /// <param name="count">How many answers this piece came in.</param>
    /// <returns>The cursor, or nothing where the piece was the last.</returns>
    public static string? NextCursor(int offset, int count)
    {
        int next = offset + PageSize;
        // A piece shorter than PageSize ends the listing. At offset 999,900 the next cursor is
        // "1000000". At 1,000,000 the next would be 1,000,100, past MaxOffset, so the listing
        // ends.
        return count >= PageSize && next <= MaxOffset ? next.ToString(CultureInfo.InvariantCulture) : null;
    }
}
