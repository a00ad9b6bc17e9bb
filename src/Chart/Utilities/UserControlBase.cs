using System;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// Base of the editor controls that ObjectForm hosts. Derived controls fill themselves from the
  /// edited object and write their values back; the base does nothing.
  /// </summary>
  public class UserControlBase : UserControl
  {
    public virtual void UpdateFromObject( object obj )
    {
    }

    public virtual void UpdateObject( ref object obj )
    {
    }

    /// <summary>
    /// An empty caption lets ObjectForm fall back to "&lt;type&gt; Object Editor".
    /// </summary>
    public virtual string GetCaption()
    {
      return( "" );
    }
  }
}
