namespace Xceed.Compression.CompressionEngine.Managed
{
  /// <summary>
  /// Z_FILTERED drops short matches; Z_HUFFMAN_ONLY looks for no match at all.
  /// </summary>
  internal enum CompressionStrategy
  {
    Z_DEFAULT_STRATEGY = 0,
    Z_FILTERED = 1,
    Z_HUFFMAN_ONLY = 2
  };
}
