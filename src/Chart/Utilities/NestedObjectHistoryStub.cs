/*
 * Lets a nested object change its own fields through history. NestedObjectHistoryStub pairs a
 * History and the owning target with the member path from that target to the nested object. It
 * records each change as a nested property or state change and wraps writes in the target's
 * before/after notifications. NestedObjectHistoryStubHolder keeps only the path, which is
 * serialized and cloned, and rebuilds a bound stub from a parent through RecreateStub.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Xceed.Chart.Utilities
{
// NestedObjectHistoryStub.
[EditorBrowsable(EditorBrowsableState.Never)] 
public class NestedObjectHistoryStub
{
  public NestedObjectHistoryStub(History history, IHistoryTarget target, string[] nestedObjectPath)
  {
    m_History = history;
    m_Target = target;
    m_NestedObjectPath = (string[])nestedObjectPath.Clone();
  }

  /// <summary>
  /// Creates an unbound stub; BindToHistoryTarget must run before any method that records or
  /// notifies, since those use m_History and m_Target without null checks.
  /// </summary>
  public NestedObjectHistoryStub(string[] nestedObjectPath)
  {
    m_History = null;
    m_Target = null;
    m_NestedObjectPath = (string[])nestedObjectPath.Clone();
  }

  public bool IsBound
  {
    get
    {
      return (m_History != null && m_Target != null);
    }
  }

  /// <summary>
  /// Records the change, resolves the nested object along the path, then sets the named field on
  /// that object by reflection. Notifications carry the path and FieldCategory.Nested. Equal values
  /// do nothing and return false.
  /// </summary>
  public virtual bool UpdateField(object oldValue, object newValue, String fieldName)
  {
    if (object.Equals(oldValue, newValue))
      return false;

    //record operations
    m_History.RecordNestedPropertyChange(m_Target, m_NestedObjectPath, fieldName);


    //simulate a\ get
    object targetNested = ReflectorReplicator.GetNestedObject(m_Target, m_NestedObjectPath);



    //update target
    Type targetType = targetNested.GetType();

    const BindingFlags fieldFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    FieldInfo fieldInfo = targetType.GetField(fieldName, fieldFlags);

    m_Target.OnBeforeHistoryFieldChange(fieldName, m_NestedObjectPath, FieldCategory.Nested);

    fieldInfo.SetValue(targetNested, newValue);

    m_Target.OnAfterHistoryFieldChange(fieldName, m_NestedObjectPath, FieldCategory.Nested);

    return true;
  }

  public virtual bool RecordField(string fieldName)
  {
    m_History.RecordNestedPropertyChange(m_Target, m_NestedObjectPath, fieldName);
    return true;
  }

  public virtual bool RecordState()
  {
    m_History.RecordNestedStateChange(m_Target, m_NestedObjectPath);
    return true;
  }

  /// <summary>
  /// Sends an empty field name with the path, as NestedStateChangeHistoryOperation does for
  /// whole-object changes.
  /// </summary>
  public virtual void NotifyTargetBeforeChange()
  {
    m_Target.OnBeforeHistoryFieldChange("", m_NestedObjectPath, FieldCategory.Nested);
  }

  public virtual void NotifyTargetAfterChange()
  {
    m_Target.OnAfterHistoryFieldChange("", m_NestedObjectPath, FieldCategory.Nested);
  }

  public virtual void BindToHistoryTarget(History history, IHistoryTarget target)
  {
    m_History = history;
    m_Target = target;
  }

  // fields
  public History m_History = null;
  public IHistoryTarget m_Target = null;

  public string[] m_NestedObjectPath; // cannot be null

}




//NestedObjectHistoryStubHolder.
[EditorBrowsable(EditorBrowsableState.Never)] 
[ClassInterface(ClassInterfaceType.AutoDual)]
[Serializable()]
public class NestedObjectHistoryStubHolder : ICloneable
{
  public NestedObjectHistoryStubHolder()
  {
    m_NestedObjectPath = null;
    m_Stub = null;
  }

  /// <summary>
  /// Copies only the path; the clone has no stub until RecreateStub is called.
  /// </summary>
  public object Clone()
  {
    NestedObjectHistoryStubHolder val = new NestedObjectHistoryStubHolder();
    if (m_NestedObjectPath != null)
      val.m_NestedObjectPath = (string[])m_NestedObjectPath.Clone();
    return val;
  }

  public bool IsNestedObjectPathValid
  {
    get
    {
      if ( m_NestedObjectPath == null)
        return false;
      if (m_NestedObjectPath.Length == 0)
        return false;
      return true;
    }
  }

  public bool IsStubValid
  {
    get
    {
      return (m_Stub != null);
    }
  }

  /// <summary>
  /// Binds only when the parent converts to History and the path is non-empty; otherwise the stub
  /// is cleared. The parent is cast to IHistoryTarget with as, so a parent that is not one yields a
  /// stub whose IsBound is false.
  /// </summary>
  public void RecreateStub(IRebindableParent parent)
  {
    //---
    if (parent.CanConvertTo(typeof(History)) && IsNestedObjectPathValid)
    {
      History history = (History)(parent.ConvertTo(typeof(History)));

      m_Stub = new NestedObjectHistoryStub(m_NestedObjectPath);
      m_Stub.BindToHistoryTarget(history, parent as IHistoryTarget);
    }
    else
      m_Stub = null;
    //---
  }

  // fields
  public string[]  m_NestedObjectPath;

  /// <summary>
  /// Not serialized, so after deserialization IsStubValid is false until RecreateStub runs.
  /// </summary>
  [NonSerialized] 
  public NestedObjectHistoryStub m_Stub;

}


} // End Namespace
