/*
 * Test doubles for the history code. Pool finds targets by Id, Target writes each before and after
 * field notification as a line in m_Log, and TargetList counts its notifications. Target and Inner
 * can be cloned, and Target hands back its History through ConvertTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xceed.Chart.Utilities;

// The caller's side of the history: targets, a collection of targets and the pool that finds them.
public class Pool : IHistoryGUIDPool
{
  public Hashtable m_Targets = new Hashtable();

  public T Add<T>(T target) where T : IHistoryTarget
  {
    // A second Add with the same Id replaces the first entry.
    m_Targets[target.Id] = target;
    return target;
  }

  public IHistoryTarget ResolveHistoryTarget(Type type, Guid id)
  {
    IHistoryTarget target = (IHistoryTarget)m_Targets[id];
    // The type must match exactly, so asking for a base type of the stored target yields null.
    return target.GetType() == type ? target : null;
  }
}

public class Inner : ICloneable
{
  public int m_nValue;
  public string m_sName = "a";

  public object Clone() { return MemberwiseClone(); }
}

public class Target : IHistoryTarget, ICloneable, IRebindableParent, IRebindable
{
  public Guid m_Id = Guid.NewGuid();
  public int m_nWidth;
  public string m_sTitle = "t";
  public Inner m_Inner = new Inner();
  public IRebindableParent m_Parent;
  public History m_History;
  [ContextField] public int m_nContext;
  [ContextField] public List<string> m_Log = new List<string>();

  public Guid Id { get { return m_Id; } }

  public void OnBeforeHistoryFieldChange(string fieldName, string[] path, FieldCategory category) { Log("before", fieldName, path, category); }

  public void OnAfterHistoryFieldChange(string fieldName, string[] path, FieldCategory category) { Log("after", fieldName, path, category); }

  void Log(string when, string fieldName, string[] path, FieldCategory category)
  {
    // A null path is written as "-" and other paths are joined with dots, so tests can compare
    // whole lines.
    m_Log.Add(when + " " + fieldName + " " + (path == null ? "-" : string.Join(".", path)) + " " + category);
  }

  public object Clone()
  {
    // The copy shares m_Log, m_Parent and m_History with the source; only m_Inner is copied
    // separately, so editing the copy's inner object leaves the source alone.
    Target copy = (Target)MemberwiseClone();
    copy.m_Inner = (Inner)m_Inner.Clone();
    return copy;
  }

  /// <summary>
  /// Conversion is offered only to History, and only once m_History is set.
  /// </summary>
  public bool CanConvertTo(Type type) { return type == typeof(History) && m_History != null; }

  public object ConvertTo(Type type) { return m_History; }

  public void UpdateBackpointers(IRebindableParent parent) { m_Parent = parent; }
}

public class TargetList : ArrayList, IHistoryTargetCollection
{
  public Guid m_Id = Guid.NewGuid();
  public int m_nNotified;

  public Guid Id { get { return m_Id; } }

  public void OnBeforeHistoryFieldChange(string fieldName, string[] path, FieldCategory category) { m_nNotified++; }

  public void OnAfterHistoryFieldChange(string fieldName, string[] path, FieldCategory category) { m_nNotified++; }
}
