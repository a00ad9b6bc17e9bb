/*
 * Applies a field change to a history target. If the new value differs, it records the change on
 * the history when one is set, then writes the value into the target's named instance field by
 * reflection. The write is bracketed by before/after notifications unless updates are locked.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Xceed.Chart.Utilities
{
[EditorBrowsable(EditorBrowsableState.Never)] 
public class HistoryTargetStub
{
  public HistoryTargetStub(History history, IHistoryGUIDPool guidPool, IHistoryTarget target)
  {
    m_History = history;
    m_GuidPool = guidPool;
    m_Target = target;
  }

  /// <summary>
  /// Acts as a nesting counter: each true set increments it and each false set decrements it, so
  /// notifications resume only after every lock is released; e.g. two locks and one unlock still
  /// suppress them.
  /// </summary>
  public bool LockTargetUpdate
  {
    get
    {
      return (m_nLockTargetUpdate != 0);
    }

    set
    {
      if (value)
        m_nLockTargetUpdate++;
      else
        m_nLockTargetUpdate--;
    }
  }

  public virtual bool UpdateField(object oldValue, object newValue, String fieldName, FieldCategory fieldCategory)
  {
    // Equal values, including two nulls, record nothing and return false.
    if (object.Equals(oldValue, newValue))
      return false;

    //record operations
    if (m_History != null)
      m_History.RecordPropertyChange(m_Target, fieldName, fieldCategory);


    //update target
    Type targetType = m_Target.GetType();

    const BindingFlags fieldFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    FieldInfo fieldInfo = targetType.GetField(fieldName, fieldFlags);

    if (m_nLockTargetUpdate == 0)
      m_Target.OnBeforeHistoryFieldChange(fieldName, null, fieldCategory);

    fieldInfo.SetValue(m_Target, newValue);

    if (m_nLockTargetUpdate == 0)
      m_Target.OnAfterHistoryFieldChange(fieldName, null, fieldCategory);

    return true;
  }

  // fields
  public History m_History = null;
  public IHistoryGUIDPool m_GuidPool = null;
  public IHistoryTarget m_Target = null;
  public int m_nLockTargetUpdate = 0;
}

} // namespace Xceed.Chart.Utilities
