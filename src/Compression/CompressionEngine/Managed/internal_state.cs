/*
 * Empty base for per-stream codec state, extended by XInflate.internal_state.
 */
namespace Xceed.Compression.CompressionEngine.Managed
{
  internal abstract class internal_state
  {
  }
}
