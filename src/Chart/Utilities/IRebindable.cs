using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// An object whose back pointers can be pointed at a new parent, for example after cloning.
  /// </summary>
  public interface IRebindable
  {
    void UpdateBackpointers( IRebindableParent parent );
  }
}
