using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.NameMappers
{
	/// <summary>
	/// A mapper reference that can be used in a <see cref="MapperReference"/> to refer to an column producer for connector in-db data on demand.
	/// </summary>
	[Serializable]
	[PersistenceVersion(13)]
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class ConnectorInDbColumnProducerReference : MapperReference
	{
		private readonly UndoableCrossReferenceProperty<ConnectorInDbDataOnDemandColumnProducer> producer;

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="producer">the reference.</param>
		public ConnectorInDbColumnProducerReference(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			// The producer is held in an undoable cross reference, so setting it through Producer
			// can be undone.
			CreateProperty(PropertyNames.Reference, out this.producer, producer);
		}

		private ConnectorInDbColumnProducerReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Only the reference is restored here; this class sets up no event relays, so none
			// need rebuilding after load.
			DeserializeProperty(info, context, PropertyNames.Reference, out producer);
		}

		/// <summary>
		/// Property: the reference.
		/// </summary>
		public ConnectorInDbDataOnDemandColumnProducer Producer
		{
			get
			{
				return producer.Value;
			}
			set
			{
				producer.Value = value;
			}
		}

		/// <summary>
		/// See <see cref="MapperReference.HasReference"/> for info.
		/// </summary>
		public override bool HasReference
		{
			get
			{
				// Only a null check; the producer is not asked whether it is still usable.
				return Producer != null;
			}
		}

		/// <summary>
		/// See <see cref="MapperReference.Identifier"/> for info.
		/// </summary>
		public override string Identifier
		{
			get
			{
				// Callers must check the reference type before asking for an identifier, because
				// this type always throws here.
				throw ExceptionHelper.InvalidOperation("Identifier is not supported for connector in-db data on demand column producer references.");
			}
		}

		/// <summary>
		/// See <see cref="MapperReference.ComputeHashValue()"/> for info.
		/// </summary>
		public override HashValue ComputeHashValue()
		{
			// Always throws, so hash-based caching or comparison can't be used with this reference
			// type.
			throw ExceptionHelper.InvalidOperation("ComputeHashValue is not supported for connector in-db data on demand column producer references.");
		}

		/// <summary>
		/// Called when serializing the node.
		/// </summary>
		/// <param name="info">the serialization info.</param>
		/// <param name="context">the streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Must stay after the base call so the order of the saved data matches the order the
			// deserialization constructor reads it.
			SerializeProperty(info, context, producer);
		}

		/// <summary>
		/// Provides names of properties available in instances of <see cref="ConnectorInDbColumnProducerReference"/>.
		/// </summary>
		public new abstract class PropertyNames : MapperReference.PropertyNames
		{
			/// <summary>
			/// Don't instantiate these.
			/// </summary>
			protected PropertyNames()
			{
			}
		}
	}
}
