using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The layers of a <see cref="MapChart"/> (the feature, picture and symbol layers of the map
	/// background), in drawing order.
	/// </summary>
	[Serializable]
	[PersistenceVersion(5, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class MapChartLayerCollection : DocumentNodeList<MapChartLayer>
	{
		internal MapChartLayerCollection()
		{
		}

		/// <summary>
		/// This constructor is used during deserialization.
		/// </summary>
		private MapChartLayerCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
