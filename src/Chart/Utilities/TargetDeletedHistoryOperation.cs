using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A target deleted from a collection. It is started before the caller removes the target, so
  /// the index read here is the one Undo puts it back at.
  /// </summary>
  internal class TargetDeletedHistoryOperation : HistoryCollectionOperation
  {
    public TargetDeletedHistoryOperation( IHistoryTarget target, IHistoryTargetCollection collection, string sDesc )
      : base( target, collection, sDesc )
    {
    }

    public override void Undo( HistoryOperationContext context )
    {
      UpdateCollection( context, true );
      base.Undo( context );
    }

    public override void Redo( HistoryOperationContext context )
    {
      base.Redo( context );
      UpdateCollection( context, false );
    }
  }
}
