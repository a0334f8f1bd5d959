using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.NameMappers
{
	/// <summary>
	/// A mapper reference that can be used in a <see cref="MapperReference"/> to refer to an external producer.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6)]
	internal sealed class ExternalProducerReference : MapperReference
	{
		private readonly UndoableCrossReferenceProperty<ExternalColumnProducer> producer;

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="producer">the reference.</param>
		public ExternalProducerReference(ExternalColumnProducer producer)
		{
			// No event relays are created, so changes inside the producer are not passed on
			// through this reference.
			CreateProperty(PropertyNames.Reference, out this.producer, producer);
		}

		private ExternalProducerReference(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Reference, out producer);
		}

		/// <summary>
		/// Property: the reference.
		/// </summary>
		public ExternalColumnProducer Producer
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
				// Reports only that a producer is set, not whether it is still in use.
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
				// Always throws; callers must not ask for the identifier of this reference type.
				throw ExceptionHelper.InvalidOperation("Identifier is not supported for external producer references.");
			}
		}

		/// <summary>
		/// See <see cref="MapperReference.ComputeHashValue()"/> for info.
		/// </summary>
		public override HashValue ComputeHashValue()
		{
			// Always throws; this reference type can't take part in hash-based comparison.
			throw ExceptionHelper.InvalidOperation("ComputeHashValue is not supported for external producer references.");
		}

		/// <summary>
		/// Called when serializing the node.
		/// </summary>
		/// <param name="info">the serialization info.</param>
		/// <param name="context">the streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Written after the base data to match the order of the deserialization constructor.
			SerializeProperty(info, context, producer);
		}

		/// <summary>
		/// Provides names of properties available in instances of <see cref="ExternalProducerReference"/>.
		/// </summary>
		public new abstract class PropertyNames : Columns.MapperReference.PropertyNames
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
