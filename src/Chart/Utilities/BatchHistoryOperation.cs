/*
 * Groups operations under one description so they undo and redo as one step, each run with the
 * context that OverrideContext returns. ToTreeNode shows the batch as one node, labelled prefix
 * plus description, with a child for each operation.
 */
using System;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// Operations recorded as one undo step. Undo runs them newest first and Redo oldest first, each
  /// with the context that OverrideContext gives.
  /// </summary>
  internal class BatchHistoryOperation : HistoryOperation
  {
    // Constructors

    public BatchHistoryOperation( string sDesc )
    {
      m_sDesc = sDesc;
      // A subclass constructor runs after this body, so it can replace this prefix.
      m_sNodePrefix = History.s_sBatch;
      m_Operations = new HistoryOperationStack();
    }

    // Methods

    public void Push( HistoryOperation op )
    {
      m_Operations.Push( op );
    }

    public virtual HistoryOperationContext OverrideContext( HistoryOperationContext context )
    {
      // The base hands back the caller's context unchanged; Undo, Redo and ToTreeNode call this
      // once and share the result across all children.
      return( context );
    }

    public override string GetDescription()
    {
      return( m_sDesc );
    }

    public override void Undo( HistoryOperationContext context )
    {
      HistoryOperationContext inner = OverrideContext( context );
      // Walks indices from Count-1 down to 0, so three operations are undone as index 2, then 1,
      // then 0.
      for( int i = m_Operations.Count - 1; i >= 0; --i )
      {
        ( (HistoryOperation)m_Operations[i] ).Undo( inner );
      }
    }

    public override void Redo( HistoryOperationContext context )
    {
      HistoryOperationContext inner = OverrideContext( context );
      foreach( HistoryOperation op in m_Operations )
      {
        op.Redo( inner );
      }
    }

    public override void ToTreeNode( TreeNode parent, HistoryOperationContext context )
    {
      TreeNode node = new TreeNode( m_sNodePrefix + m_sDesc );
      // The batch's own node is updated with the outer context; only its children get the
      // overridden one.
      context.UpdateNode( node );
      parent.Nodes.Add( node );

      HistoryOperationContext inner = OverrideContext( context );
      foreach( HistoryOperation op in m_Operations )
      {
        op.ToTreeNode( node, inner );
      }
    }

    // Fields

    internal string m_sDesc;
    internal string m_sNodePrefix;
    internal HistoryOperationStack m_Operations;
  }
}
