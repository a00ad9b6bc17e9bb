/*
 * Field-only marker attribute with no members, hidden from editor code completion.
 */
using System;
using System.ComponentModel;


namespace Xceed.Chart.Utilities
{
  [AttributeUsage(AttributeTargets.Field)]
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class ContextFieldAttribute : Attribute
  {
  }
}
