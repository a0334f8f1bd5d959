using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents the pie layer, which is the <see cref="MapChart">maps</see> version of the <see cref="Scatter"/> plot.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	[Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChartDataLayer and Elteno.Dxp.Application.Visuals.Maps.MarkerLayerVisualization instead.")]
	public sealed class PieLayer : SymbolLayer
	{
		internal PieLayer()
		{
		}

		/// <summary>
		/// Provides access to the details of the pie layer.
		/// The details property leads the user to the set of details connected to the pie layer.
		/// The pie layer uses ColorAxis details items and the SectorSizeAxis detail item, and a custom Ratio DetailItem.
		/// </summary>
		[ApiVersion("2.0")]
		public new PieDetails Details
		{
			[ApiVersion("2.0")]
			get
			{
				// The layer stores no state of its own. Details, axes and visual attributes all
				// come from the pie marker of the owning map chart's scatter layer.
				return MapChart.ScatterLayer.PieMarker.Details;
			}
		}

		/// <summary>
		/// The name of the marker. The name of a pie chart in a map chart is PieLayer.
		/// </summary>
		/// <returns>The string and character type name of the pie chart.</returns>
		[ApiVersion("2.0")]
		public override string Name
		{
			[ApiVersion("2.0")]
			get { return "PieLayer"; }
		}

		/// <summary>
		/// The ColorAxis.
		/// </summary>
		[ApiVersion("2.0")]
		public ColorAxis ColorAxis
		{
			[ApiVersion("2.0")]
			get { return MapChart.ScatterLayer.PieMarker.ColorAxis; }
		}

		/// <summary>
		/// The SectorSizeAxis.
		/// </summary>
		[ApiVersion("2.0")]
		public SectorSizeAxis SectorSizeAxis
		{
			[ApiVersion("2.0")]
			get { return MapChart.ScatterLayer.PieMarker.SectorSizeAxis; }
		}

		/// <summary>
		/// Represents the visual look of the pie chart
		/// </summary>
		public PieChartVisualAttributes VisualAttributes
		{
			[ApiVersion("2.1.0")]
			get
			{
				return MapChart.ScatterLayer.PieMarker.VisualAttributes;
			}
		}

		#region Serialization

		/// <summary>
		/// There is nothing to restore here, because all the state lives on the PieMarker and is
		/// saved there.
		/// </summary>
		private PieLayer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">
		/// The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.
		/// </param>
		/// <param name="context">
		/// The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.
		/// </param>
		/// <exception cref="T:System.Security.SecurityException">
		/// The caller does not have the required permission.
		/// </exception>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the base class state is written, which matches the empty deserializing
			// constructor.
			base.GetObjectData(info, context);
		}

		#endregion


	}
}
