/*
 * Property grid editor that opens a modal ObjectForm on the value being edited. It returns the
 * form's edited copy on OK, or the original value on Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// ObjectEditor.
  /// </summary>
  [EditorBrowsable( EditorBrowsableState.Never )]
  public class ObjectEditor : UITypeEditor
  {
    public ObjectEditor()
    {
    }

    /// <summary>
    /// GetEditStyle.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
    {
      return UITypeEditorEditStyle.Modal;
    }

    /// <summary>
    /// EditValue.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object inObj )
    {
      ObjectForm form = new ObjectForm( true );

      form.m_ObjectIn = inObj;

      DialogResult dr = form.ShowDialog();

      form.Dispose();

      // Any other result returns m_ObjectOut, which the OK click filled. It is a plain field, so
      // reading it after Dispose still works.
      if (dr == DialogResult.Cancel)
        return inObj;
      return form.m_ObjectOut;
    }
  }


} // End Namespace
