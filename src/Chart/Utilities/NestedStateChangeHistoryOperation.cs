/*
 * Undo record for a whole nested object. It snapshots the object found along the path from a
 * target. On Undo or Redo it copies the snapshot's fields back onto the live object while keeping
 * a fresh snapshot of the state it replaced, so repeated calls alternate. Notifications use an
 * empty field name and are sent only when the context asks for target updates.
 */
using System;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{
/// <summary>
/// NestedStateChangeHistoryOperation.
/// </summary>
internal class NestedStateChangeHistoryOperation: HistoryOperation
{
  public NestedStateChangeHistoryOperation(IHistoryTarget target, string[] nestedObjectPath)
  {
    m_ID = target.Id;
    m_Type = target.GetType();
    m_NestedObjectPath = (string[])nestedObjectPath.Clone();

    object nestedTarget = ReflectorReplicator.GetNestedObject(target, m_NestedObjectPath);
    m_State = GetTargetState( nestedTarget );
  }

  public override String ToString()
  {
    return History.s_sStateTarget + m_Type.ToString();
  }

  public override void ToTreeNode(TreeNode parent, HistoryOperationContext context)
  {
    TreeNode node = new TreeNode(History.s_sStateTarget + m_Type.ToString() + History.s_sTargerID +m_ID.ToString());
    context.UpdateNode(node);
    parent.Nodes.Add(node);
  }

  public override String GetDescription()
  {
    return m_Type.ToString() + History.s_sState;
  }

  public override void Undo(HistoryOperationContext context)
  {
    Execute(context);
  }

  public override void Redo(HistoryOperationContext context)
  {
    Execute(context);
  }

  internal void Execute(HistoryOperationContext context)
  {
    IHistoryTarget target = context.m_objectPool.ResolveHistoryTarget(m_Type, m_ID); 

    if (context.m_bUpdateTarget)
    {
      target.OnBeforeHistoryFieldChange("", m_NestedObjectPath, FieldCategory.Nested);
    }

    object nestedTarget = ReflectorReplicator.GetNestedObject(target, m_NestedObjectPath);

    // Taken before SetTargetState; reversing the two would store the restored state and lose the
    // one being undone.
    object newState = GetTargetState( nestedTarget );
    SetTargetState(nestedTarget, m_State);              
    m_State = newState;

    if (context.m_bUpdateTarget)
    {
      target.OnAfterHistoryFieldChange("", m_NestedObjectPath, FieldCategory.Nested);
    }
  }

  /// <summary>
  /// Copies field values into the existing object instead of replacing it, so references other code
  /// holds to the nested object keep pointing at the updated object.
  /// </summary>
  internal void SetTargetState(object target, object state)
  {
    ReflectorReplicator replicator = new ReflectorReplicator();
    replicator.CopyFields(state, target);
  }

  /// <summary>
  /// Returns a clone when the object is ICloneable; otherwise it returns the live object itself.
  /// </summary>
  internal object GetTargetState(object target)
  {
    if (target is ICloneable)
      return ((ICloneable)target).Clone();
    return target;
  }

  // Fields
  public Guid m_ID; 
  public Type m_Type;
  public object m_State;
  internal string[] m_NestedObjectPath;                   //can never be null
}

} // End Namespace
