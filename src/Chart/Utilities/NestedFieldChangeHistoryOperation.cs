/*
 * Undo record for one field inside an object that is reached from a history target through a path
 * of member names. It stores the target's id and type rather than the target, and resolves it from
 * the context's object pool when run. Undo and Redo both swap the stored value with the field's
 * current value, so the same record alternates between the two states.
 */
using System;
using System.Windows.Forms;


namespace Xceed.Chart.Utilities
{
/// <summary>
/// NestedFieldChangeHistoryOperation.
/// </summary>
internal class NestedFieldChangeHistoryOperation : HistoryOperation
{
  public NestedFieldChangeHistoryOperation(IHistoryTarget target, string[] nestedObjectPath, string fieldName)
  {
    m_ID = target.Id;
    m_Type = target.GetType();
    m_NestedObjectPath = (string[])nestedObjectPath.Clone();
    m_FieldName = fieldName;

    // Captures a copy of the field as it is at recording time, which is the value the first Undo
    // restores.
    Object nestedTarget = ReflectorReplicator.GetNestedObject(target, m_NestedObjectPath);
    m_FieldValue = ReflectorReplicator.GetFieldValueCopy(nestedTarget, fieldName);
  }

  public override void ToTreeNode(TreeNode parent, HistoryOperationContext context)
  {
    TreeNode node = new TreeNode(History.s_sNestedField + m_FieldName + History.s_sValue + m_FieldValue );
    context.UpdateNode(node);
    parent.Nodes.Add(node);
  }

  public override string GetDescription()
  {
    return History.s_sProperty + CommonFunctions.RemoveConvention(m_FieldName) + History.s_sChange;
  }

  public override void Undo(HistoryOperationContext context)
  {
    Execute(context);
  }

  public override void Redo(HistoryOperationContext context)
  {
    Execute(context);
  }



  internal virtual void Execute(HistoryOperationContext context)
  {
    IHistoryTarget target = context.m_objectPool.ResolveHistoryTarget(m_Type, m_ID); 

    Object nestedTarget = ReflectorReplicator.GetNestedObject(target, m_NestedObjectPath);

    m_FieldValue = ReflectorReplicator.ReplaceFieldValue(nestedTarget, m_FieldName, m_FieldValue);
  }

  

  // Fields
  internal Guid m_ID;
  internal Type m_Type;
  internal string m_FieldName; 
  internal string[] m_NestedObjectPath;  
  internal Object m_FieldValue;      
}

} // End Namespace
