#pragma warning disable 1591
namespace Elteno.Dxp.Data.Columns
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.NameMappers;
	using Elteno.Dxp.Framework.ApplicationModel;


	/// <summary>
	/// The persistence version and the added-type marker both name 56.0, so documents saved by
	/// builds older than 56.0 cannot contain this type.
	/// </summary>
	[Serializable]
	[PersistenceVersionAttribute(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class SignableSelectionMapperReference : global::Elteno.Dxp.Data.NameMappers.SignableMapperReference
	{
		/// <summary>
		/// All state is kept by the base reference; this type only adds a distinct persisted type
		/// for the selection mapper.
		/// </summary>
		public SignableSelectionMapperReference(SignableCrossReferenceProperty property) : base(property)
		{
		}
		/// <summary>
		/// You should not use this constructor directly.
		/// It need to be public because of the custom serialization mechanism.
		/// </summary>
		public SignableSelectionMapperReference(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
#pragma warning restore 1591
