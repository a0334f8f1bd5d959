using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Filters
{

	/// <summary>
	/// Represents an ordered collection of <see cref="Filter"/> objects that are restoring the previous list of filters used by a visualization page
	/// after changing the context to a data canvas and are saved in an instance of <see cref="FilteringSchemeReference"/>. 
	/// </summary>
	[Serializable]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	[PersistenceVersion(33, 0)]
	internal sealed class AdditionalFilterCollection : DocumentNodeListBase<Filter>
	{
		/// <summary>
		/// Name constants for serializable properties of this class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNodeListBase<Filter>.PropertyNames
		{
			/// <exclude/>
			protected PropertyNames() { }			
		}

		/// <summary>
		/// Initializes a new instance of the AdditionalFilterCollection class.
		/// </summary>
		public AdditionalFilterCollection() { }

		// For serialization

		#region For Serialization - Required - DO NOT REMOVE - Keep Visible

		/// <summary>
		/// Creates a new instance of the <see cref="AdditionalFilterCollection"/> class using the specified state data.
		/// </summary>
		/// <param name="info"> The stream from which the object should be deserialized. </param>
		/// <param name="context"> The destination for this serialization. </param>
		public AdditionalFilterCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion
	}
}
