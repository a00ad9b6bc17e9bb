/*
 * Builds a History, registers a Pool with it, then makes a Shape whose Width and Title setters
 * pass old value, new value and a field name to a HistoryTargetStub instead of writing the field.
 * Main prints the undo list, undoes twice and redoes once, printing the shape after each step.
 */
using System;
using System.Collections;
using Xceed.Chart.Utilities;

// Plays the caller of the history: a target whose properties write through a HistoryTargetStub,
// and a pool that finds targets by id.
class Pool : IHistoryGUIDPool
{
  public Hashtable m_Targets = new Hashtable();

  public IHistoryTarget ResolveHistoryTarget(Type type, Guid id)
  {
    // Looks up by id only, ignoring the type argument; an unknown id gives null from the
    // Hashtable.
    return (IHistoryTarget)m_Targets[id];
  }
}

class Shape : IHistoryTarget
{
  public Shape(History history, Pool pool)
  {
    m_Stub = new HistoryTargetStub(history, pool, this);
    // m_Id is already set here, because field initializers run before the constructor body, so the
    // shape is registered under the id it keeps.
    pool.m_Targets[m_Id] = this;
  }

  public Guid Id { get { return m_Id; } }

  public int Width
  {
    get { return m_nWidth; }
    // The setter never assigns m_nWidth itself; the string is the name of the private field
    // declared below.
    set { m_Stub.UpdateField(m_nWidth, value, "m_nWidth", FieldCategory.General); }
  }

  public string Title
  {
    get { return m_sTitle; }
    set { m_Stub.UpdateField(m_sTitle, value, "m_sTitle", FieldCategory.General); }
  }

  public void OnBeforeHistoryFieldChange(string fieldName, string[] nestedObjectPath, FieldCategory category) { }

  public void OnAfterHistoryFieldChange(string fieldName, string[] nestedObjectPath, FieldCategory category) { }

  private Guid m_Id = Guid.NewGuid();
  private HistoryTargetStub m_Stub;
  private int m_nWidth = 10;
  private string m_sTitle = "Untitled";
}

class Program
{
  static void Main()
  {
    History history = new History();
    Pool pool = new Pool();
    history.SetGUIDPool(pool);
    Shape shape = new Shape(history, pool);

    shape.Width = 25;
    shape.Title = "Sales";
    for (int i = 0; i < history.UndoStack.Count; i++)
      Console.WriteLine("undo list " + i + ": " + history.UndoStack.GetOperationDescription(i));
    Print("after changes", shape);

    history.Undo();
    Print("after undo", shape);
    history.Undo();
    Print("after undo", shape);
    history.Redo();
    Print("after redo", shape);
  }

  static void Print(string step, Shape shape)
  {
    Console.WriteLine(step + ": Width=" + shape.Width + " Title=" + shape.Title);
  }
}
