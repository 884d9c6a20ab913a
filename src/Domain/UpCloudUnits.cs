namespace Renrelia.Hostpanel.Plugins.UpCloud.Domain;

/// <summary>
/// The size units UpCloud's plans are measured in: UpCloud calls a mebibyte a MB and a gibibyte a GB.
/// </summary>
public static class UpCloudUnits
{
    public const long BytesPerMebibyte = 1048576;

    public const long BytesPerGibibyte = 1073741824;

    /// <summary>
    /// checked throws OverflowException instead of wrapping; for example 2048 MB gives 2147483648
    /// bytes.
    /// </summary>
    public static long FromMebibytes(long mebibytes) => checked(mebibytes * BytesPerMebibyte);

    public static long FromGibibytes(long gibibytes) => checked(gibibytes * BytesPerGibibyte);
}
