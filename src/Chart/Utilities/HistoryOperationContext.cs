/*
 * Carries per-call settings through undo, redo and tree dumps: whether targets should be notified
 * of changes, and the pool that resolves a type and Guid to a live target.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{

  internal struct HistoryOperationContext : ICloneable
  {
    // Constructors

    public HistoryOperationContext( bool bUpdateTarget, IHistoryGUIDPool objectPool )
    {
      m_bUpdateTarget = bUpdateTarget;
      m_objectPool = objectPool;
    }

    // Methods

    public object Clone()
    {
      // Returns a boxed copy with both fields, so callers can change the copy without changing the
      // original.
      return( new HistoryOperationContext() { m_bUpdateTarget = this.m_bUpdateTarget, m_objectPool = this.m_objectPool } );
    }

    public void UpdateNode( TreeNode node )
    {
      // Only nodes dumped under an updating context are marked red.
      if( m_bUpdateTarget == true )
        node.ForeColor = Color.Red;
    }

    // Fields

    public bool m_bUpdateTarget;
    public IHistoryGUIDPool m_objectPool;
  }
}
