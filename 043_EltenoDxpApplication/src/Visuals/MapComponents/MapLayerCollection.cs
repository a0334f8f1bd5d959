using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// A collection general pourpose document node collection
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]
	internal class MapLayerCollection : DocumentNodeList<MapLayer>
	{
		/// <summary>
		/// Empty list of map layers.
		/// </summary>
		internal MapLayerCollection() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentNodeList{T}"/> class using the specified
		/// serialization data.
		/// </summary>
		/// <param name="info">The serialization data.</param>
		/// <param name="context">The streaming context.</param>
		internal MapLayerCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Retrieves data from the document node.
		/// </summary>
		/// <param name="info">The serialization info object.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// No fields of its own are added, so it only defers to the base.
			base.GetObjectData(info, context);
		}
	}
}
