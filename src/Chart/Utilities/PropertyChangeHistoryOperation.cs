/*
 * Records a property-level field change that, when replayed, wraps the inherited field swap in
 * before and after notifications to the resolved target.
 */
using System;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A field change made through a property: the target is notified around the swap when the
  /// context asks for target updates.
  /// </summary>
  internal class PropertyChangeHistoryOperation : FieldChangeHistoryOperation
  {
    public PropertyChangeHistoryOperation( IHistoryTarget target, string fieldName, FieldCategory fieldCategory )
      : base( target, fieldName )
    {
      m_Category = fieldCategory;
    }

    public override void ToTreeNode( TreeNode parent, HistoryOperationContext context )
    {
      // The label joins the field name, its value and the category, each after a shared History
      // label string.
      TreeNode node = new TreeNode( History.s_sPropertyField + m_FieldName + History.s_sValue + m_FieldValue + History.s_sCategory + m_Category.ToString() );
      context.UpdateNode( node );
      parent.Nodes.Add( node );
    }

    internal override void Execute( HistoryOperationContext context )
    {
      // Resolved once up front so both notifications go to the same object around the base swap.
      IHistoryTarget target = context.m_objectPool.ResolveHistoryTarget( m_Type, m_ID );
      if( context.m_bUpdateTarget )
        target.OnBeforeHistoryFieldChange( m_FieldName, null, m_Category );

      base.Execute( context );

      if( context.m_bUpdateTarget )
        target.OnAfterHistoryFieldChange( m_FieldName, null, m_Category );
    }

    /// <summary>
    /// Category handed to both notifications and shown in the tree label.
    /// </summary>
    internal FieldCategory m_Category;
  }
}
