using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// Abstract class to implement a transformation for an information link. Such a transformation causes data to be modified
	/// either before or after the main query is executed.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal abstract class InformationLinkTransformation : ISerializable
	{
		/// <summary>
		/// Gets the type of the transformation for this instance.
		/// </summary>
		public abstract TransformationType TransformationType { get; }

		/// <summary>
		/// Gets the display name for this type of transformation
		/// </summary>
		public abstract string TypeDisplayName { get; }

		/// <summary>
		/// Constructs a new instance of InformationLinkTransformation.
		/// </summary>
		protected InformationLinkTransformation()
		{
		}

		/// <summary>
		/// Returns a SOAP transformation represeting this object
		/// </summary>
		/// <returns>The created SOAP transformation</returns>
		public abstract Transformation Convert();

		/// <summary>
		/// Determines if any element needed by this transformation has been removed.
		/// </summary>
		/// <param name="ids"></param>
		/// <returns>True if any data element needed by the transformation is missing; False otherwise.</returns>
		public virtual bool IsNeededElementMissing(Set<Guid> ids)
		{
			// The base transformation uses no data elements, so it is never reported as missing
			// one; subclasses that do use elements override this.
			return false;
		}

		#region ISerializable members

		/// <summary>
		/// Constructs a new instance of InformationLinkTransformation for deserialization.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected InformationLinkTransformation(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The SerializationInfo to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		#endregion
	}
}
