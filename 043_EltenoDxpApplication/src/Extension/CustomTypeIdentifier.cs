using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Object that identifies a particular type/supplier of custom implementations.
	/// This is used by the client to link a Elteno supplied interface description
	/// to a particular custom implementation.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[Serializable]
	[ApiVersion("2.0")]
	public sealed class CustomTypeIdentifier : TypeIdentifier
	{
		/// <summary>
		/// Creates a TypeIdentifier.
		/// </summary>
		/// <param name="name">A name for the type</param>
		/// <param name="displayName">A display name for the type</param>
		/// <param name="description">A description of the type</param>
		[DoNotUseOutsideAssembly]
		internal CustomTypeIdentifier(string name, string displayName, string description)
			: base(name, displayName, description) { }

		/// <summary>
		/// Deserialization constructor. It is private because the class is sealed, and the runtime
		/// finds it by reflection, so it must not be removed even though nothing calls it directly.
		/// </summary>
		private CustomTypeIdentifier(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
