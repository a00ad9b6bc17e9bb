/*
 * Month-end queries on the public m_dt value, which a caller sets before calling either method;
 * AutoDual also exposes the class to COM clients.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Xceed.Chart.Utilities
{
  [ClassInterface( ClassInterfaceType.AutoDual )]
  [EditorBrowsable( EditorBrowsableState.Never )]
  public class DateTimeUtils
  {

    // Methods
    public bool IsLastDayOfMonth()
    {
      DateTime oCopy = m_dt;
      int oldMonth = m_dt.Month;

      // Stepping one day ahead changes the month only from a month's final day.
      oCopy = oCopy.AddDays( 1.0 );

      if( oCopy.Month != oldMonth )
      {
        return true;
      }

      return false;
    }

    public int GetLastDayOfCurrentMonth()
    {
      DateTime oCopy = m_dt;

      oCopy = oCopy.AddMonths( 1 );
      // AddMonths clamps to the next month's length, and snapping to day 1 then stepping back one
      // day lands on this month's end; from the 15th of a 30-day month this gives 30.
      oCopy = new DateTime( oCopy.Year, oCopy.Month, 1, oCopy.Hour, oCopy.Minute, oCopy.Second, oCopy.Millisecond );
      oCopy = oCopy.AddDays( -1 );
      return ( oCopy.Day );
    }

    public DateTime m_dt;
  }
}
