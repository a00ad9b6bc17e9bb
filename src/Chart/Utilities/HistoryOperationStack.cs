/*
 * Stack of history operations stored in an ArrayList: the top is the last element and index 0
 * holds the oldest.
 */
using System;
using System.Collections;

namespace Xceed.Chart.Utilities
{
  public class HistoryOperationStack : ArrayList
  {
    // Constructors

    internal HistoryOperationStack()
    {
    }

    // Methods

    public string GetOperationDescription( int index )
    {
      if( ( index < 0 ) || ( index >= this.Count ) )
      {
        throw( new ArgumentException( @"The specified value is not a valid index", "index" ) );
      }
      else
      {
        return( ( (HistoryOperation)this[index] ).GetDescription() );
      }
    }

    internal bool IsEmpty()
    {
      return( this.Count == 0 );
    }

    internal HistoryOperation GetLast()
    {
      // Like Pop, this reads index Count - 1, so it throws on an empty stack.
      return( (HistoryOperation)this[this.Count - 1] );
    }

    internal void Push( HistoryOperation op )
    {
      this.Add( op );
    }

    internal HistoryOperation Pop()
    {
      HistoryOperation op = (HistoryOperation)this[this.Count - 1];
      this.RemoveAt( this.Count - 1 );
      return( op );
    }

    /// <summary>
    /// Trims from the oldest end; with Count 7 and depth 5, two entries are removed.
    /// </summary>
    internal void EnforceDepth( int nDepth )
    {
      if( nDepth >= this.Count )
        return;

      // The count is taken once before the loop because RemoveAt lowers Count on each pass.
      int count = this.Count - nDepth;
      for( int i = 0; i < count; ++i )
      {
        this.RemoveAt( 0 );
      }
    }
  }
}
