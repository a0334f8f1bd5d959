using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{

	/// <summary>
	/// Holds the details for the pie layer, the <see cref="MapChart">maps</see> version of the <see cref="Scatter"/> plot.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	public sealed class PieDetails : Details
	{
		[DoNotUseOutsideAssembly]
		internal PieDetails()
		{
		}

		/// <summary>
		/// Ratio of the pies. The ratio will be retrieved from the CustomExpression of the PieChartSectorRatioDetailItem.
		/// </summary>
		/// <value>Detail item for the ratio.</value>
		public NamedDetailItem Ratio
		{
			[ApiVersion("2.0")]
			get
			{
				// The string key must match the name registered for the detail item. When there is
				// no item of that name or type, the property returns null.
				NamedDetailItem item = GetDetailItem("Ratio") as NamedDetailItem;

				return item;
			}
		}

		/// <summary>
		/// Size of the pies. The size is used to determine the size of the arc.
		/// </summary>
		/// <value>Detail item for the size.</value>
		public NamedDetailItem SectorSize
		{
			[ApiVersion("2.0")]
			get
			{
				// This returns null when no item named "SectorSize" is a NamedDetailItem.
				NamedDetailItem item = GetDetailItem("SectorSize") as NamedDetailItem;
				return item;
			}
		}

		/// <summary>
		/// Detail item representing the color of the pie chart.
		/// </summary>
		/// <value>Detail item for the color.</value>
		public NamedDetailItem Color
		{
			[ApiVersion("2.0")]
			get
			{
				// This returns null when no item named "Color" is a NamedDetailItem.
				NamedDetailItem item = GetDetailItem("Color") as NamedDetailItem;
				return item;
			}
		}

		/// <summary>
		/// All detail items are stored by the Details base class, so this type adds no fields of
		/// its own.
		/// </summary>
		private PieDetails(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
 			// Nothing to deserialize here
		}
	}
}
