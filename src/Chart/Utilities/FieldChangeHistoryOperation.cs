/*
 * Records one field's value so undo and redo can put it back. The operation keeps the target's
 * type and Id, not the target itself, and each run looks the target up again through the context's
 * object pool. Undo and Redo share the same Execute step, which writes the stored value and keeps
 * whatever ReplaceFieldValue returns for the next call.
 */
using System;

namespace Xceed.Chart.Utilities
{
  internal class FieldChangeHistoryOperation : HistoryOperation
  {
    // Constructors

    public FieldChangeHistoryOperation( IHistoryTarget target, string fieldName )
    {
      m_ID = target.Id;
      m_Type = target.GetType();
      m_FieldName = fieldName;
      // The copy is taken at construction, so it holds the field's value at the moment the change
      // is recorded.
      m_FieldValue = ReflectorReplicator.GetFieldValueCopy( target, fieldName );
    }

    // Methods
    
    public override string GetDescription()
    {
      return( History.s_sProperty + CommonFunctions.RemoveConvention( m_FieldName ) + History.s_sChange );
    }

    public override void Undo( HistoryOperationContext context )
    {
      Execute( context );
    }

    public override void Redo( HistoryOperationContext context )
    {
      Execute( context );
    }

    public override void ToTreeNode( System.Windows.Forms.TreeNode parent, HistoryOperationContext context )
    {
      System.Windows.Forms.TreeNode n = new System.Windows.Forms.TreeNode( History.s_sFieldChangeField + m_FieldName + History.s_sValue + m_FieldValue );
      context.UpdateNode( n );
      parent.Nodes.Add( n );
    }

    // Internal Methods

    internal virtual void Execute( HistoryOperationContext context )
    {
      IHistoryTarget target = context.m_objectPool.ResolveHistoryTarget( m_Type, m_ID );
      // Storing the returned value here is what lets a later Undo or Redo call this same method
      // again.
      m_FieldValue = ReflectorReplicator.ReplaceFieldValue( target, m_FieldName, m_FieldValue );
    }

    // Fields

    internal Guid m_ID;
    internal Type m_Type;
    internal string m_FieldName;
    internal object m_FieldValue;
  }
}
