/*
 * Links a data function's output to an external column producer, so that results computed by the
 * function are pushed into that producer and its data table. The producer is held through an
 * undoable property that is serialized under the Reference name. ProvideDependencies reports the
 * producer as a dependency to replace. SetRefreshing marks the owning data table as refreshing and
 * returns a callback that clears the flag. UpdateResult hands the producer either a clone of the
 * result view or, when the result is flagged empty, empty columns shaped like the producer's
 * current columns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand
{
	/// <summary>
	/// A <see cref="DataFunctionOutput"/> that stores the <see cref="DataTransformation"/>s and a reference to a <see cref="ExternalColumnProducer"/> created using information from the underlying data-source.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class DataOnDemandOutputMapping : DataFunctionOutputImpl
	{
		/// <summary>
		/// Abstract with a protected constructor, so it can't be instantiated; it exists to expose
		/// the inherited property name constants, such as Reference, under this class's name.
		/// </summary>
		public abstract new class PropertyNames : DataFunctionOutputImpl.PropertyNames
		{
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// Created through CreateProperty in the constructor and restored by DeserializeProperty,
		/// both under PropertyNames.Reference, which GetObjectData writes back.
		/// </summary>
		private readonly UndoableProperty<ExternalProducerReference> producerReference;

		public DataOnDemandOutputMapping(ExternalColumnProducer producer, IEnumerable<DataTransformation> transformations)
			: base(transformations)
		{
			CreateProperty(PropertyNames.Reference, out producerReference, new ExternalProducerReference(producer));
		}

		private DataOnDemandOutputMapping(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Reference, out producerReference);
		}

		internal override MapperReference Reference
		{
			get { return ProducerReference; }
		}

		internal ExternalProducerReference ProducerReference
		{
			get { return producerReference.Value; }
		}

		internal override DataFunctionOutput CreateOutputMapping()
		{
			throw new NotImplementedException();
		}

		internal override void AddDataHistory(DataHistoryBuilder outputEntry)
		{
		}

		internal override void ProvideDependencies(HashSet<IDependentComponent> producersToAddDependenciesTo, HashSet<IDependentComponent> producersToReplaceDependencies)
		{
			// A missing reference, or one that no longer points at a producer, adds nothing;
			// otherwise the producer goes into the replace set, not the add set.
			if ((ProducerReference != null) && (ProducerReference.HasReference))
			{
				producersToReplaceDependencies.Add(ProducerReference.Producer);
			}
		}

		internal override void UpdateResult(CxxViewResult result, DataFunctionImpl function)
		{
			// Producers that are gone or can't be updated are left as they are. The view passed to
			// Set is disposed as soon as Set returns.
			if ((ProducerReference.Producer != null) && (ProducerReference.Producer.CanBeUpdated()))
			{
				using (var resultToUse = GetProducerResult(result))
				{
					ProducerReference.Producer.Set(resultToUse);
				}
			}
		}

		internal override Action SetRefreshing()
		{
			// With no producer there is no table to flag, so a no-op callback is returned and
			// callers can invoke the result unconditionally.
			if (ProducerReference.Producer == null)
			{
				return () => { };
			}

			var dataTable = ProducerReference.Producer.Context.GetAncestor<DataTable>();
			dataTable.Refreshing = true;
			// The callback looks the table up again through this handle and acts only if
			// AttachedLiveNode is non-null, so a table detached before the callback runs is left
			// untouched.
			var nodeHandle = new DocumentNodeHandle<DataTable>(dataTable);

			return () =>
				{
					DataTable node = nodeHandle.AttachedLiveNode;
					if (node != null)
					{
						node.Refreshing = false;
					}
				};
		}

		#region Serialization

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, producerReference);
		}

		#endregion

		private CxxViewResult GetProducerResult(CxxViewResult producerResult)
		{
			// A result carrying an IsEmpty property is replaced by empty columns built from each
			// current producer column's properties and origin, so the producer keeps its column
			// layout. Any other result is passed on as a clone of its underlying view.
			if (producerResult.ResultProperties.PropertyExists("IsEmpty"))
			{
				var dataColumnProperties = new List<DataColumnProperties>();
				var dataColumnOriginsBuilder = new ImmutableListBuilder<ColumnOrigin>();
				foreach (var dataColumn in ProducerReference.Producer)
				{
					dataColumnProperties.Add(dataColumn.Properties);
					dataColumnOriginsBuilder.Add(((CachedDataColumn)dataColumn).ImplementationColumn.ColumnOrigin);
				}

				var cxxSession = Context.GetService<CxxSession>();
				var globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
				return ColumnFactory.CreateEmptyColumns(cxxSession, globalMethodRegistry, dataColumnProperties, dataColumnOriginsBuilder.Build(), ProducerReference.Producer.ResultProperties);
			}
			return producerResult.CloneUnderlyingView();
		}
	}
}
