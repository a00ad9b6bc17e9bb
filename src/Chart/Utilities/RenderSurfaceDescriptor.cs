using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// Describes a render surface by its horizontal and vertical resolution in dots per inch.
  /// </summary>
  public class RenderSurfaceDescriptor
  {
    public float DpiX
    {
      get { return m_fDpiX; }
      set { m_fDpiX = value; }
    }

    public float DpiY
    {
      get { return m_fDpiY; }
      set { m_fDpiY = value; }
    }

    private float m_fDpiX;
    private float m_fDpiY;
  }
}
