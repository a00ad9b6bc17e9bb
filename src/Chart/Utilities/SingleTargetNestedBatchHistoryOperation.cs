using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A single-target batch for an object nested in the target; the notifications carry its path.
  /// </summary>
  internal class SingleTargetNestedBatchHistoryOperation : SingleTargetBatchHistoryOperation
  {
    public SingleTargetNestedBatchHistoryOperation( IHistoryTarget target, string[] nestedObjectPath, string sDesc )
      : base( target, sDesc )
    {
      m_NestedObjectPath = (string[])nestedObjectPath.Clone();
      m_Category = FieldCategory.Nested;
    }
  }
}
