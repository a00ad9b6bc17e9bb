using System;
using System.Collections;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A collection of history targets that is itself a target, so the pool can find it again.
  /// </summary>
  public interface IHistoryTargetCollection : IHistoryTarget, IList
  {
  }
}
