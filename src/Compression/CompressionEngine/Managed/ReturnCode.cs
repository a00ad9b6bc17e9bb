namespace Xceed.Compression.CompressionEngine.Managed
{
  /// <summary>
  /// Return codes of the engine. XInflate keeps Z_OK and Z_BUF_ERROR in a FlushValue and casts
  /// them back, so the numbers are fixed.
  /// </summary>
  internal enum ReturnCode
  {
    Z_OK = 0,
    Z_STREAM_END = 1,
    Z_NEED_DICT = 2,
    Z_STREAM_ERROR = -2,
    Z_DATA_ERROR = -3,
    Z_MEM_ERROR = -4,
    Z_BUF_ERROR = -5
  };
}
