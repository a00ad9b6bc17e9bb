namespace Xceed.Compression.CompressionEngine.Managed
{
  /// <summary>
  /// What deflate guesses of its input, in z_stream_s.data_type.
  /// </summary>
  internal enum DataTypeValue
  {
    Z_BINARY = 0,
    Z_ASCII = 1,
    Z_UNKNOWN = 2
  };
}
