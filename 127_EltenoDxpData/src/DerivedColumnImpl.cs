/*
 * Represents a column whose data comes from a column, looked up by a stored name, in its producer.
 * The name is fixed at construction or read back on deserialization, and GetObjectData writes it
 * out again. GetCoreColumn resolves the name through Producer.TryGetColumn. GetCoreColumnTrigger
 * builds a property trigger on the producer's Columns property.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
  ///<summary>
  /// A DerivedColumn is a column that is produced by a column producer, often another column.
  /// </summary>
  [Serializable]
  [PersistenceVersion(2,0)]
  internal abstract class DerivedColumnImpl : DataColumnImpl
  {
    public abstract class PropertyNames : DataColumnImpl.PropertyNames
    {
      protected PropertyNames()
      {
      }

      internal static readonly PropertyName ColumnProducer = DocumentNode.PropertyNames.CreatePropertyName("ColumnProducer");
    }

    private readonly string columnProducerColumnName;

    internal DerivedColumnImpl(string columnProducerColumnName)
    {
      this.columnProducerColumnName = columnProducerColumnName;
    }

    protected DerivedColumnImpl(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      // This key must match the one written in GetObjectData, or the name is lost when the object
      // is deserialized.
      this.columnProducerColumnName = info.GetString("ColumnProducerColumnName");
    }
    
    internal override string ColumnProducerColumnName
    {
      get
      {
        return this.columnProducerColumnName;
      }
    }

    #region Basic IDocumentNode

    #region Serialization

    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("ColumnProducerColumnName", this.columnProducerColumnName);
    }
    #endregion

    #endregion

    #region DataColumnImpl
    #region Triggers
    protected override Trigger GetCoreColumnTrigger()
    {
      // Producer must be a DocumentNode at run time, or this cast throws InvalidCastException.
      return Trigger.CreatePropertyTrigger((DocumentNode)this.Producer, DataColumnProducer.PropertyNames.Columns);
    }
    #endregion

    #region Column
    protected override IDataColumn GetCoreColumn()
    {
      IDataColumn coreColumn;
      // If the producer has no column with the stored name, this throws rather than returning
      // null.
      if (!this.Producer.TryGetColumn(this.columnProducerColumnName, out coreColumn))
      {
        throw ExceptionHelper.InvalidOperation("Failed to get column from producer.");
      }
      return coreColumn;

    }
    #endregion


    #endregion

  }
}
