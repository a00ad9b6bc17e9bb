using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// Tells a history target whether a changed field is its own or one of a nested object.
  /// </summary>
  public enum FieldCategory
  {
    General,
    Nested
  }
}
