using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a line layer in a map chart in the Elteno client.
	/// </summary>
	/// <since>2.0</since>
	[Serializable()]
	[PersistenceVersion(3, 0)]
	[Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChartDataLayer and Elteno.Dxp.Application.Visuals.Maps.FeatureLayerVisualization instead.")]
	public sealed class LineLayer : FeatureLayer
	{
		/// <summary>
		/// Base class for names of properties on a line-based feature layer.
		/// </summary>
		/// <since>3.0.0</since>
		#region PropertyNames class
		public abstract new class PropertyNames : FeatureLayer.PropertyNames
		{
			/// <summary>
			/// Property name for width of this layer (in pixels).
			/// </summary>
			/// <since>3.0.0</since>
			public static readonly PropertyName LineWidth = CreatePropertyName("LineWidth");
		}
		#endregion

		/// <summary>
		/// Width in pixels; defaults to 1.0 and is limited to 0 to 6 by the setter.
		/// </summary>
		private readonly UndoableProperty<float> lineWidth;

		#region CONSTRUCTORS

		internal LineLayer() : base()
		{
			CreateProperty(PropertyNames.LineWidth, out lineWidth, 1.0f);
		}
		#endregion // CONSTRUCTORS

		#region PROPERTIES

		[DoNotUseOutsideAssembly]
		internal override Color DefaultColor
		{
			// A mid grey is the default colour for line layers.
			get { return Color.FromArgb(127, 127, 127); }
		}

		/// <summary>
		/// Gets or sets the width of the line.
		/// </summary>
		/// <since>3.0.0</since>
		public float LineWidth
		{
			get { return lineWidth.Value; }
			set
			{
				// The range is 0 to 6 inclusive, so a width of 0 is accepted, unlike
				// LineConnection.Width, which requires at least 1.
				Robustness.ValidateArgumentRange("LineWidth", 0.0, 6.0, value);
				lineWidth.Value = value;
			}
		}

		#endregion // PROPERTIES

		#region METHODS AND STATIC METHODS

		#region Serialization

		/// <summary>
		/// Deserializes the object.
		/// </summary>
		/// <param name="info">Contains all the necessary information for the serialization.</param>
		/// <param name="context">The destination of the serialization.</param>
		/// <since>2.0</since>
		private LineLayer(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The width is read unconditionally, so every persisted version of this layer must
			// contain it.
			DeserializeProperty(info, context, PropertyNames.LineWidth, out lineWidth);
		}

		/// <summary>
		/// Serializes the object.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, lineWidth);
		}
		#endregion // Serialization

		#endregion // METHODS
	}
}
