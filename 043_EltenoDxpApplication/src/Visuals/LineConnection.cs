using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a line connection in a line chart.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A line connection is produced by the line chart, when the Detail axis is specified. The line connection determines how the markers
	/// are connected in the chart, if it should be displayed with arrows and what ordering the markers should be connected in.
	/// </para>
	/// <para>
	/// Some of the properties on this class correspond to user interface elements in Elteno. For instance, the
	/// <see cref="ShowArrows"/> property is exposed in the user interface by the action control type Checkbox, and
	/// the properties <see cref="ConnectionAxis"/> and <see cref="OrderAxis"/> are exposed by the action control type Axis Selector.
	/// </para>
	/// <para>
	/// When dealing with instances of this class in .NET, keep in mind that text shown in the user interface (like
	/// "Line", in the context of Elteno) is not always the same as names used in .NET. Use Intellisense to discover
	/// the right names.
	/// </para>
	/// </remarks>
	/// <since>2.0</since>
	[Serializable]
	[PersistenceVersion(8, 0)]
	public class LineConnection : DocumentNode
	{
		/// <summary>
		/// Base class for LineConnection property names.
		/// </summary>
		/// <since>2.0</since>
		#region PropertyNames class
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Property name for whether arrows should be shown.
			/// </summary>
			/// <since>2.0</since>
			public static readonly PropertyName ShowArrows = CreatePropertyName("ShowArrows");

			/// <summary>
			/// Property name for the color of the line.
			/// </summary>
			/// <since>3.3.0</since>
			public static readonly PropertyName Color = CreatePropertyName("Color");

			/// <summary>
			/// Property name for the width of the line.
			/// </summary>
			/// <since>3.3.0</since>
			public static readonly PropertyName Width = CreatePropertyName("Width");

			/// <summary>
			/// Property name for whether marker colors should be used.
			/// </summary>
			/// <since>3.3.0</since>
			public static readonly PropertyName UseMarkerColor = CreatePropertyName("UseMarkerColor");

			/// <summary>
			/// Property name for whether the lines should be drawn below the markers.
			/// </summary>
			/// <since>3.3.0</since>
			public static readonly PropertyName IsBackground = CreatePropertyName("IsBackground");
		}

		/// <summary>
		/// These names are private because the axes and legend item are exposed only through typed
		/// getters; the string values are persistence keys and must not change.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The key "Line" does not match the field name; renaming it would break reading
			/// documents saved earlier.
			/// </summary>
			public static readonly PropertyName ConnectByAxis = CreatePropertyName("Line");

			public static readonly PropertyName OrderByAxis = CreatePropertyName("Order");

			public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
		}
		#endregion

		private readonly CategoricalAxis connectByAxis;
		private readonly ContinuousAxis orderByAxis;

		private readonly LegendLineConnectionItem legendItem;
		private readonly UndoableProperty<bool> showArrows;
		private readonly UndoableProperty<Color> color;
		private readonly UndoableProperty<bool> useMarkerColor;
		private readonly UndoableProperty<float> width;
		private readonly UndoableProperty<bool> isBackground;

		#region CONSTRUCTORS

		internal LineConnection()
		{
			// The axes and legend item are read-only properties: the instances are fixed for the
			// node's lifetime and only their contents change.
			CreateReadOnlyProperty(PrivatePropertyNames.ConnectByAxis, new CategoricalAxis("Line"), out connectByAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.OrderByAxis, new ContinuousAxis("Order"), out orderByAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendLineConnectionItem(false), out legendItem);
			CreateProperty(PropertyNames.ShowArrows, out showArrows, false);
			// These defaults (black, width 1, marker colour off, drawn on top) must match those in
			// the deserializing constructor's pre-version-8 branch, or old and new documents would
			// look different.
			CreateProperty(PropertyNames.Color, out color, Color.Black);
			CreateProperty(PropertyNames.UseMarkerColor, out useMarkerColor, false);
			CreateProperty(PropertyNames.Width, out width, 1f);
			CreateProperty(PropertyNames.IsBackground, out isBackground, false);
			// The legend item is initialised after every property exists, since it is given the
			// whole connection.
			InitLegendItem();
		}

		private void InitLegendItem()
		{
			legendItem.Init(this);
		}
		#endregion // CONSTRUCTORS

		/// <summary>
		/// Gets the axis describing what to split lines on.
		/// </summary>
		/// <remarks>
		/// <para>
		/// For each different value on the <see cref="ConnectionAxis"/>, one line is created; thus, if i.e. the <see cref="ConnectionAxis"/>
		/// is bound to a column with the values "A" and "B", two lines are created, one for "A" and one for "B".
		/// </para>
		/// <para>
		/// In Elteno, this property is represented by the action control type "Axis Selector", with the label "Line".
		/// </para>
		/// </remarks>
		/// <since>2.0</since>
		public CategoricalAxisBase ConnectionAxis
		{
			get { return connectByAxis; }
		}

		/// <summary>
		/// Gets the axis describing what to sort lines on.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This axis describes how to order the lines in the chart. 
		/// </para>
		/// <para>
		/// In Elteno, this property is represented by the action control type "Axis Selector", with the label "Order".
		/// </para>
		/// </remarks>
		/// <since>2.0</since>
		public ContinuousAxisBase OrderAxis
		{
			get { return orderByAxis; }
		}

		/// <summary>
		/// Gets the legend item for this line connection. This item is always of type <see cref="LegendLineConnectionItem"/>.
		/// </summary>
		/// <since>2.0</since>
		public LegendLineConnectionItem LegendItem
		{
			get { return legendItem; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show arrows for this line connection.
		/// </summary>
		/// <remarks>
		/// <para>
		/// In Elteno, this property is represented by the action control type "Checkbox", with the label "Show arrows".
		/// </para>
		/// </remarks>
		/// <since>2.0</since>
		public bool ShowArrows
		{
			get { return showArrows.Value; }
			set { showArrows.Value = value; }
		}

		/// <summary>
		/// Gets or sets the color of the line.
		/// </summary>
		/// <since>3.3.0</since>
		public Color Color
		{
			get { return color.Value; }
			set { color.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the color for the line should match the color for the markers
		/// on each side of it.
		/// </summary>
		/// <since>3.3.0</since>
		public bool UseMarkerColor
		{
			get { return useMarkerColor.Value; }
			set { useMarkerColor.Value = value; }
		}

		/// <summary>
		/// Gets or sets the width of the line.
		/// </summary>
		/// <since>3.3.0</since>
		public float Width
		{
			get { return width.Value; }
			set
			{
				// The accepted range is 1 to 10 inclusive; values outside it throw, so the default
				// of 1 and the auto-configured 2 both pass.
				Robustness.ValidateArgumentRange("Width", 1, 10, value);
				width.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the line is in the background and renders below the lines of overlapping lines.
		/// </summary>
		/// <since>3.3.0</since>
		public bool IsBackground
		{
			get { return isBackground.Value; }
			set { isBackground.Value = value; }
		}

		/// <summary>
		/// Automatically configures the line connection with characteristics that Elteno deems to provide for a nice visualization.
		/// </summary>
		/// <remarks>
		/// The configuration is as follows:
		/// <list>
		/// <item><description>Width: 2</description></item>
		/// <item><description>Use marker color: true</description></item>
		/// <item><description>Whether line should be placed below the marker: true</description></item>
		/// </list>
		/// </remarks>
		/// <since>3.3.0</since>
		internal void AutoConfigure()
		{
			UseMarkerColor = true;
			// Width is set through the property, so it goes through the range check.
			Width = 2.0f;
			IsBackground = true;
		}

		#region SERIALIZATION

		/// <summary>
		/// Deserializes the object.
		/// </summary>
		/// <param name="info">Contains all the necessary information for the serialization.</param>
		/// <param name="context">The destination of the serialization.</param>
		/// <since>2.0</since>
		protected LineConnection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ConnectByAxis, out connectByAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.OrderByAxis, out orderByAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			DeserializeProperty(info, context, PropertyNames.ShowArrows, out showArrows);
			// Colour, marker colour, width and background were first persisted at version 8; older
			// streams lack them, so they are created with the constructor's defaults instead.
			if (GetPersistedVersion(info, context, typeof(LineConnection)).MajorVersion >= 8)
			{
				DeserializeProperty(info, context, PropertyNames.Color, out color);
				DeserializeProperty(info, context, PropertyNames.UseMarkerColor, out useMarkerColor);
				DeserializeProperty(info, context, PropertyNames.Width, out width);
				DeserializeProperty(info, context, PropertyNames.IsBackground, out isBackground);
			}
			else
			{
				CreateProperty(PropertyNames.Color, out color, Color.Black);
				CreateProperty(PropertyNames.UseMarkerColor, out useMarkerColor, false);
				CreateProperty(PropertyNames.Width, out width, 1f);
				CreateProperty(PropertyNames.IsBackground, out isBackground, false);
			}
			// Called from both constructors, because the legend item is deserialized without its
			// link back to this connection.
			InitLegendItem();
		}

		/// <summary>
		/// Serializes the object.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Every property is written, including the version-8 ones, so a saved document always
			// reads back through the version-8 branch.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ConnectByAxis, connectByAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.OrderByAxis, orderByAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
			SerializeProperty(info, context, showArrows);
			SerializeProperty(info, context, color);
			SerializeProperty(info, context, useMarkerColor);
			SerializeProperty(info, context, width);
			SerializeProperty(info, context, isBackground);
		}
		#endregion // SERIALIZATION

	}
}
