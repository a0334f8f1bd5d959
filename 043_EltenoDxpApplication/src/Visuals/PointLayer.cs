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
	/// Represents point coloring created by the active marking.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(3, 0)]
	[Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChartDataLayer and Elteno.Dxp.Application.Visuals.Maps.FeatureLayerVisualization instead.")]
	public sealed class PointLayer : FeatureLayer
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
			/// Name of the <see cref="PointSize"/> property.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName PointSize = CreatePropertyName("PointSize");
		}

		/// <summary>
		/// Stored as an undoable document property rather than a plain field, so changes take part
		/// in undo and serialization.
		/// </summary>
		private readonly UndoableProperty<float> pointSize;

		internal PointLayer()
		{
			// Default point size is 1.0, inside the range the setter accepts.
			CreateProperty<float>(PropertyNames.PointSize, out this.pointSize, 1.0f);
		}

		/// <summary>
		/// Gets or sets the size of the points.
		/// </summary>
		/// <value>
		/// The size of the points.
		/// </value>
		public float PointSize
		{
			[ApiVersion("3.0.0")]
			get
			{
				return this.pointSize.Value;
			}
			[ApiVersion("3.0.0")]
			set
			{
				// Values outside 0 to 6 are rejected here, before the stored property changes.
				Robustness.ValidateArgumentRange("PointSize", 0, 6, value);
				this.pointSize.Value = value;
			}
		}

		/// <summary>
		/// Deserialization constructor; it must read the same property the matching GetObjectData
		/// writes.
		/// </summary>
		private PointLayer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.PointSize, out this.pointSize);
		}

		/// <summary>
		/// Called when sending this object across the network by the remoting framework.
		/// </summary>
		/// <param name="info">The object containing all the serialized data.</param>
		/// <param name="context">The streaming context of the serializing conversation</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first, then this layer's own property.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.pointSize);
		}

		[DoNotUseOutsideAssembly]
		internal override Color DefaultColor
		{
			get
			{
				// Mid grey is used as this layer's default color.
				return Color.FromArgb(127, 127, 127);
			}
		}
	}
}
