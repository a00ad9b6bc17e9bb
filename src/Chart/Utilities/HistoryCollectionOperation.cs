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

    // Methods

    public override HistoryOperationContext OverrideContext( HistoryOperationContext context )
    {
      // Operations inside this batch get a context with m_bUpdateTarget off. The caller's context
      // is a struct copy, so its flag is unchanged.
      HistoryOperationContext copy = (HistoryOperationContext)context.Clone();
      copy.m_bUpdateTarget = false;
      return( copy );
    }

    // Fields

    public Guid m_CollectionID;
    public Type m_CollectionType;
  }
}
