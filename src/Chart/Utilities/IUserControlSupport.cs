using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// An object that supplies its own editor control to ObjectForm.
  /// </summary>
  public interface IUserControlSupport
  {
    UserControlBase GetUserControl();
  }
}
