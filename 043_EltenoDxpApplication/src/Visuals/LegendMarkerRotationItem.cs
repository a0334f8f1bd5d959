using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a marker rotation legend item in the legend.
	/// </summary>
	[PersistenceVersion(31, 0)]
	[PersistenceCompatibilityTypeAdded(31, 0)]
	[Serializable]
	[ApiVersion("7.10.0")]
	public sealed class LegendMarkerRotationItem : LegendAxisItem
	{
		/// <summary>
		/// Constructs a new LegendMarkerRotationItem.
		/// </summary>
		internal LegendMarkerRotationItem()
			: base(false)
		{
			// Marker rotation items start hidden and show an axis selector.
			this.ShowAxisSelector = true;
		}

		/// <summary>
		/// Title of this legend item.
		/// </summary>
		public override string Title
		{
			get { return Resources.DisplayName_MarkerRotation; }
		}

		#region Serialization

		LegendMarkerRotationItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion
	}
}
