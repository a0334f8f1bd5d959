using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	///  Need to store information about which item that is labelled.
	///  
	///  Subclass of this will store item specific information like marker category ids, row indices or hierarchy key.
	/// </summary>
	[Serializable]
	[Immutable]
	[Elteno.Dxp.Framework.Persistence.NotPersisted]
	internal abstract class LabelledItemIdentifier : ISerializable
	{
		/// <summary>
		/// Allow subclasses to add additional properties to the serialized data.
		/// </summary>
		protected abstract void GetObjectData(SerializationInfo info, StreamingContext context);

		/// <summary>
		/// Constructor for internal use.
		/// </summary>
		protected LabelledItemIdentifier()
		{
		}

		/// <summary>
		/// Constructor for internal use when deserializing.
		/// 
		/// Subclasses should define a constructor with the same parameters for deserializing.
		/// </summary>
		protected LabelledItemIdentifier(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// Explicit implementation forwards to the protected abstract method so every subclass must
		/// supply its own serialized values.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info, context);
		}
	}
}
