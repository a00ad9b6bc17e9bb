/*
 * Undo/redo recorder for history targets. Each Record call builds an operation and passes it to
 * RecordOperation, which adds it to the innermost open batch or, with no batch open, pushes it on
 * the undo stack, trims that stack to the depth limit and empties the redo stack. Start calls open
 * batches on a batch stack that EndBatch closes in reverse order, so batches nest. Undo and Redo
 * move one operation between the two stacks. While either suspend flag is set, nothing is recorded
 * and undo and redo are refused.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{
  public class History
  {
    // Constructors

    public History()
    {
      // Up to 100 undo entries are kept by default; the UndoLevels setter refuses values below
      // one.
      m_nUndoLevels = 100;
      m_BatchStack = new HistoryOperationStack();
      m_UndoStack = new HistoryOperationStack();
      m_RedoStack = new HistoryOperationStack();
      m_bSuspend = false;
    }

    // Properties

    [EditorBrowsable( EditorBrowsableState.Never )]
    public HistoryOperationStack UndoStack
    {
      get
      {
        return( m_UndoStack );
      }
    }

    [EditorBrowsable( EditorBrowsableState.Never )]
    public HistoryOperationStack RedoStack
    {
      get
      {
        return( m_RedoStack );
      }
    }

    // Methods

    public void DumpToListBoxes( ListBox undoList, ListBox redoList )
    {
      undoList.Items.Clear();
      redoList.Items.Clear();

      // Stacks enumerate in list order, so the oldest entry is listed first and the most recent
      // last.
      foreach( HistoryOperation op in m_UndoStack )
      {
        undoList.Items.Add( op.GetDescription() );
      }

      foreach( HistoryOperation op in m_RedoStack )
      {
        redoList.Items.Add( op.GetDescription() );
      }
    }

    public void DumpToTrees( TreeView undoTree, TreeView redoTree )
    {
      undoTree.Nodes.Clear();
      redoTree.Nodes.Clear();

      TreeNode undoNode = new TreeNode( "UndoCommands" );
      undoTree.Nodes.Add( undoNode );

      TreeNode redoNode = new TreeNode( "RedoCommands" );
      redoTree.Nodes.Add( redoNode );

      foreach( HistoryOperation op in m_UndoStack )
      {
        // A context built with updating on makes UpdateNode color each node red.
        HistoryOperationContext context = new HistoryOperationContext( true, m_GuidPool );
        op.ToTreeNode( undoNode, context );
      }

      foreach( HistoryOperation op in m_RedoStack )
      {
        HistoryOperationContext context = new HistoryOperationContext( true, m_GuidPool );
        op.ToTreeNode( redoNode, context );
      }
    }

    public void SetGUIDPool( IHistoryGUIDPool pool )
    {
      m_GuidPool = pool;
    }

    /// <summary>
    /// Pops the newest entry, reverts it and moves it to the redo stack; no depth limit applies to
    /// the redo stack.
    /// </summary>
    public virtual void Undo()
    {
      if( !CanUndo() )
        return;
      HistoryOperationContext context = new HistoryOperationContext( true, m_GuidPool );
      HistoryOperation temp = m_UndoStack.Pop();
      temp.Undo( context );
      m_RedoStack.Push( temp );
      if( UndoExecuted != null )
        UndoExecuted( this, EventArgs.Empty );
    }

    /// <summary>
    /// Moving an entry back to the undo stack can exceed the limit, so the depth is enforced again
    /// here.
    /// </summary>
    public virtual void Redo()
    {
      if( !CanRedo() )
        return;
      HistoryOperationContext context = new HistoryOperationContext( true, m_GuidPool );
      HistoryOperation temp = m_RedoStack.Pop();
      temp.Redo( context );
      m_UndoStack.Push( temp );
      m_UndoStack.EnforceDepth( m_nUndoLevels );
      if( RedoExecuted != null )
        RedoExecuted( this, EventArgs.Empty );
    }

    public bool CanRedo()
    {
      // Both checks return false while suspended, which also turns Undo and Redo into no-ops.
      return ( ( m_RedoStack.IsEmpty() == false ) && ( IsSuspended() == false ) );
    }

    public bool CanUndo()
    {
      return ( ( m_UndoStack.IsEmpty() == false ) && ( IsSuspended() == false ) );
    }

    public void Clear()
    {
      m_BatchStack.Clear();
      m_UndoStack.Clear();
      m_RedoStack.Clear();
      if( HistoryCleared != null )
        HistoryCleared( this, EventArgs.Empty );
    }

    /// <summary>
    /// Unlike Clear, also lifts both suspend flags.
    /// </summary>
    public void Reset()
    {
      Clear();
      m_bSuspend = false;
      m_bInternalSuspend = false;
    }

    /// <summary>
    /// The operation copies the field's value at the time of this call, and that copy is what the
    /// first Undo hands to ReplaceFieldValue.
    /// </summary>
    public void RecordFieldChange( IHistoryTarget target, string fieldname )
    {
      if( IsSuspended() )
        return;
      FieldChangeHistoryOperation op = new FieldChangeHistoryOperation( target, fieldname );
      RecordOperation( op );
    }

    public void RecordNestedFieldChange( IHistoryTarget target, string[] nestedObjectPath, string fieldname )
    {
      if( IsSuspended() )
        return;
      NestedFieldChangeHistoryOperation op = new NestedFieldChangeHistoryOperation( target, nestedObjectPath, fieldname );
      RecordOperation( op );
    }

    public void RecordPropertyChange( IHistoryTarget target, string fieldname, FieldCategory fieldCategory )
    {
      if( IsSuspended() )
        return;
      PropertyChangeHistoryOperation op = new PropertyChangeHistoryOperation( target, fieldname, fieldCategory );
      RecordOperation( op );
    }

    public void RecordNestedPropertyChange( IHistoryTarget target, string[] nestedObjectPath, string fieldname )
    {
      if( IsSuspended() )
        return;
      NestedPropertyChangeHistoryOperation op = new NestedPropertyChangeHistoryOperation( target, nestedObjectPath, fieldname );
      RecordOperation( op );
    }

    public void RecordStateChange( IHistoryTarget target )
    {
      if( IsSuspended() )
        return;
      StateChangeHistoryOperation op = new StateChangeHistoryOperation( target );
      RecordOperation( op );
    }

    public void RecordNestedStateChange( IHistoryTarget target, string[] nestedObjectPath )
    {
      if( IsSuspended() )
        return;
      NestedStateChangeHistoryOperation op = new NestedStateChangeHistoryOperation( target, nestedObjectPath );
      RecordOperation( op );
    }

    /// <summary>
    /// Only opens a batch; nothing reaches the undo stack until the matching EndBatch.
    /// </summary>
    public void StartTargetAdded( IHistoryTarget target, IHistoryTargetCollection collection, string sDesc )
    {
      if( IsSuspended() )
        return;
      TargetAddedHistoryOperation op = new TargetAddedHistoryOperation( target, collection, sDesc );
      m_BatchStack.Push( op );
    }

    public void StartTargetDeleted( IHistoryTarget target, IHistoryTargetCollection collection, string sDesc )
    {
      if( IsSuspended() )
        return;
      TargetDeletedHistoryOperation op = new TargetDeletedHistoryOperation( target, collection, sDesc );
      m_BatchStack.Push( op );
    }

    public void StartBatch( string sDesc )
    {
      if( IsSuspended() )
        return;
      BatchHistoryOperation op = new BatchHistoryOperation( sDesc );
      m_BatchStack.Push( op );
    }

    public void StartSingleTargetBatch( IHistoryTarget target, string sDesc )
    {
      if( IsSuspended() )
        return;
      SingleTargetBatchHistoryOperation op = new SingleTargetBatchHistoryOperation( target, sDesc );
      m_BatchStack.Push( op );
    }

    public void StartSingleTargetNestedBatch( IHistoryTarget target, string[] nestedObjectPath, string sDesc )
    {
      if( IsSuspended() )
        return;
      SingleTargetNestedBatchHistoryOperation op = new SingleTargetNestedBatchHistoryOperation( target, nestedObjectPath, sDesc );
      m_BatchStack.Push( op );
    }

    /// <summary>
    /// Closes the innermost batch; RecordOperation then nests it in the enclosing batch or, if none
    /// is open, records it as one undo entry. Each call must match an earlier Start call, because
    /// Pop on an empty stack throws ArgumentOutOfRangeException.
    /// </summary>
    public void EndBatch()
    {
      if( IsSuspended() )
        return;
      HistoryOperation op = m_BatchStack.Pop();
      RecordOperation( op );
    }

    /// <summary>
    /// Discards the innermost batch and everything recorded into it; the targets themselves are
    /// left as they are.
    /// </summary>
    public void RollbackBatch()
    {
      if( IsSuspended() )
        return;
      m_BatchStack.Pop();
    }

    // Fields

    public event EventHandler OperationRecorded;
    public event EventHandler UndoExecuted;
    public event EventHandler RedoExecuted;
    public event EventHandler HistoryCleared;
    /// <summary>
    /// Open batches, with the innermost at the end of the list.
    /// </summary>
    internal HistoryOperationStack m_BatchStack;
    internal HistoryOperationStack m_UndoStack;
    internal HistoryOperationStack m_RedoStack;
    internal bool m_bSuspend;
    internal bool m_bInternalSuspend;
    internal int m_nUndoLevels;
    internal IHistoryGUIDPool m_GuidPool;
    /// <summary>
    /// Text pieces joined with field names and values to build operation descriptions and tree-node
    /// labels.
    /// </summary>
    public static string s_sBatch = "Batch: ";
    public static string s_sProperty = "Property '";
    public static string s_sChange = "' change";
    public static string s_sSingleTargetBatch = "Single Target Batch: ";
    public static string s_sState = " State Change";
    public static string s_sStateTarget = "State change. Target type: ";
    public static string s_sPropertyField = "Property Change. Field: ";
    public static string s_sValue = " Value: ";
    public static string s_sCategory = " Category: ";
    public static string s_sField = " Field: ";
    public static string s_sNestedProperty = "Nested Property Change. ";
    public static string s_sFieldChangeField = "Field Change. Field: ";
    public static string s_sNestedField = "Nested Field Change. Field: ";
    public static string s_sTargerID = " Target ID: ";

    // Properties

    public bool Suspend
    {
      get
      {
        return( m_bSuspend );
      }
      set
      {
        m_bSuspend = value;
        if( m_bSuspend )
          Clear();
      }
    }

    /// <summary>
    /// Blocks recording, undo and redo just like Suspend, but leaves the stacks intact.
    /// </summary>
    public bool InternalSuspend
    {
      get
      {
        return( m_bInternalSuspend );
      }
      set
      {
        m_bInternalSuspend = value;
      }
    }

    public int UndoLevels
    {
      get
      {
        return( m_nUndoLevels );
      }
      // With 5 undo entries, setting 3 drops the 2 oldest at once.
      set
      {
        if( value < 1 )
        {
          throw( new Exception( "History depth must be at least one" ) );
        }
        m_nUndoLevels = value;
        m_UndoStack.EnforceDepth( m_nUndoLevels );
      }
    }

    // Methods

    internal bool IsSuspended()
    {
      return( ( m_bSuspend == true ) || ( m_bInternalSuspend == true ) );
    }

    /// <summary>
    /// The innermost open batch must be a BatchHistoryOperation for this cast to succeed.
    /// OperationRecorded fires only for top-level entries, not for operations added to a batch, and
    /// every top-level entry discards all redo entries.
    /// </summary>
    internal void RecordOperation( HistoryOperation op )
    {
      if( m_BatchStack.IsEmpty() == false )
      {
        BatchHistoryOperation batch = (BatchHistoryOperation)m_BatchStack.GetLast();
        batch.Push( op );
      }
      else
      {
        m_UndoStack.Push( op );
        m_UndoStack.EnforceDepth( m_nUndoLevels );
        m_RedoStack.Clear();
        if( OperationRecorded != null )
          OperationRecorded( this, EventArgs.Empty );
      }
    }
  }
}
