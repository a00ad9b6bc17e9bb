using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A target added to a collection, with the changes recorded while it was added. Undo takes it
  /// out again; Redo puts it back at the index it had.
  /// </summary>
  internal class TargetAddedHistoryOperation : HistoryCollectionOperation
  {
    public TargetAddedHistoryOperation( IHistoryTarget target, IHistoryTargetCollection collection, string sDesc )
      : base( target, collection, sDesc )
    {
    }

    public override void Undo( HistoryOperationContext context )
    {
      base.Undo( context );
      UpdateCollection( context, false );
    }

    public override void Redo( HistoryOperationContext context )
    {
      UpdateCollection( context, true );
      base.Redo( context );
    }
  }
}
