/// <summary>
/// Chooses the format SharedZlibHelper.CompressionProvider compresses and decompresses with.
/// </summary>
public enum CompressionType
{
    GZip,
    BZip2,
    Zip,
}
