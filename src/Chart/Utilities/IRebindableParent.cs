using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A parent that objects rebind to; it hands out related objects, such as its History.
  /// </summary>
  public interface IRebindableParent
  {
    bool CanConvertTo( Type type );

    object ConvertTo( Type type );
  }
}
