using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents the axis (sometimes rendered as compass style rose axis) on a map chart describing the clockwise or
	/// counterclockwise rotation of a marker on the map chart. Several <see cref="MarkerRotationAxis"/> can exist in the same map chart.
	/// </summary>
	[ApiVersion("7.10.0")]
	[PersistenceVersion(31, 0)]
	[PersistenceCompatibilityTypeAdded(31, 0)]
	[Serializable]
	public sealed class MarkerRotationAxis : Axis
	{
		/// <summary>
		/// Contains the property names.
		/// </summary>
		[ApiVersion("7.10.0")]
		public new abstract class PropertyNames : Axis.PropertyNames
		{
			/// <summary>
			/// Instantiates a new instance of the PropertyNames class.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// The name of the property for rotating clockwise.
			/// </summary>
			[ApiVersion("7.10.0")]
			public static readonly PropertyName RotateClockwise = CreatePropertyName("RotateClockwise");
		}

		/// <summary>
		/// Property names held here are persisted but are not part of the public PropertyNames API.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Instantiates a new instance of the PrivatePropertyNames class.
			/// </summary>
			protected PrivatePropertyNames() { }

			/// <summary>
			/// These strings are serialization keys. Renaming them breaks loading of documents
			/// saved with persistence version 31.
			/// </summary>
			public static readonly PropertyName ContinuousMarkerRotationAxis = CreatePropertyName("ContinuousMarkerRotationAxis");
			public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
		}

		/// <summary>
		/// A private subclass gives the continuous axis its own persisted type, tied to this axis's
		/// persistence version.
		/// </summary>
		[Serializable]
		[PersistenceVersion(31, 0)]
		[PersistenceCompatibilityTypeAdded(31, 0)]
		private sealed class MarkerRotationAxisContinuous : Axis.ContinuousAxis
		{
			[Protected]
			internal MarkerRotationAxisContinuous(AxisConfiguration configuration)
				: base(configuration)
			{
			}

			private MarkerRotationAxisContinuous(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}

		private readonly  MarkerRotationAxisContinuous continuousAxis;
		private readonly LegendMarkerRotationItem legendItem;
		private readonly UndoableProperty<bool> rotateClockwise;

		/// <summary>
		/// Defaults to a numeric-only single axis, because rotation is mapped from one continuous
		/// numeric value.
		/// </summary>
		internal MarkerRotationAxis(string name)
			: this(name, AxisConfiguration.NumericOnlySingleAxis())
		{
		}

		internal MarkerRotationAxis(string name, AxisConfiguration configuration):
			base(name, configuration)
		{
			// Read-only properties fix the continuous axis and legend item for the lifetime of the
			// axis. Only RotateClockwise can change, and as an undoable property.
			CreateReadOnlyProperty(PrivatePropertyNames.ContinuousMarkerRotationAxis, new MarkerRotationAxisContinuous(configuration), out continuousAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendMarkerRotationItem(), out legendItem);
			
			// Clockwise rotation is the default for new axes.
			CreateProperty(PropertyNames.RotateClockwise, out rotateClockwise, true);
		}

		private MarkerRotationAxis(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The order and keys must mirror GetObjectData. Each field is read back under the same
			// property name it was written with.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousMarkerRotationAxis, out continuousAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			
			DeserializeProperty(info, context, PropertyNames.RotateClockwise, out rotateClockwise);
		}

		/// <summary>
		/// The legend item representing the MarkerRotationAxis in the map chart visualization. Only relevant when the 
		/// axis is set to be rendered in the shape axis role.
		/// </summary>
		public LegendMarkerRotationItem LegendItem
		{
			[ApiVersion("7.10.0")]
			get { return legendItem;}
		}

		/// <summary>
		/// True if the marker attached to the axis should orient itself clockwise when attached to the axis. Notice that this
		/// only affects the markers attached to the axis and does not affect the orientation of the axis itself.
		/// Note that the rotation depends on the orientation of the map chart. If the orientation
		/// is set to flip x or flip y, the rotation action will change.
		/// </summary>
		public bool RotateClockwise
		{
			[ApiVersion("7.10.0")]
			get { return rotateClockwise.Value; }
			[ApiVersion("7.10.0")]
			set { rotateClockwise.Value = value; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The base data is written first, then the fields under the same names the
			// deserialization constructor reads.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousMarkerRotationAxis, continuousAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);

			SerializeProperty(info, context, rotateClockwise);
		}

		internal override ICategoricalAxis GetCategoricalAxis()
		{
			// This axis has only a continuous part, so it never gives a categorical axis. Callers
			// must handle null.
			return null;
		}

		internal override IContinuousAxis GetContinuousAxis()
		{
			return continuousAxis;
		}
	}
}
