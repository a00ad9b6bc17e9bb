using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A state change of the target itself: the nested operation with an empty path, notifying the
  /// target as a whole.
  /// </summary>
  internal class StateChangeHistoryOperation : NestedStateChangeHistoryOperation
  {
    public StateChangeHistoryOperation( IHistoryTarget target )
      : base( target, new string[0] )
    {
    }

    public override void Undo( HistoryOperationContext context )
    {
      Execute( context );
    }

    public override void Redo( HistoryOperationContext context )
    {
      Execute( context );
    }

    internal new void Execute( HistoryOperationContext context )
    {
      IHistoryTarget target = context.m_objectPool.ResolveHistoryTarget( m_Type, m_ID );
      HistoryOperationContext quiet = (HistoryOperationContext)context.Clone();
      quiet.m_bUpdateTarget = false;

      if( context.m_bUpdateTarget )
        target.OnBeforeHistoryFieldChange( "", null, FieldCategory.General );

      base.Execute( quiet );

      if( context.m_bUpdateTarget )
        target.OnAfterHistoryFieldChange( "", null, FieldCategory.General );
    }
  }
}
