using System;
using System.Reflection;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// Reads, writes and copies instance fields, public or not, through reflection.
  /// </summary>
  internal class ReflectorReplicator
  {
    /// <summary>
    /// The field's value, cloned when it is ICloneable so later changes to the target leave it alone.
    /// </summary>
    internal static object GetFieldValueCopy( object target, string fieldName )
    {
      object value = GetField( target, fieldName ).GetValue( target );
      if( value is ICloneable )
        return( ( (ICloneable)value ).Clone() );
      return( value );
    }

    /// <summary>
    /// Writes value into the field and returns the value it replaced.
    /// </summary>
    internal static object ReplaceFieldValue( object target, string fieldName, object value )
    {
      FieldInfo fieldInfo = GetField( target, fieldName );
      object oldValue = fieldInfo.GetValue( target );
      fieldInfo.SetValue( target, value );
      return( oldValue );
    }

    /// <summary>
    /// Follows the path one field name at a time; an empty path gives target itself.
    /// </summary>
    internal static object GetNestedObject( object target, string[] path )
    {
      object nested = target;
      foreach( string fieldName in path )
        nested = GetField( nested, fieldName ).GetValue( nested );
      return( nested );
    }

    /// <summary>
    /// Copies every instance field of the whole class hierarchy from source onto target, except
    /// the fields marked [ContextField].
    /// </summary>
    public void CopyFields( object source, object target )
    {
      for( Type type = target.GetType(); type != null; type = type.BaseType )
      {
        foreach( FieldInfo fieldInfo in type.GetFields( s_FieldFlags | BindingFlags.DeclaredOnly ) )
        {
          if( !fieldInfo.IsDefined( typeof( ContextFieldAttribute ), false ) )
            fieldInfo.SetValue( target, fieldInfo.GetValue( source ) );
        }
      }
    }

    private static FieldInfo GetField( object target, string fieldName )
    {
      return( target.GetType().GetField( fieldName, s_FieldFlags ) );
    }

    private const BindingFlags s_FieldFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
  }
}
