namespace Xceed.Compression.CompressionEngine.Managed
{
  /// <summary>
  /// Flush modes of deflate and inflate.
  /// </summary>
  internal enum FlushValue
  {
    Z_NO_FLUSH = 0,
    Z_PARTIAL_FLUSH = 1,
    Z_SYNC_FLUSH = 2,
    Z_FULL_FLUSH = 3,
    Z_FINISH = 4
  };
}
