using System;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// One undoable step. Operations find their targets again through the context's pool.
  /// </summary>
  internal abstract class HistoryOperation
  {
    public abstract string GetDescription();

    public abstract void Undo( HistoryOperationContext context );

    public abstract void Redo( HistoryOperationContext context );

    public abstract void ToTreeNode( TreeNode parent, HistoryOperationContext context );
  }
}
