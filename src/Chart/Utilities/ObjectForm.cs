/*
 * Dialog that edits a clone of an object and hands back another clone of the result.
 * UpdateFromInObject clones m_ObjectIn, optionally rebinds it to m_ExplicitParent, and shows it in
 * one of three editors: a caller-supplied user control, one the object provides through
 * IUserControlSupport, or a PropertyGrid. OK calls UpdateOutObject to copy the edited object into
 * m_ObjectOut. A top-level form loads itself on Load, so m_ObjectIn, m_ExplicitParent and any user
 * control must be set before showing it. An embedded form hides its buttons and must be loaded by
 * its host.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Drawing.Design;

namespace Xceed.Chart.Utilities
{
  [EditorBrowsable( EditorBrowsableState.Never )]
  [ToolboxItem(false)]
  public class ObjectForm : Form
  {
    /// <summary>
    /// bTopLevel decides the window style, whether the form loads its object on Load, and whether
    /// the OK/Cancel panel is shown.
    /// </summary>
    public ObjectForm(bool bTopLevel)
    {
      SetTopLevel(bTopLevel);
      m_bTopLevel = bTopLevel;

      InitializeComponent();

      m_ObjectIn = null;
      m_Object = null;
      m_ObjectOut = null;
      m_ExplicitParent = null;
      Text = ""; //Do not remove otherwise no text at all and not even default text

    }

	#region IDisposable Members

    /// <summary>
    /// Also disposes the hosted user control, which this form owns once it is set.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }

        if (m_UserControl != null)
        {
          m_UserControl.Dispose();
        }
      }

      base.Dispose( disposing );
    }

	#endregion

    //needed for designer to handle correctly resouce getobject, clearresources, for internal release
    private void InitializeComponent()
    {
      ResourceManager resources = new ResourceManager(typeof(ObjectForm));
      this.EditAreaSeparator = new System.Windows.Forms.GroupBox();
      this.ButtonOK = new System.Windows.Forms.Button();
      this.ButtonCancel = new System.Windows.Forms.Button();
      this.ObjectPanel = new System.Windows.Forms.Panel();
      this.panelButtons = new System.Windows.Forms.Panel();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.panelButtons.SuspendLayout();
      this.SuspendLayout();
      // 
      // EditAreaSeparator
      // 
      this.EditAreaSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.EditAreaSeparator.Location = new System.Drawing.Point(7, 7);
      this.EditAreaSeparator.Name = "EditAreaSeparator";
      this.EditAreaSeparator.Size = new System.Drawing.Size(447, 3);
      this.EditAreaSeparator.TabIndex = 28;
      this.EditAreaSeparator.TabStop = false;
      this.EditAreaSeparator.Text = "EditAreaSeparator";
      // 
      // ButtonOK
      // 
      this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.ButtonOK.Location = new System.Drawing.Point(297, 19);
      this.ButtonOK.Name = "ButtonOK";
      this.ButtonOK.TabIndex = 26;
      this.ButtonOK.Text = "OK";
      this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
      // 
      // ButtonCancel
      // 
      this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.ButtonCancel.Location = new System.Drawing.Point(379, 19);
      this.ButtonCancel.Name = "ButtonCancel";
      this.ButtonCancel.TabIndex = 27;
      this.ButtonCancel.Text = "Cancel";
      // 
      // ObjectPanel
      // 
      this.ObjectPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ObjectPanel.Location = new System.Drawing.Point(0, 0);
      this.ObjectPanel.Name = "ObjectPanel";
      this.ObjectPanel.Size = new System.Drawing.Size(462, 297);
      this.ObjectPanel.TabIndex = 29;
      // 
      // panelButtons
      // 
      this.panelButtons.Controls.Add(this.ButtonOK);
      this.panelButtons.Controls.Add(this.ButtonCancel);
      this.panelButtons.Controls.Add(this.EditAreaSeparator);
      this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panelButtons.Location = new System.Drawing.Point(0, 298);
      this.panelButtons.Name = "panelButtons";
      this.panelButtons.Size = new System.Drawing.Size(462, 49);
      this.panelButtons.TabIndex = 30;
      // 
      // splitter1
      // 
      this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.splitter1.Enabled = false;
      this.splitter1.Location = new System.Drawing.Point(0, 297);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(462, 1);
      this.splitter1.TabIndex = 31;
      this.splitter1.TabStop = false;
      // 
      // ObjectForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(462, 347);
      this.Controls.Add(this.ObjectPanel);
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.panelButtons);

      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ObjectForm";
      this.ShowInTaskbar = false;
      this.Text = "ObjectForm";
      this.Load += new System.EventHandler(this.ObjectForm_Load);
      this.panelButtons.ResumeLayout(false);
      this.ResumeLayout(false);

    }

	#region methods

    public void SetUserControl(UserControlBase userControl)
    {
      m_UserControl = userControl;
      m_UserControl.Dock = DockStyle.Fill;
      ObjectPanel.Controls.Add(m_UserControl);
    }

    public void UpdateFromInObject()
    {
      // Collapses the hidden button panel to zero size so it takes no space from the docked
      // editing area.
      if (!m_bTopLevel)
      {
        panelButtons.Enabled = false;
        panelButtons.Visible = false;
        //Should remove the panel to avoid messing with the anchoring
        //properties of the control within
        //It's bad it we are trying to add a label to the User Control
        //but it can't work if on the same screen there can be top level or
        //non top level...
        //One workaround is to not use the panel anchor when creating user controls...


        //Altough should remove panel to avoid other (new anchoring issues in ObjectForm)
        panelButtons.Size = new Size(0,0);
      }
      if (m_ObjectIn == null)
        return;

      // The input must implement ICloneable, or the cast throws InvalidCastException. Because
      // edits go to the clone, m_ObjectIn stays untouched when the dialog is cancelled.
      m_Object = ((ICloneable)m_ObjectIn).Clone();

      if (m_ExplicitParent != null && m_Object is IRebindable)
        ((IRebindable)m_Object).UpdateBackpointers(m_ExplicitParent);

      string text = Text;
      if (m_UserControl != null)
      {
        m_UserControl.UpdateFromObject(m_Object);
        text = m_UserControl.GetCaption();
      }
      else
      {
        // Without a user control the panel is rebuilt, removing any previous editor.
        ObjectPanel.Controls.Clear();

        if (m_Object is IUserControlSupport)
        {
          m_UserControl = ((IUserControlSupport)m_Object).GetUserControl();
          m_UserControl.Dock = DockStyle.Fill;
          ObjectPanel.Controls.Add(m_UserControl);
          m_UserControl.UpdateFromObject(m_Object);
          text = m_UserControl.GetCaption();
        }
        else
        {
          //use reflection property grid 
          PropertyGrid = new PropertyGrid();
          PropertyGrid.Dock = DockStyle.Fill;
          PropertyGrid.SelectedObject = m_Object;
          ObjectPanel.Controls.Add(PropertyGrid);
          PropertyGrid.Refresh();
        }


        // Falls back to a caption built from the object's type name when the editor supplies none.
        if (text.Length == 0)
          text = m_Object.GetType().ToString() + " Object Editor";
      }

      Text = text;

    }

    public void UpdateOutObject()
    {
      if (m_Object == null)
        return;
      // Only user controls of IUserControlSupport objects write back, and they may replace
      // m_Object through ref; a PropertyGrid has already changed m_Object in place.
      if (m_Object is IUserControlSupport)
        m_UserControl.UpdateObject(ref m_Object);

      m_ObjectOut = ((ICloneable)m_Object).Clone();
    }

	#endregion

    private void ObjectForm_Load(object sender, System.EventArgs e)
    {
      if (m_bTopLevel)
        UpdateFromInObject();
    }

    private void ButtonOK_Click(object sender, System.EventArgs e)
    {
      UpdateOutObject();
    }


    #region members
    public object m_ObjectIn;
    public object m_Object;
    public object m_ObjectOut;
    public IRebindableParent m_ExplicitParent;

    private bool m_bTopLevel;

    #endregion

    public UserControlBase m_UserControl;
    private System.Windows.Forms.PropertyGrid PropertyGrid;
    private System.Windows.Forms.GroupBox EditAreaSeparator;
    private System.Windows.Forms.Button ButtonOK;
    private System.Windows.Forms.Button ButtonCancel;
    private System.Windows.Forms.Panel ObjectPanel;
    private System.Windows.Forms.Splitter splitter1;
    private System.Windows.Forms.Panel panelButtons;
    private System.ComponentModel.Container components = null;
  }
} // End Namespace
