using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// The values index MeasureUnitConverter's tables, so they must stay 0 to 3.
  /// </summary>
  public enum MeasurementUnit
  {
    Pixels = 0,
    Millimeters = 1,
    Centimeters = 2,
    Inches = 3
  }
}
