using System;
using System.Drawing;

namespace Xceed.Chart.Utilities
{
  internal class CommonFunctions
  {
    /// <summary>
    /// Turns a field name into its property name by dropping "m_" and the lower-case type prefix,
    /// so "m_nUndoLevels" gives "UndoLevels". A name with no upper-case letter is kept as it is.
    /// </summary>
    internal static string RemoveConvention( string sFieldName )
    {
      string sName = sFieldName.StartsWith( "m_" ) ? sFieldName.Substring( 2 ) : sFieldName;
      int i = 0;
      while( ( i < sName.Length ) && Char.IsLower( sName[i] ) )
        i++;
      return( ( i < sName.Length ) ? sName.Substring( i ) : sName );
    }

    /// <summary>
    /// Fixed-width hex AARRGGBB, so keys stay unambiguous without a separator.
    /// </summary>
    internal static string FormatColor( Color color )
    {
      return( color.ToArgb().ToString( "X8" ) );
    }

    /// <summary>
    /// Fixed-width hex RRGGBB.
    /// </summary>
    internal static string FormatColorNoAlpha( Color color )
    {
      return( ( color.ToArgb() & 0xFFFFFF ).ToString( "X6" ) );
    }
  }
}
