/*
 * Wraps a batch of changes to one target in a single before and after notification. The target is
 * stored as its id and runtime type and is resolved through the context's pool each time. Children
 * run under a cloned context with m_bUpdateTarget cleared, so they send no notifications of their
 * own.
 */
using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A batch of changes to one target, which is notified once around the whole batch instead of
  /// once for each operation in it.
  /// </summary>
  internal class SingleTargetBatchHistoryOperation : BatchHistoryOperation
  {
    // Constructors

    public SingleTargetBatchHistoryOperation( IHistoryTarget target, string sDesc )
      : base( sDesc )
    {
      m_ID = target.Id;
      m_Type = target.GetType();
      // A null path and the General category stand for the target itself; the nested subclass
      // replaces both after this constructor runs.
      m_NestedObjectPath = null;
      m_Category = FieldCategory.General;
      m_sNodePrefix = History.s_sSingleTargetBatch;
    }

    // Methods

    public override HistoryOperationContext OverrideContext( HistoryOperationContext context )
    {
      // Clearing the flag on a copy leaves the caller's context as it was.
      HistoryOperationContext copy = (HistoryOperationContext)context.Clone();
      copy.m_bUpdateTarget = false;
      return( copy );
    }

    public override void Undo( HistoryOperationContext context )
    {
      NotifyTarget( context, true );
      base.Undo( context );
      NotifyTarget( context, false );
    }

    public override void Redo( HistoryOperationContext context )
    {
      NotifyTarget( context, true );
      base.Redo( context );
      NotifyTarget( context, false );
    }

    internal void NotifyTarget( HistoryOperationContext context, bool bBefore )
    {
      // Under an enclosing batch's quiet context, this batch stays silent as well.
      if( !context.m_bUpdateTarget )
        return;
      IHistoryTarget target = context.m_objectPool.ResolveHistoryTarget( m_Type, m_ID );
      if( bBefore )
        target.OnBeforeHistoryFieldChange( "", m_NestedObjectPath, m_Category );
      else
        target.OnAfterHistoryFieldChange( "", m_NestedObjectPath, m_Category );
    }

    // Fields

    internal Guid m_ID;
    internal Type m_Type;
    internal string[] m_NestedObjectPath;
    internal FieldCategory m_Category;
  }
}
