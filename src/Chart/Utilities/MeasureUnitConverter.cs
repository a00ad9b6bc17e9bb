/*
 * Converts lengths between pixels, millimeters, centimeters and inches using the device's
 * horizontal and vertical DPI. Two 4x4 tables indexed [from, to] are filled by InitFromGraphics or
 * InitFromRenderSurfaceDescriptor. SetConvertion or RecalcConvertion then picks a current X/Y
 * scale pair, which ConvertRect, ConvertPoint and ConvertSize apply in place. StoreConvertion and
 * RestoreConvertion keep a stack of these pairs, so a caller can switch units temporarily and then
 * return. ConvertX, ConvertY and the two-argument GetScale methods read the tables directly and
 * ignore the current pair.
 */
using System.Collections;
using System.Drawing;

namespace Xceed.Chart.Utilities
{
/// <summary>
/// Snapshot of one current conversion, holding both scales and both units, as pushed by
/// StoreConvertion.
/// </summary>
internal struct MeasureUnitConverterInfo
{
  public MeasureUnitConverterInfo(float fXScale, float fYScale, MeasurementUnit measureFrom, MeasurementUnit measureTo)
  {
    m_fXScale = fXScale;
    m_fYScale = fYScale;
    m_MeasureFrom = measureFrom;
    m_MeasureTo = measureTo;
  }

  public float m_fXScale;
  public float m_fYScale;

  public MeasurementUnit m_MeasureFrom;
  public MeasurementUnit m_MeasureTo;
}


public class MeasureUnitConverter
{
  public MeasureUnitConverter()
  {
    // Tables are indexed by MeasurementUnit values cast to int, so those values must lie in 0..3.
    // Until an Init method runs every entry is zero, so any conversion yields 0.
    m_ScaleMatrixX = new float[4,4];
    m_ScaleMatrixY = new float[4,4];

    m_MeasureFrom = MeasurementUnit.Pixels;
    m_MeasureTo = MeasurementUnit.Pixels;

    m_arrMeasureUnitInfo = new ArrayList();

    m_bInitialized = false;
  }

  public MeasurementUnit MeasureFrom
  {
    get { return m_MeasureFrom; }
    set { m_MeasureFrom = value; }
  }

  public MeasurementUnit MeasureTo
  {
    get { return m_MeasureTo; }
    set { m_MeasureTo = value; }
  }

  public float DpiX
  {
    get { return m_fDpiX; }
  }

  public float DpiY
  {
    get { return m_fDpiY; }
  }

  /// <summary>
  /// Becomes true after either Init method; the conversion methods do not check it.
  /// </summary>
  public bool Initialized
  {
    get { return m_bInitialized; }
  }

  /// <summary>
  /// DPI must be read before the tables are built, because the pixel rows and columns divide or
  /// multiply by it. Reinitializing does not refresh the current scale pair; call RecalcConvertion
  /// afterwards.
  /// </summary>
  public void InitFromGraphics(Graphics g)
  {
    m_fDpiX = g.DpiX;
    m_fDpiY = g.DpiY;
    InitMatrixX();
    InitMatrixY();
    m_bInitialized = true;
  }

  public void InitFromRenderSurfaceDescriptor(RenderSurfaceDescriptor desc)
  {
    m_fDpiX = desc.DpiX;
    m_fDpiY = desc.DpiY;
    InitMatrixX();
    InitMatrixY();
    m_bInitialized = true;
  }

  /// <summary>
  /// Stores the units and looks up the current scales; e.g. Inches to Pixels at 96 DPI sets both
  /// scales to 96.
  /// </summary>
  public void SetConvertion(MeasurementUnit from, MeasurementUnit to)
  {
    m_MeasureFrom = from;
    m_MeasureTo = to;
    m_fXScale = m_ScaleMatrixX[(int)m_MeasureFrom,(int)m_MeasureTo];
    m_fYScale = m_ScaleMatrixY[(int)m_MeasureFrom,(int)m_MeasureTo];
  }

  //on peut appeler RecalcConvertion si deux fois de suite on fait un changement en inversant simplement
  //le from/to
  //On peut meme alter/modifier le from/to par la suite et appeler SetConvertion de nouveau puis RecalcConvertion
  public void RecalcConvertion()
  {
    // Setting MeasureFrom or MeasureTo through the properties leaves the scales unchanged; this
    // re-reads them for the current units.
    m_fXScale = m_ScaleMatrixX[(int)m_MeasureFrom,(int)m_MeasureTo];
    m_fYScale = m_ScaleMatrixY[(int)m_MeasureFrom,(int)m_MeasureTo];
  }

  /// <summary>
  /// Pushes the current units and scales; RestoreConvertion brings back exactly these values even
  /// if the tables were rebuilt in between.
  /// </summary>
  public void StoreConvertion()
  {
    MeasureUnitConverterInfo mi = new MeasureUnitConverterInfo(m_fXScale, m_fYScale, m_MeasureFrom, m_MeasureTo);
    m_arrMeasureUnitInfo.Add(mi);
  }

  /// <summary>
  /// Pops the most recent StoreConvertion snapshot, so calls must pair up in LIFO order. On an
  /// empty stack, index -1 makes the ArrayList throw ArgumentOutOfRangeException.
  /// </summary>
  public void RestoreConvertion()
  {
    MeasureUnitConverterInfo mi = (MeasureUnitConverterInfo)m_arrMeasureUnitInfo[m_arrMeasureUnitInfo.Count-1];
    m_arrMeasureUnitInfo.RemoveAt(m_arrMeasureUnitInfo.Count-1);
    m_fXScale = mi.m_fXScale;
    m_fYScale = mi.m_fYScale;
    m_MeasureFrom = mi.m_MeasureFrom;
    m_MeasureTo = mi.m_MeasureTo;
  }

  public float GetScaleX()
  {
    return (m_fXScale);
  }

  public float GetScaleY()
  {
    return (m_fYScale);
  }

  /// <summary>
  /// X and Width use the X scale, and Y and Height the Y scale; with scales 2 and 3, (1,1,10,10)
  /// becomes (2,3,20,30).
  /// </summary>
  public void ConvertRect(ref RectangleF value)
  {
    value.X *= m_fXScale;
    value.Y *= m_fYScale;
    value.Width *= m_fXScale;
    value.Height *= m_fYScale;
  }

  public void ConvertPoint(ref PointF value)
  {
    value.X *= m_fXScale;
    value.Y *= m_fYScale;
  }

  public void ConvertSize(ref SizeF value)
  {
    value.Width *= m_fXScale;
    value.Height *= m_fYScale;
  }

  /// <summary>
  /// Stateless lookup; e.g. 10 millimeters to pixels at 96 DPI is 10 * 96/25.4 ≈ 37.8.
  /// </summary>
  public float ConvertX(MeasurementUnit from, MeasurementUnit to, float fCoord)
  {
    return (fCoord * m_ScaleMatrixX[(int)from, (int)to]);
  }

  public float ConvertY(MeasurementUnit from, MeasurementUnit to, float fCoord)
  {
    return (fCoord * m_ScaleMatrixY[(int)from, (int)to]);
  }

  public float GetScaleX(MeasurementUnit from, MeasurementUnit to)
  {
    return (m_ScaleMatrixX[(int)from, (int)to]);
  }

  public float GetScaleY(MeasurementUnit from, MeasurementUnit to)
  {
    return (m_ScaleMatrixY[(int)from, (int)to]);
  }

  /// <summary>
  /// Fills both outputs with the factors that turn unit mu into pixels.
  /// </summary>
  public void GetScalingToPixels(MeasurementUnit mu, ref float fScaleX, ref float fScaleY)
  {
    fScaleX = GetScaleX(mu, MeasurementUnit.Pixels);
    fScaleY = GetScaleY(mu, MeasurementUnit.Pixels);
  }

  /// <summary>
  /// The diagonal is 1. Pixel entries depend on DPI, e.g. at 96 DPI one pixel is 25.4/96 ≈ 0.265
  /// mm, while the metric and inch entries are fixed ratios based on 25.4 mm per inch.
  /// </summary>
  internal void InitMatrixX()
  {
    m_ScaleMatrixX[(int)MeasurementUnit.Pixels,(int)MeasurementUnit.Pixels] = 1.0f;
    m_ScaleMatrixX[(int)MeasurementUnit.Millimeters,(int)MeasurementUnit.Millimeters] = 1.0f;
    m_ScaleMatrixX[(int)MeasurementUnit.Centimeters,(int)MeasurementUnit.Centimeters] = 1.0f;
    m_ScaleMatrixX[(int)MeasurementUnit.Inches,(int)MeasurementUnit.Inches] = 1.0f;

    m_ScaleMatrixX[(int)MeasurementUnit.Pixels,(int)MeasurementUnit.Millimeters] = ((float)25.4 / m_fDpiX);
    m_ScaleMatrixX[(int)MeasurementUnit.Pixels,(int)MeasurementUnit.Centimeters] = ((float)2.54 / m_fDpiX);
    m_ScaleMatrixX[(int)MeasurementUnit.Pixels,(int)MeasurementUnit.Inches] = ((float)1.0 / m_fDpiX);

    m_ScaleMatrixX[(int)MeasurementUnit.Millimeters,(int)MeasurementUnit.Pixels] = (m_fDpiX / (float)25.4);
    m_ScaleMatrixX[(int)MeasurementUnit.Millimeters,(int)MeasurementUnit.Centimeters] = ((float)0.1);
    m_ScaleMatrixX[(int)MeasurementUnit.Millimeters,(int)MeasurementUnit.Inches] = ((float)0.0393700787);

    m_ScaleMatrixX[(int)MeasurementUnit.Centimeters,(int)MeasurementUnit.Pixels] = (m_fDpiX / (float)2.54);
    m_ScaleMatrixX[(int)MeasurementUnit.Centimeters,(int)MeasurementUnit.Millimeters] = ((float)10);
    m_ScaleMatrixX[(int)MeasurementUnit.Centimeters,(int)MeasurementUnit.Inches] = ((float)0.3937007874);

    m_ScaleMatrixX[(int)MeasurementUnit.Inches,(int)MeasurementUnit.Pixels] = (m_fDpiX);
    m_ScaleMatrixX[(int)MeasurementUnit.Inches,(int)MeasurementUnit.Millimeters] = ((float)25.4);
    m_ScaleMatrixX[(int)MeasurementUnit.Inches,(int)MeasurementUnit.Centimeters] = ((float)2.54);
  }

  /// <summary>
  /// Same layout as InitMatrixX but using the vertical DPI, so X and Y scales differ when the
  /// device resolution is not square.
  /// </summary>
  internal void InitMatrixY()
  {
    m_ScaleMatrixY[(int)MeasurementUnit.Pixels,(int)MeasurementUnit.Pixels] = 1.0f;
    m_ScaleMatrixY[(int)MeasurementUnit.Millimeters,(int)MeasurementUnit.Millimeters] = 1.0f;
    m_ScaleMatrixY[(int)MeasurementUnit.Centimeters,(int)MeasurementUnit.Centimeters] = 1.0f;
    m_ScaleMatrixY[(int)MeasurementUnit.Inches,(int)MeasurementUnit.Inches] = 1.0f;

    m_ScaleMatrixY[(int)MeasurementUnit.Pixels,(int)MeasurementUnit.Millimeters] = ((float)25.4 / m_fDpiY);
    m_ScaleMatrixY[(int)MeasurementUnit.Pixels,(int)MeasurementUnit.Centimeters] = ((float)2.54 / m_fDpiY);
    m_ScaleMatrixY[(int)MeasurementUnit.Pixels,(int)MeasurementUnit.Inches] = ((float)1.0 / m_fDpiY);

    m_ScaleMatrixY[(int)MeasurementUnit.Millimeters,(int)MeasurementUnit.Pixels] = (m_fDpiY / (float)25.4);
    m_ScaleMatrixY[(int)MeasurementUnit.Millimeters,(int)MeasurementUnit.Centimeters] = ((float)0.1);
    m_ScaleMatrixY[(int)MeasurementUnit.Millimeters,(int)MeasurementUnit.Inches] = ((float)0.0393700787);

    m_ScaleMatrixY[(int)MeasurementUnit.Centimeters,(int)MeasurementUnit.Pixels] = (m_fDpiY / (float)2.54);
    m_ScaleMatrixY[(int)MeasurementUnit.Centimeters,(int)MeasurementUnit.Millimeters] = ((float)10);
    m_ScaleMatrixY[(int)MeasurementUnit.Centimeters,(int)MeasurementUnit.Inches] = ((float)0.3937007874);

    m_ScaleMatrixY[(int)MeasurementUnit.Inches,(int)MeasurementUnit.Pixels] = (m_fDpiY);
    m_ScaleMatrixY[(int)MeasurementUnit.Inches,(int)MeasurementUnit.Millimeters] = ((float)25.4);
    m_ScaleMatrixY[(int)MeasurementUnit.Inches,(int)MeasurementUnit.Centimeters] = ((float)2.54);
  }

  //***************************************************************
  //***************** MEMBER VARIABLES ****************************
  //***************************************************************
  // MeasureUnit conversion info.
  //***************************************************************

  protected float m_fXScale;
  protected float m_fYScale;

  //***************************************************************
  // Misc. flags
  //***************************************************************
  protected bool m_bInitialized;

  //***************************************************************
  // Measure Unit
  //***************************************************************
  protected MeasurementUnit m_MeasureFrom;
  protected MeasurementUnit m_MeasureTo;

  //***************************************************************
  // Conversion tables
  //***************************************************************
  private float[,] m_ScaleMatrixX;
  private float[,] m_ScaleMatrixY;


  //*****************************************************************
  //  Dots Per Inch...resolution information
  //*****************************************************************
  private float m_fDpiX;
  private float m_fDpiY;

  /// <summary>
  /// Stack of MeasureUnitConverterInfo snapshots, with the last element on top.
  /// </summary>
  private ArrayList m_arrMeasureUnitInfo;
}

} // End Namespace
