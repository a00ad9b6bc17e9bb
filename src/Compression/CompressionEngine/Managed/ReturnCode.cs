namespace Xceed.Compression.CompressionEngine.Managed
{
  /// <summary>
  /// Return codes of the engine. XInflate casts 0 and -5 between FlushValue and ReturnCode, so the
  /// numbers are fixed.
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
