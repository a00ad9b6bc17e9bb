using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// Supplied by the caller: finds a history target by its runtime type and id.
  /// </summary>
  public interface IHistoryGUIDPool
  {
    IHistoryTarget ResolveHistoryTarget( Type type, Guid id );
  }
}
