using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents details on a line chart.
	/// </summary>
	/// <since>2.0</since>
	[Serializable()]
	[PersistenceVersion(2, 0)]
	public sealed class LineChartDetails : Details
	{
		#region CONSTRUCTORS

		[DoNotUseOutsideAssembly]
		internal LineChartDetails() : base()
		{
		}

		#region Serialization
		/// <summary>
		/// Reads a serialized LineChartDetails object.
		/// </summary>
		/// <param name="info">The place to retrieve serialized data from.</param>
		/// <param name="context">The destination.</param>
		/// <since>2.0</since>
		private LineChartDetails(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion // Serialization
		#endregion // CONSTRUCTORS

		#region PROPERTIES

		/// <summary>
		/// Gets the x axis.
		/// </summary>
		/// <since>2.0</since>
		public NamedDetailItem X
		{
			get
			{
				// The cast uses "as", so this returns null rather than throwing if the "X" item is
				// absent or is not a NamedDetailItem; callers must check for null.
				return GetDetailItem("X") as NamedDetailItem;
			}
		}

		/// <summary>
		/// Gets the y axis.
		/// </summary>
		/// <since>2.0</since>
		public NamedDetailItem Y
		{
			get
			{
				return GetDetailItem("Y") as NamedDetailItem;
			}
		}

		/// <summary>
		/// Gets the color axis.
		/// </summary>
		/// <since>2.0</since>
		public NamedDetailItem Color
		{
			get
			{
				return GetDetailItem("Color") as NamedDetailItem;
			}
		}

		/// <summary>
		/// Gets the Detail axis.
		/// </summary>
		/// <since>2.0</since>
		public NamedDetailItem Line
		{
			get
			{
				// The key is "Line" although the summary calls it the Detail axis; the persisted
				// key must stay "Line" so existing documents still resolve it.
				return GetDetailItem("Line") as NamedDetailItem;
			}
		}

		#endregion // PROPERTIES
	}
}
