using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// An object whose changes the history records. It is found again through the GUID pool by its
  /// type and id, and told before and after history changes one of its fields.
  /// </summary>
  public interface IHistoryTarget
  {
    Guid Id { get; }

    void OnBeforeHistoryFieldChange( string fieldName, string[] nestedObjectPath, FieldCategory category );

    void OnAfterHistoryFieldChange( string fieldName, string[] nestedObjectPath, FieldCategory category );
  }
}
