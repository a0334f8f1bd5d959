using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	//
	// Summary:
	//     Defines FeatureLayerVisualizationDetails.
	[Serializable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class FeatureLayerVisualizationDetails : Details
	{
		//
		// Summary:
		//     Gets a NamedDetailItem for the color column
		public NamedDetailItem Color
		{
			[ApiVersion("6.5.0")]
			get
			{
				// Returns null if no item named "Color" exists or the item there is not a
				// NamedDetailItem; the "as" cast never throws.
				return GetDetailItem("Color") as NamedDetailItem;
			}
		}

		//
		// Summary:
		//     Gets a NamedDetailItem for the geometry column
		public NamedDetailItem Geometry
		{
			[ApiVersion("6.5.0")]
			get
			{
				// Same lookup as Color, keyed by "Geometry"; callers must handle a null result.
				return GetDetailItem("Geometry") as NamedDetailItem;
			}
		}

		/// <summary>
		/// Instances are created only inside this assembly; outside code reaches them through the
		/// visualization.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal FeatureLayerVisualizationDetails()
		{
		}

		//
		// Summary:
		//     Called during deserialization.
		//
		// Parameters:
		//   info:
		//     The SerializationInfo object.
		//
		//   context:
		//     The StreamingContext context.
		private FeatureLayerVisualizationDetails(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
