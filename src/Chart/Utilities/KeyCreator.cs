/*
 * Builds a cache key by appending values to one StringBuilder, most of them followed by ";" and
 * compound values with "," between parts, so the same sequence of inputs gives the same
 * GetKeyString result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;

namespace Xceed.Chart.Utilities
{
[EditorBrowsable(EditorBrowsableState.Never)] 
public struct KeyCreator
{
  /// <summary>
  /// The int argument is ignored and only the builder is created, so a default-constructed
  /// KeyCreator has a null builder and any Add call throws. Copies of the struct share the same
  /// builder reference.
  /// </summary>
  public KeyCreator(int nDummy)
  {
    m_StringBuilder = new StringBuilder();
  }

  public void AddInt(Int32 nValue)
  {
    m_StringBuilder.Append(nValue);
    m_StringBuilder.Append(";");
  }

  public void AddColor(Color cValue)
  {
    m_StringBuilder.Append( CommonFunctions.FormatColor(cValue));
    m_StringBuilder.Append(";");
  }

  public void AddColorNoAlphaNoSeparator(Color cValue)
  {
    m_StringBuilder.Append( CommonFunctions.FormatColorNoAlpha(cValue));
  }

  /// <summary>
  /// No separator is added, so the next value runs on directly: AddBool(true) then AddInt(5) yields
  /// "15;".
  /// </summary>
  public void AddBool(bool bValue)
  {
    if (bValue)
      m_StringBuilder.Append("1");
    else
      m_StringBuilder.Append("0");
  }

  public void AddByte(Byte nValue)
  {
    m_StringBuilder.Append(nValue.ToString());
    m_StringBuilder.Append(";");
  }

  public void AddFloat(Single fValue)
  {
    m_StringBuilder.Append(fValue);
    m_StringBuilder.Append(";");
  }

  /// <summary>
  /// A 3 by 4 size gives "3,4;".
  /// </summary>
  public void AddSize(Size szSize)
  {
    m_StringBuilder.Append(szSize.Width);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(szSize.Height);
    m_StringBuilder.Append(";");
  }

  public void AddSizeF(SizeF szSize)
  {
    m_StringBuilder.Append(szSize.Width);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(szSize.Height);
    m_StringBuilder.Append(";");
  }
  
  public void AddPointF(PointF point)
  {
    m_StringBuilder.Append(point.X);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(point.Y);
    m_StringBuilder.Append(";");
  }

  /// <summary>
  /// Writes left, top, width and height, so a rectangle at (1,2) of size 3x4 gives "1,2,3,4;".
  /// </summary>
  public void AddRectangle(Rectangle rcRect)
  {
    m_StringBuilder.Append(rcRect.Left);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(rcRect.Top);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(rcRect.Width);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(rcRect.Height);
    m_StringBuilder.Append(";");
  }

  public void AddRectangleF(RectangleF rcRect)
  {
    m_StringBuilder.Append(rcRect.Left);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(rcRect.Top);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(rcRect.Width);
    m_StringBuilder.Append(",");
    m_StringBuilder.Append(rcRect.Height);
    m_StringBuilder.Append(";");
  }

  public void AddString(String sValue)
  {
    m_StringBuilder.Append(sValue);
    m_StringBuilder.Append(";");
  }

  public void AddStringNoSeparator(String sValue)
  {
    m_StringBuilder.Append(sValue);
  }

  /// <summary>
  /// Appends an already built key verbatim, with no separator.
  /// </summary>
  public void AddKey(String sValue)
  {
    m_StringBuilder.Append(sValue);
  }

  /// <summary>
  /// Writes "1" plus the colour and ";" when there is a border, and only "0" otherwise, so the
  /// colour affects the key only when a border is present.
  /// </summary>
  public void AddTextureInfo(bool bHasBorder, Color borderColor)
  {
    if (bHasBorder)
    {
      AddBool(bHasBorder);
      AddColor(borderColor);
    }
    else
    {
      AddBool(bHasBorder);
    }
  }

  public String GetKeyString()
  {
    return (m_StringBuilder.ToString());
  }

  // Fields
  private StringBuilder m_StringBuilder;
}

} // End Namespace
