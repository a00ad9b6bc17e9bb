using System;

namespace Xceed.Chart.Utilities
{
  /// <summary>
  /// A batch tied to a collection, identified by its id and runtime type.
  /// </summary>
  internal class HistoryCollectionOperation : BatchHistoryOperation
  {
    // Constructors

    public HistoryCollectionOperation( IHistoryTargetCollection collection, string sDesc )
      : base( sDesc )
    {
      m_CollectionID = collection.Id;
      m_CollectionType = collection.GetType();
    }

    /// <summary>
    /// Keeps the target itself and its index in the collection as it is now.
    /// </summary>
    public HistoryCollectionOperation( IHistoryTarget target, IHistoryTargetCollection collection, string sDesc )
      : this( collection, sDesc )
    {
      m_Target = target;
      m_nIndex = collection.IndexOf( target );
    }

    // Methods

    public override HistoryOperationContext OverrideContext( HistoryOperationContext context )
    {
      // Operations inside this batch get a context with m_bUpdateTarget off. The caller's context
      // is a struct copy, so its flag is unchanged.
      HistoryOperationContext copy = (HistoryOperationContext)context.Clone();
      copy.m_bUpdateTarget = false;
      return( copy );
    }

    /// <summary>
    /// Puts m_Target back at m_nIndex, or takes it out and keeps its index, with the collection
    /// notified around the change when the incoming context asks for updates.
    /// </summary>
    internal void UpdateCollection( HistoryOperationContext context, bool bInsert )
    {
      IHistoryTargetCollection collection = (IHistoryTargetCollection)context.m_objectPool.ResolveHistoryTarget( m_CollectionType, m_CollectionID );
      if( context.m_bUpdateTarget )
        collection.OnBeforeHistoryFieldChange( "", null, FieldCategory.General );
      if( bInsert )
      {
        collection.Insert( m_nIndex, m_Target );
      }
      else
      {
        m_nIndex = collection.IndexOf( m_Target );
        collection.Remove( m_Target );
      }
      if( context.m_bUpdateTarget )
        collection.OnAfterHistoryFieldChange( "", null, FieldCategory.General );
    }

    // Fields

    public Guid m_CollectionID;
    public Type m_CollectionType;
    public IHistoryTarget m_Target;
    public int m_nIndex;
  }
}
