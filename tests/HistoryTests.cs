/*
 * Tests an undo/redo History that records changes to objects registered in a Pool, then restores
 * or reapplies them on Undo and Redo. Each test gets a fresh History, wired to a Pool that already
 * holds one Target, and observes the results through the target's fields and its m_Log. That log
 * holds before and after notifications, which read "before" or "after", then the field, then the
 * nested path or "-", then the category. Changes reach the history through its Record and batch
 * methods, or through stubs bound to the history and a target, including stubs for the nested
 * object at path m_Inner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Chart.Utilities;
using Xunit;

public class HistoryTests
{
  /// <summary>
  /// xUnit creates a new instance for each test, so these fields start fresh every time.
  /// </summary>
  History m_History = new History();
  Pool m_Pool = new Pool();
  Target m_Target;
  static readonly string[] s_Path = { "m_Inner" };

  public HistoryTests()
  {
    // Tests work on the Target returned by Pool.Add after the history has been given that pool.
    m_History.SetGUIDPool(m_Pool);
    m_Target = m_Pool.Add(new Target());
  }

  [Fact]
  public void PropertyAndFieldChangesSwapThroughThePool()
  {
    HistoryTargetStub stub = new HistoryTargetStub(m_History, m_Pool, m_Target);
    // The stub's update returns true and notifies the target with one before and after pair for
    // m_nWidth.
    Assert.True(stub.UpdateField(0, 5, "m_nWidth", FieldCategory.General));
    m_History.RecordFieldChange(m_Target, "m_sTitle");
    m_Target.m_sTitle = "new";
    // With LockTargetUpdate set, the update still records and applies the change from 5 to 6, but
    // it adds no notification, so the log keeps only the first pair.
    stub.LockTargetUpdate = true;
    stub.UpdateField(5, 6, "m_nWidth", FieldCategory.General);
    stub.LockTargetUpdate = false;
    Assert.Equal(new[] { "before m_nWidth - General", "after m_nWidth - General" }, m_Target.m_Log);
    Assert.Equal(6, m_Target.m_nWidth);

    // The stack holds width 0 to 5, the title change, and width 5 to 6; two undos return the width
    // to 5 and the title to "t", and the third returns the width to 0.
    m_History.Undo();
    m_History.Undo();
    Assert.Equal("t", m_Target.m_sTitle);
    m_History.Undo();
    Assert.Equal(0, m_Target.m_nWidth);
    // The log grows from two entries to six over the three undos.
    Assert.Equal(6, m_Target.m_Log.Count);
    // Two redos reapply width 5 and the title "new", leaving the third change undone.
    m_History.Redo();
    m_History.Redo();
    Assert.Equal(5, m_Target.m_nWidth);
    Assert.Equal("new", m_Target.m_sTitle);
    // Index 0 is the oldest entry, and the description drops the m_s prefix, so m_sTitle shows as
    // 'Title'.
    Assert.Equal("Property 'Title' change", m_History.UndoStack.GetOperationDescription(1));
  }

  [Fact]
  public void StateChangeRestoresFieldsOntoTheSameInstance()
  {
    // RecordStateChange captures the target as a whole, including its nested m_Inner.
    m_Target.m_nWidth = 1;
    m_History.RecordStateChange(m_Target);
    m_Target.m_nWidth = 2;
    m_Target.m_Inner.m_nValue = 3;
    m_Target.m_nContext = 4;

    // Undo restores width 1 and nested value 0, but m_nContext keeps 4, so that field is outside
    // the restored state; the single log pair has an empty field name.
    m_History.Undo();
    Assert.Equal(1, m_Target.m_nWidth);
    Assert.Equal(0, m_Target.m_Inner.m_nValue);
    Assert.Equal(4, m_Target.m_nContext);
    Assert.Equal(new[] { "before  - General", "after  - General" }, m_Target.m_Log);
    m_History.Redo();
    Assert.Equal(2, m_Target.m_nWidth);
    Assert.Equal(3, m_Target.m_Inner.m_nValue);
  }

  [Fact]
  public void NestedStubRecordsAndUndoesNestedChanges()
  {
    // The stub addresses m_Target.m_Inner through s_Path, and its log entries give that path and
    // the Nested category in place of '-'.
    NestedObjectHistoryStub stub = new NestedObjectHistoryStub(m_History, m_Target, s_Path);
    Assert.True(stub.UpdateField(0, 4, "m_nValue"));
    stub.RecordField("m_sName");
    m_Target.m_Inner.m_sName = "b";
    // Three changes are now recorded in turn: value 0 to 4, name "a" to "b", and here the state
    // with value 4, before it becomes 9.
    stub.RecordState();
    m_Target.m_Inner.m_nValue = 9;
    stub.NotifyTargetBeforeChange();
    stub.NotifyTargetAfterChange();
    Assert.Equal(new[] { "before m_nValue m_Inner Nested", "after m_nValue m_Inner Nested", "before  m_Inner Nested", "after  m_Inner Nested" }, m_Target.m_Log);

    // Undo runs in reverse order: the state back to value 4, then the name to "a", then the value
    // to 0.
    m_History.Undo();
    Assert.Equal(4, m_Target.m_Inner.m_nValue);
    m_History.Undo();
    m_History.Undo();
    Assert.Equal(0, m_Target.m_Inner.m_nValue);
    Assert.Equal("a", m_Target.m_Inner.m_sName);
    m_History.Redo();
    m_History.Redo();
    m_History.Redo();
    Assert.Equal(9, m_Target.m_Inner.m_nValue);
    Assert.Equal("b", m_Target.m_Inner.m_sName);
  }

  [Fact]
  public void StubHolderRecreatesItsStubFromTheParent()
  {
    // Without m_History on the parent, RecreateStub cannot bind, so the stub stays invalid.
    NestedObjectHistoryStubHolder holder = new NestedObjectHistoryStubHolder();
    holder.m_NestedObjectPath = s_Path;
    holder.RecreateStub(m_Target);
    Assert.False(holder.IsStubValid);

    m_Target.m_History = m_History;
    // Once the parent carries the history, the recreated stub is bound and records into m_History.
    holder.RecreateStub(m_Target);
    Assert.True(holder.m_Stub.IsBound);
    holder.m_Stub.RecordField("m_nValue");
    m_Target.m_Inner.m_nValue = 5;
    m_History.Undo();
    Assert.Equal(0, m_Target.m_Inner.m_nValue);

    // Clone copies the path into a new array and leaves the copy's stub invalid, so the copy must
    // be recreated against a parent before use.
    NestedObjectHistoryStubHolder copy = (NestedObjectHistoryStubHolder)holder.Clone();
    Assert.Equal(s_Path, copy.m_NestedObjectPath);
    Assert.NotSame(s_Path, copy.m_NestedObjectPath);
    Assert.False(copy.IsStubValid);
  }

  [Fact]
  public void NestedBatchesAreOneStepAndNotifyTheTargetOnce()
  {
    HistoryTargetStub stub = new HistoryTargetStub(m_History, m_Pool, m_Target);
    // Three batches nest, so the three EndBatch calls close them innermost first, and only the
    // outer batch reaches the undo stack.
    m_History.StartBatch("outer");
    m_History.RecordFieldChange(m_Target, "m_nWidth");
    m_Target.m_nWidth = 1;
    m_History.StartSingleTargetBatch(m_Target, "single");
    stub.UpdateField("t", "x", "m_sTitle", FieldCategory.General);
    m_History.StartSingleTargetNestedBatch(m_Target, s_Path, "nested");
    m_History.RecordNestedPropertyChange(m_Target, s_Path, "m_nValue");
    m_Target.m_Inner.m_nValue = 7;
    m_History.EndBatch();
    m_History.EndBatch();
    m_History.EndBatch();
    m_History.StartBatch("dropped");
    m_History.RecordFieldChange(m_Target, "m_nWidth");
    // RollbackBatch drops the batch together with its field change, leaving one entry.
    m_History.RollbackBatch();
    Assert.Single(m_History.UndoStack);
    Assert.Equal("outer", m_History.UndoStack.GetOperationDescription(0));

    m_Target.m_Log.Clear();
    // One undo reverts the width, the title and the nested value together, and the target gets a
    // single General before and after pair instead of one per change.
    m_History.Undo();
    Assert.Equal(0, m_Target.m_nWidth);
    Assert.Equal("t", m_Target.m_sTitle);
    Assert.Equal(0, m_Target.m_Inner.m_nValue);
    Assert.Equal(new[] { "before  - General", "after  - General" }, m_Target.m_Log);
    m_History.Redo();
    Assert.Equal(7, m_Target.m_Inner.m_nValue);
    Assert.Equal("x", m_Target.m_sTitle);
    // Redo adds a second pair to the two left by undo, giving four entries.
    Assert.Equal(4, m_Target.m_Log.Count);

    m_Target.m_Log.Clear();
    // Even an empty single-target nested batch produces a step, and its undo notifies with the
    // nested path and category.
    m_History.StartSingleTargetNestedBatch(m_Target, s_Path, "nested");
    m_History.EndBatch();
    m_History.Undo();
    Assert.Equal("before  m_Inner Nested", m_Target.m_Log[0]);
  }

  [Fact]
  public void TargetsAddedAndDeletedGoBackAtTheirIndex()
  {
    TargetList list = m_Pool.Add(new TargetList());
    Target first = m_Pool.Add(new Target());
    Target added = m_Pool.Add(new Target());
    list.Add(first);
    list.Add(m_Target);

    // StartTargetDeleted comes before the removal, while first still sits at index 0 of list, so
    // undo can put it back there.
    m_History.StartTargetDeleted(first, list, "delete");
    list.Remove(first);
    m_History.EndBatch();
    m_History.StartTargetAdded(added, list, "add");
    list.Add(added);
    // The field change on added joins the add batch, so one undo reverts both.
    m_History.RecordFieldChange(added, "m_nWidth");
    added.m_nWidth = 3;
    m_History.EndBatch();

    // The first undo removes added and restores its width to 0; the second puts first back at
    // index 0, ahead of m_Target.
    m_History.Undo();
    Assert.Equal(new object[] { m_Target }, list.ToArray());
    Assert.Equal(0, added.m_nWidth);
    m_History.Undo();
    Assert.Equal(new object[] { first, m_Target }, list.ToArray());
    Assert.Equal(4, list.m_nNotified);
    // Redo runs in the original order: first is removed again, then added returns at the end with
    // width 3.
    m_History.Redo();
    m_History.Redo();
    Assert.Equal(new object[] { m_Target, added }, list.ToArray());
    Assert.Equal(3, added.m_nWidth);
  }

  [Fact]
  public void HistoryRulesAndEvents()
  {
    int recorded = 0, undone = 0, redone = 0, cleared = 0;
    m_History.OperationRecorded += delegate { recorded++; };
    m_History.UndoExecuted += delegate { undone++; };
    m_History.RedoExecuted += delegate { redone++; };
    m_History.HistoryCleared += delegate { cleared++; };
    // Zero undo levels is refused with a plain Exception, since Assert.Throws matches the exact
    // type.
    Assert.Throws<Exception>(() => m_History.UndoLevels = 0);
    // With two levels, the third record pushes out the oldest change, the width, leaving the title
    // at index 0.
    m_History.UndoLevels = 2;
    m_History.RecordFieldChange(m_Target, "m_nWidth");
    m_History.RecordFieldChange(m_Target, "m_sTitle");
    m_History.RecordFieldChange(m_Target, "m_Inner");
    Assert.Equal("Property 'Title' change", m_History.UndoStack.GetOperationDescription(0));
    Assert.Equal(2, m_History.UndoStack.Count);

    m_History.Undo();
    Assert.True(m_History.CanRedo());
    // A new record after an undo clears the redo stack.
    m_History.RecordFieldChange(m_Target, "m_nWidth");
    Assert.False(m_History.CanRedo());
    m_History.Undo();
    m_History.Redo();

    // While InternalSuspend is set nothing is recorded; Reset then clears both the stacks and the
    // flag.
    m_History.InternalSuspend = true;
    m_History.RecordFieldChange(m_Target, "m_nWidth");
    Assert.False(m_History.CanUndo());
    m_History.Reset();
    Assert.False(m_History.InternalSuspend);
    Assert.False(m_History.CanUndo());

    m_History.RecordFieldChange(m_Target, "m_nWidth");
    // Turning Suspend on and back off clears the history, so the width change recorded just before
    // is gone.
    m_History.Suspend = true;
    m_History.Suspend = false;
    Assert.False(m_History.CanUndo());
    // Five records raise events, as the suspended one does not, along with two undos, one redo and
    // two clears from the Reset and Suspend steps.
    Assert.Equal(new[] { 5, 2, 1, 2 }, new[] { recorded, undone, redone, cleared });
  }

  [Fact]
  public void DumpsShowTheStacks()
  {
    // After these records and one undo, the undo stack holds the width change and the batch, and
    // the redo stack holds the nested change.
    m_History.RecordFieldChange(m_Target, "m_nWidth");
    m_History.StartSingleTargetBatch(m_Target, "batch");
    m_History.RecordPropertyChange(m_Target, "m_sTitle", FieldCategory.General);
    m_History.EndBatch();
    m_History.RecordNestedFieldChange(m_Target, s_Path, "m_nValue");
    m_History.Undo();

    ListBox undoList = new ListBox(), redoList = new ListBox();
    // Each list box gets one description per operation, with the oldest first in the undo list.
    m_History.DumpToListBoxes(undoList, redoList);
    Assert.Equal(new object[] { "Property 'Width' change", "batch" }, new[] { undoList.Items[0], undoList.Items[1] });
    Assert.Equal("Property 'Value' change", redoList.Items[0]);

    TreeView undoTree = new TreeView(), redoTree = new TreeView();
    // Tree nodes give each field and the value it held when the change was recorded, and a batch
    // node is red, with its recorded changes as children.
    m_History.DumpToTrees(undoTree, redoTree);
    TreeNodeCollection nodes = undoTree.Nodes[0].Nodes;
    Assert.Equal("Field Change. Field: m_nWidth Value: 0", nodes[0].Text);
    Assert.Equal("Single Target Batch: batch", nodes[1].Text);
    Assert.Equal(Color.Red, nodes[1].ForeColor);
    Assert.Equal("Property Change. Field: m_sTitle Value: t Category: General", nodes[1].Nodes[0].Text);
    Assert.NotEqual(Color.Red, nodes[1].Nodes[0].ForeColor);
    Assert.Equal("Nested Field Change. Field: m_nValue Value: 0", redoTree.Nodes[0].Nodes[0].Text);
    // Only indexes 0 and 1 exist, so asking for 2 throws ArgumentException.
    Assert.Throws<ArgumentException>(() => m_History.UndoStack.GetOperationDescription(2));
  }
}
