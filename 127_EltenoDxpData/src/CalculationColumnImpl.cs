/*
 * Represents a derived column whose values come from a DataColumnProducer held in an undoable
 * cross-reference property. The public constructor creates that property. GetObjectData writes it
 * after the base data, and the serialization constructor reads it back, all under the same
 * Producer property name. Validity and data history are handed to the producer. The column type is
 * fixed to Result, both through GetColumnType and through a shared property override.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data;

/// <summary>
/// A column that has it values defined in terms of expression in a table,
/// </summary>
[Serializable]
[PersistenceVersion(6, 0)]
[DoNotUseOutsideAssembly]
internal sealed class CalculationColumnImpl : DerivedColumnImpl
{
	public new abstract class PropertyNames : DerivedColumnImpl.PropertyNames
	{
		protected PropertyNames()
		{
		}
	}

	private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
	{
		/// <summary>
		/// Single key for the producer property. Creation, serialization, deserialization and the
		/// validity trigger all refer to it, so they must stay in step.
		/// </summary>
		public static readonly PropertyName Producer = CreatePropertyName("Producer");

		protected PrivatePropertyNames()
		{
		}
	}

	/// <summary>
	/// Built once and shared by every instance through GetOverrides.
	/// </summary>
	private static readonly DataPropertyContainerOverrides PropertyOverrides = CreateOverridesStatic();

	private readonly UndoableCrossReferenceProperty<DataColumnProducer> producer;

	internal override bool IsDerivedColumn => true;

	internal override DataColumnProducer Producer => producer.Value;

	/// <summary>
	/// Constructs a new instance of the <see cref="T:Elteno.Dxp.Data.CalculationColumnImpl" /> class.
	/// Created columns start with fresh unassigned property values.
	/// </summary>
	public CalculationColumnImpl(string name, DataColumnProducer producer)
		: base(name)
	{
		base.CreateProperty(PrivatePropertyNames.Producer, out this.producer, producer);
	}

	private CalculationColumnImpl(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		DeserializeProperty(info, context, PrivatePropertyNames.Producer, out producer);
	}

	/// <inheritdoc />
	public override TOutput Accept<TOutput>(IDataColumnImplVisitor<TOutput> visitor)
	{
		return visitor.Visit(this);
	}

	/// <inheritdoc />
	public override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
	{
		return Producer.GenerateDataHistory(includeChildProducers);
	}

	internal override ValidationResult IsValidCompute()
	{
		DataColumnProducer dataColumnProducer = producer.Value;
		// A missing producer reports Invalid instead of being dereferenced; otherwise the
		// producer's own validity is returned.
		if (dataColumnProducer == null)
		{
			return ValidationResult.Invalid;
		}
		return dataColumnProducer.IsValid;
	}

	internal override Trigger IsValidTrigger()
	{
		// Validity is re-evaluated when the producer reference changes or when the referenced
		// producer's Columns property changes.
		return Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(this, PrivatePropertyNames.Producer, DataColumnProducer.PropertyNames.Columns);
	}

	/// <inheritdoc />
	protected override DataPropertyContainerOverrides GetOverrides()
	{
		return PropertyOverrides;
	}

	private static DataColumnType DefaultColumnType_(DocumentNode node)
	{
		return DataColumnType.Result;
	}

	protected override DataColumnType? GetColumnType()
	{
		return DataColumnType.Result;
	}

	/// <inheritdoc />
	protected override CachedHierarchyColumn CloneAndUpdateProperties(CachedHierarchyColumn coreColumn)
	{
		// This column kind has no hierarchy, so a clone request always ends in an
		// invalid-operation exception.
		throw ExceptionHelper.InvalidOperation("Calculations do not produce any hierarchies");
	}

	/// <inheritdoc />
	protected override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		// Written after the base state, matching the serialization constructor, which reads the
		// base state first.
		SerializeProperty(info, context, producer);
	}

	private static DataPropertyContainerOverrides CreateOverridesStatic()
	{
		var dictionary = GetDefaultPropertyOverridesStatic();
		// ColumnType defaults to Result whatever the node is, and the stateless never trigger
		// means that default is not recomputed.
		dictionary["ColumnType"] = new DataPropertyOverride<DataColumnType>(DefaultColumnType_, Trigger.StatelessNeverTrigger);
		return new DataPropertyContainerOverrides(GetValuePropertyOverridesStatic(), dictionary, containerOverrides);
	}
}
