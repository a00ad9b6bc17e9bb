/*
 * Performs the same field swap as NestedFieldChangeHistoryOperation. When the context asks for
 * target updates, it also notifies the owning target before and after, passing the field name and
 * nested path. The target therefore sees the old value in the before call and the new one in the
 * after call.
 */
using System;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{

/// <summary>
/// NestedPropertyChangeHistoryOperation.
/// </summary>
internal class NestedPropertyChangeHistoryOperation: NestedFieldChangeHistoryOperation
{
  public NestedPropertyChangeHistoryOperation(IHistoryTarget target, string[] nestedObjectPath, string fieldName):
             base(target, nestedObjectPath, fieldName)
  {
  }

  public override void ToTreeNode(TreeNode parent,  HistoryOperationContext context)
  {
    TreeNode node = new TreeNode(History.s_sNestedProperty + History.s_sField + m_FieldName + History.s_sValue + m_FieldValue);
    context.UpdateNode(node);
    parent.Nodes.Add(node);
  }

  public override string GetDescription()
  {
    return History.s_sProperty + CommonFunctions.RemoveConvention(m_FieldName) + History.s_sChange;
  }

  internal override void Execute(HistoryOperationContext context)
  {
    if (context.m_bUpdateTarget)
    {
      IHistoryTarget target = context.m_objectPool.ResolveHistoryTarget(m_Type, m_ID);
      target.OnBeforeHistoryFieldChange(m_FieldName, m_NestedObjectPath, FieldCategory.Nested);
    }

    //Actually does affect the change...
    base.Execute(context);


    if (context.m_bUpdateTarget)
    {
      // Resolved again after the swap rather than reused; both lookups use the same type and id.
      IHistoryTarget target = context.m_objectPool.ResolveHistoryTarget(m_Type, m_ID);
      target.OnAfterHistoryFieldChange(m_FieldName, m_NestedObjectPath, FieldCategory.Nested);
    }
  }
}

} // End Namespace
