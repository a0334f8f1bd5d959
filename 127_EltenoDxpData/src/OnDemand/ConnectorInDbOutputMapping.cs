/*
 * Maps a connector function output to a view stored in the data pool under a generated key.
 * UpdateResult pushes a cloned view under a fresh Guid key, and because the key is a property, the
 * runtime data reference recomputes from the pool and the OutputChanged relay fires. The producer
 * reference, settings and key are persisted, while the data reference is rebuilt after loading.
 * GetPersistentData hands the pooled data to the persistence container once a key exists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using InternalEventManager = Elteno.Dxp.Framework.DocumentModel.InternalEventManager;

namespace Elteno.Dxp.Data.OnDemand
{
	[DoNotUseOutsideAssembly]
	[Serializable]
	[PersistenceVersion(13, 0)]
	internal sealed class ConnectorInDbOutputMapping : DataFunctionOutputImpl, IPersistentDataProvider
	{
		#region Property names

		public new abstract class PropertyNames : DataFunctionOutputImpl.PropertyNames
		{
			protected PropertyNames()
			{
			}

			public static readonly PropertyName OutputChanged = CreatePropertyName("OutputChanged");
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName Settings = CreatePropertyName("Settings");

			public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");

			public static readonly PropertyName DataReference = CreatePropertyName("DataReference");
		}

		#endregion Property names

		/// <summary>
		/// Static delegates shared by every instance: one resolves the pool reference from the
		/// node's key, and the other ties that computation to ProducerKey.
		/// </summary>
		private static readonly StatelessPropertyComputer<DataPoolReference> DataReferenceCompute = GetDataReference;
		private static readonly StatelessDependencyDeclarer DataReferenceTrigger = GetDataReferenceTrigger;
		
		private readonly UndoableProperty<ConnectorInDbColumnProducerReference> producerReference;
		private readonly UndoableProperty<InputParameterSettings> settings;
		private readonly UndoableProperty<string> producerKey;

		/// <summary>
		/// Not persisted; both constructors recreate it through InitRuntimeProperties.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<DataPoolReference> dataReference;

		public CxxViewResult Data
		{
			get
			{
				// Null while no key has been pushed; otherwise it casts the pool result to a view.
				return producerKey.Value == null ? null : (CxxViewResult)dataReference.Value.ProducerResult;
			}
			private set
			{
				// Each assignment creates a new Guid key, so data pushed earlier is no longer
				// referenced by this mapping. The getter then reads back through the recomputed
				// reference and throws if nothing resolves.
				producerKey.Value = Guid.NewGuid().ToString();
				Context.GetService<DataPool>().PushData(producerKey.Value, new ColumnProducerContext(), value);

				if (Data == null)
					throw new InvalidOperationException();
			}
		}

		public InputParameterSettings Settings
		{
			get { return settings.Value; }
			private set { settings.Value = value; }
		}

		internal override MapperReference Reference
		{
			get { return ProducerReference; }
		}

		internal ConnectorInDbColumnProducerReference ProducerReference
		{
			get { return producerReference.Value; }
		}

		/// <summary>
		/// Settings and key start null, so Data stays null until UpdateResult runs.
		/// </summary>
		public ConnectorInDbOutputMapping(ConnectorInDbDataOnDemandColumnProducer producer)
			: base(null)
		{
			CreateProperty(PropertyNames.Reference, out producerReference, new ConnectorInDbColumnProducerReference( producer));
			CreateProperty(PrivatePropertyNames.Settings, out settings, (InputParameterSettings)null);
			CreateProperty(PrivatePropertyNames.ProducerKey, out producerKey, (string)null);
			InitRuntimeProperties(out dataReference);
		}

		private ConnectorInDbOutputMapping(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Reference, out producerReference);
			DeserializeProperty(info, context, PrivatePropertyNames.Settings, out settings);
			DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out producerKey);
			InitRuntimeProperties(out dataReference);
		}

		#region IPersistentDataProvider Members

		public void GetPersistentData(PersistentDataContainerBuilder container)
		{
			// A mapping that has never received data contributes nothing.
			if (producerKey.Value != null)
				container.AddData(dataReference.Value);
		}

		#endregion IPersistentDataProvider Members

		internal override DataFunctionOutput CreateOutputMapping()
		{
			throw new NotSupportedException();
		}

		internal override void AddDataHistory(DataHistoryBuilder outputEntry)
		{
		}

		internal override void ProvideDependencies(HashSet<IDependentComponent> producersToAddDependenciesTo, HashSet<IDependentComponent> producersToReplaceDependencies)
		{
			// The producer is added to the replace set only while the reference still points to
			// one.
			if (ProducerReference != null && ProducerReference.HasReference)
				producersToReplaceDependencies.Add(ProducerReference.Producer);
		}

		#region Updaters

		internal override void UpdateResult(CxxViewResult result, DataFunctionImpl function)
		{
			// Does nothing when the producer is gone; Settings is set first, and then the key and
			// pooled data are replaced through the Data setter.
			if (ProducerReference.Producer != null)
			{
				Settings = new InputParameterSettings(result.ResultProperties);
				Data = result.CloneUnderlyingView();
			}
		}

		/// <summary>
		/// Marks the producer's ancestor DataTable as refreshing and returns an undo action; that
		/// action clears the flag through a handle, and only if the table is still attached.
		/// </summary>
		internal override Action SetRefreshing()
		{
			if (ProducerReference.Producer == null)
				return () => { };

			var node = ProducerReference.Producer.Context.GetAncestor<DataTable>();
			node.Refreshing = true;
			var handle = new DocumentNodeHandle<DataTable>(node);

			return () =>
			{
				var n = handle.AttachedLiveNode;
				if (n != null)
					n.Refreshing = false;
			};
		}
		#endregion Updaters

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, producerReference);
			SerializeProperty(info, context, settings);
			SerializeProperty(info, context, producerKey);
		}

		private static Trigger GetDataReferenceTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ProducerKey);
		}

		private static DataPoolReference GetDataReference(DocumentNode node)
		{
			var mapping = (ConnectorInDbOutputMapping) node;
			// Looks up derived data by the current key under a fresh ColumnProducerContext with
			// the ConnectorInDb reference type.
			return mapping.Context.GetService<DataPool>().GetDerivedData(mapping, mapping.producerKey.Value, new ColumnProducerContext(), DataPoolReferenceType.ConnectorInDb);
		}

		/// <summary>
		/// Called from both constructors so the runtime property and the OutputChanged relay exist
		/// after creation and after loading; both use the same ProducerKey trigger.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> dataReference)
		{
			CreateRuntimeProperty(PrivatePropertyNames.DataReference, out dataReference, DataReferenceTrigger, DataReferenceCompute);
			CreateEventRelay(PropertyNames.OutputChanged, GetDataReferenceTrigger);
		}
	}
}
