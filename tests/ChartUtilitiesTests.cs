/*
 * Tests for the chart utilities: the object editor's modal dialog and its embedded form, unit
 * conversion against a drawing surface, key strings, month-end checks and XML round-tripping of a
 * key/value pair. Editable and EditorControl give the editor a custom control whose caption
 * becomes the form title and whose UpdateObject writes 42.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xceed.Chart.Utilities;
using Xunit;

public class Editable : Inner, IUserControlSupport, IRebindable
{
  public IRebindableParent m_Parent;

  public UserControlBase GetUserControl() { return new EditorControl(); }

  public void UpdateBackpointers(IRebindableParent parent) { m_Parent = parent; }
}

public class EditorControl : UserControlBase
{
  public object m_Shown;

  public override void UpdateFromObject(object obj) { m_Shown = obj; }

  /// <summary>
  /// Editable derives from Inner, so the cast holds for the objects these tests edit.
  /// </summary>
  public override void UpdateObject(ref object obj) { ((Inner)obj).m_nValue = 42; }

  public override string GetCaption() { return "Editable editor"; }
}

public class ChartUtilitiesTests
{
  // Shows the editor's dialog and presses one of its buttons once the form is up.
  static object EditInDialog(object value, string button, Action<ObjectForm> check)
  {
    // Set inside the tick and rethrown once EditValue returns, so a failed assertion surfaces as
    // an exception from this method.
    Exception failure = null;
    Timer timer = new Timer();
    timer.Interval = 50;
    timer.Tick += delegate
    {
      ObjectForm form = null;
      // Keeps the last ObjectForm among the open forms; ticks before it appears just return and
      // wait for the next one.
      foreach (Form open in Application.OpenForms)
        form = (open as ObjectForm) ?? form;
      if (form == null)
        return;
      timer.Stop();
      // The button is clicked even when the check throws, so the dialog closes and EditValue can
      // return.
      try { check(form); } catch (Exception e) { failure = e; }
      ((Button)form.Controls.Find(button, true)[0]).PerformClick();
    };
    timer.Start();
    object result = new ObjectEditor().EditValue(null, null, value);
    if (failure != null)
      throw failure;
    return result;
  }

  [Fact]
  public void ObjectEditorEditsACloneInADialog()
  {
    Inner plain = new Inner();
    ObjectForm shown = null;
    object result = EditInDialog(plain, "ButtonOK", form =>
    {
      shown = form;
      PropertyGrid grid = (PropertyGrid)form.Controls[0].Controls[0];
      Assert.Same(form.m_Object, grid.SelectedObject);
      Assert.Equal("Inner Object Editor", form.Text);
      Assert.Equal(1, form.Icon.Width);
    });
    Assert.IsType<Inner>(result);
    // OK returns a new copy that is neither the input nor the form's working object.
    Assert.NotSame(plain, result);
    Assert.NotSame(shown.m_Object, result);

    Editable editable = new Editable();
    // Cancel gives back the very instance passed in, and the title comes from the user control's
    // GetCaption.
    Assert.Same(editable, EditInDialog(editable, "ButtonCancel", form => Assert.Equal("Editable editor", form.Text)));
  }

  [Fact]
  public void EmbeddedFormUsesTheGivenControlAndRebindsTheCopy()
  {
    Target parent = new Target();
    EditorControl control = new EditorControl();
    ObjectForm form = new ObjectForm(false);
    form.m_ObjectIn = new Editable();
    form.m_ExplicitParent = parent;
    form.SetUserControl(control);
    // Copies m_ObjectIn into m_Object, shows the copy in the control and rebinds it to
    // m_ExplicitParent, as the asserts below check.
    form.UpdateFromInObject();

    Editable copy = (Editable)form.m_Object;
    Assert.Same(copy, control.m_Shown);
    Assert.Same(parent, copy.m_Parent);
    Assert.Equal("Editable editor", form.Text);
    form.UpdateOutObject();
    // m_ObjectOut carries the control's 42 but is not the working copy, and m_ObjectIn still holds
    // 0.
    Assert.Equal(42, ((Editable)form.m_ObjectOut).m_nValue);
    Assert.NotSame(copy, form.m_ObjectOut);
    Assert.Equal(0, ((Editable)form.m_ObjectIn).m_nValue);
  }

  [Fact]
  public void MeasureUnitConverterConvertsWithTheSurfaceResolution()
  {
    MeasureUnitConverter converter = new MeasureUnitConverter();
    Assert.False(converter.Initialized);
    using (Bitmap bitmap = new Bitmap(1, 1))
    using (Graphics graphics = Graphics.FromImage(bitmap))
    {
      converter.InitFromGraphics(graphics);
      // Two inches become twice the graphics' horizontal resolution in pixels.
      Assert.Equal(2 * graphics.DpiX, converter.ConvertX(MeasurementUnit.Inches, MeasurementUnit.Pixels, 2));
    }
    Assert.True(converter.Initialized);

    RenderSurfaceDescriptor surface = new RenderSurfaceDescriptor();
    surface.DpiX = 100;
    surface.DpiY = 200;
    converter.InitFromRenderSurfaceDescriptor(surface);
    // At 100 dpi, 25.4 mm is one inch, so 100 pixels; at 200 dpi vertically, 157.48 px is 0.7874
    // in, which is 2 cm.
    Assert.Equal(100, converter.ConvertX(MeasurementUnit.Millimeters, MeasurementUnit.Pixels, 25.4f), 3);
    Assert.Equal(2, converter.ConvertY(MeasurementUnit.Pixels, MeasurementUnit.Centimeters, 157.48f), 3);

    converter.SetConvertion(MeasurementUnit.Inches, MeasurementUnit.Pixels);
    converter.StoreConvertion();
    converter.SetConvertion(MeasurementUnit.Pixels, MeasurementUnit.Inches);
    Assert.Equal(0.01f, converter.GetScaleX());
    // Restoring brings back inches to pixels, so x and width scale by 100 and y and height by 200:
    // (1,1,2,3) becomes (100,200,200,600).
    converter.RestoreConvertion();
    RectangleF rect = new RectangleF(1, 1, 2, 3);
    converter.ConvertRect(ref rect);
    Assert.Equal(new RectangleF(100, 200, 200, 600), rect);
    Assert.Equal(MeasurementUnit.Inches, converter.MeasureFrom);
  }

  [Fact]
  public void KeyCreatorBuildsKeys()
  {
    KeyCreator key = new KeyCreator(0);
    key.AddInt(5);
    key.AddColor(Color.FromArgb(1, 2, 3, 4));
    key.AddColorNoAlphaNoSeparator(Color.Red);
    key.AddTextureInfo(true, Color.Blue);
    key.AddTextureInfo(false, Color.Blue);
    key.AddRectangle(new Rectangle(10, 20, 30, 40));
    key.AddSize(new Size(7, 8));
    key.AddStringNoSeparator("s");
    // ARGB(1,2,3,4) gives 01020304, red without alpha FF0000, the true texture flag 1 then
    // FF0000FF, and the false one only 0; only the NoSeparator parts lack a trailing ';'.
    Assert.Equal("5;01020304;FF00001FF0000FF;010,20,30,40;7,8;s", key.GetKeyString());
  }

  [Fact]
  public void DateTimeUtilsFindsTheMonthEnd()
  {
    DateTimeUtils utils = new DateTimeUtils();
    utils.m_dt = new DateTime(2024, 2, 29, 10, 30, 0);
    // 2024 is a leap year, so February ends on the 29th; the time of day does not change the
    // result.
    Assert.True(utils.IsLastDayOfMonth());
    Assert.Equal(29, utils.GetLastDayOfCurrentMonth());
    utils.m_dt = new DateTime(2023, 1, 31);
    Assert.Equal(31, utils.GetLastDayOfCurrentMonth());
    utils.m_dt = new DateTime(2023, 4, 15);
    Assert.False(utils.IsLastDayOfMonth());
    Assert.Equal(30, utils.GetLastDayOfCurrentMonth());
  }

  [Fact]
  public void KeyValuePairRoundTripsThroughXmlAttributes()
  {
    XmlSerializer serializer = new XmlSerializer(typeof(Xceed.Chart.Utilities.KeyValuePair));
    StringWriter writer = new StringWriter();
    serializer.Serialize(writer, new Xceed.Chart.Utilities.KeyValuePair("size", "12"));
    // Key and Value are written as XML attributes.
    Assert.Contains("Key=\"size\" Value=\"12\"", writer.ToString());
    Xceed.Chart.Utilities.KeyValuePair pair = (Xceed.Chart.Utilities.KeyValuePair)serializer.Deserialize(new StringReader(writer.ToString()));
    Assert.Equal("12", pair.Value);
  }
}
