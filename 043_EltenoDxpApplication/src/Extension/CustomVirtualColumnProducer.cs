using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Expert support: The base class for custom implementations of the <see cref="VirtualColumnProducer" />
	/// contract.
	/// </summary>
	[ApiExtendable]
	[ApiVersion("2.2.0")]
	[Serializable]
	[PersistenceVersion(4, 0)]
	public abstract class CustomVirtualColumnProducer : VirtualColumnProducer
	{
		/// <summary>
		/// Expert support: Constructor used by the custom virtual column producer implementation.
		/// Only the Elteno application itself needs to construct instances of this class.
		/// </summary>
		[ApiVersion("2.2.0")]
		protected CustomVirtualColumnProducer()
		{
		}

		/// <summary>
		/// Constructor used by the Elteno serialization framework to create instances from XML and JSON. Do not remove.
		/// </summary>
		/// <param name="info">The SerializationInfo containing the object to be deserialized</param>
		/// <param name="context">The serialization context</param>
		protected CustomVirtualColumnProducer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Serializes this object into an SerializationInfo instance.
		/// </summary>
		/// <param name="info">The SerializationInfo where this object will be deserialized into</param>
		/// <param name="context">The serialization context</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only base state is written. Subclasses must serialize their own fields and call this
			// method.
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Expert support: Represents mapping of input identifiers to columns in the virtual column producer.
		/// Coincides with the <see cref="VirtualColumnProducer.VirtualColumnInputIdentifiers" /> API
		/// </summary>
		[ApiExtendable]
		[ApiVersion("2.2.0")]
		public abstract class VirtualColumnInputIdentifiers : VirtualColumnProducer.VirtualColumnInputIdentifiers
		{
			/// <summary>
			/// Any subclass constructor chains here and throws, so the type can only serve for its
			/// static members.
			/// </summary>
			[ApiVersion("2.2.0")]
			protected VirtualColumnInputIdentifiers() => throw new InvalidOperationException("This class should never be instantiated.");
		}
	}
}
