using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents polygon coloring created by the active marking.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(3, 0)]
	[Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChartDataLayer and Elteno.Dxp.Application.Visuals.Maps.FeatureLayerVisualization instead.")]
	public sealed class PolygonLayer : FeatureLayer
	{
		/// <summary>
		/// Contains property names for this <see cref="DocumentNode"/>.
		/// </summary>
		[ApiVersion("3.0.0")]
		public new abstract class PropertyNames : FeatureLayer.PropertyNames
		{
			/// <summary>
			/// Prevent inheritance from a non-api class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Name of the <see cref="BorderColor"/> property.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName BorderColor = CreatePropertyName("BorderColor");

			/// <summary>
			/// Name of the <see cref="BorderWidth"/> property.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName BorderWidth = CreatePropertyName("BorderWidth");
		}

		/// <summary>
		/// Both border settings are undoable document properties, serialized in the order written
		/// below.
		/// </summary>
		private readonly UndoableProperty<Color> borderColor;
		private readonly UndoableProperty<float> borderWidth;

		internal PolygonLayer()
		{
			// Defaults are a white border of width 1.0.
			CreateProperty<Color>(PropertyNames.BorderColor, out this.borderColor, Color.White);
			CreateProperty<float>(PropertyNames.BorderWidth, out this.borderWidth, 1.0f);
		}

		/// <summary>
		/// Gets and sets the border color of the polygon.
		/// </summary>
		/// <value>
		/// The border color of the polygon.
		/// </value>
		public Color BorderColor
		{
			[ApiVersion("3.0.0")]
			get
			{
				return this.borderColor.Value;
			}
			[ApiVersion("3.0.0")]
			set
			{
				this.borderColor.Value = value;
			}
		}

		/// <summary>
		/// Gets and sets the border width of the polygon.
		/// </summary>
		/// <value>
		/// The border width of the polygon.
		/// </value>
		public float BorderWidth
		{
			[ApiVersion("3.0.0")]
			get
			{
				return this.borderWidth.Value;
			}
			[ApiVersion("3.0.0")]
			set
			{
				// Border width is limited to 0 to 6, the same range as the point size.
				Robustness.ValidateArgumentRange("BorderWidth", 0, 6, value);
				this.borderWidth.Value = value;
			}
		}

		/// <summary>
		/// Properties are read in the same order GetObjectData writes them.
		/// </summary>
		internal PolygonLayer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.BorderColor, out this.borderColor);
			DeserializeProperty(info, context, PropertyNames.BorderWidth, out this.borderWidth);
		}

		/// <summary>
		/// Called when sending this object across the network by the remoting framework.
		/// </summary>
		/// <param name="info">The object containing all the serialized data.</param>
		/// <param name="context">The streaming context of the serializing conversation</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first, followed by border color and then border width.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.borderColor);
			SerializeProperty(info, context, this.borderWidth);
		}

		[DoNotUseOutsideAssembly]
		internal override Color DefaultColor
		{
			get
			{
				// Light grey is used as this layer's default fill color.
				return Color.FromArgb(235, 235, 235);
			}
		}
	}
}
