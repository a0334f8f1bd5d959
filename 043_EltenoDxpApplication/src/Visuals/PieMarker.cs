using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A maps marker that renders a pie chart. The marker can be configured to instead render as a scatter chart by setting <see cref="Enabled"/> to false.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 1)]
	[Serializable]
	public sealed class PieMarker : DocumentNode
	{
		#region Member variables
		private readonly UndoableProperty<bool> enabled;

		private readonly ColorAxis colorAxis;
		private readonly SectorSizeAxis sectorSizeAxis;
		private readonly PieChartVisualAttributes visualAttributes;
		private PieDetails details;

		[NonSerialized]
		private readonly DesignPatternViolationProperty<PieChartSectorInformation> currentSector = new DesignPatternViolationProperty<PieChartSectorInformation>();
		#endregion

		[DoNotUseOutsideAssembly]
		internal PieMarker()
		{
			// The marker starts disabled, so a new marker renders as a scatter chart until Enabled
			// is set to true.
			CreateProperty(PropertyNames.Enabled, out enabled, false);
			CreateReadOnlyProperty(
				PrivatePropertyNames.Color,
				new ColorAxis("Color", AxisConfiguration.CategoricalAxis(CategoryMode.ShowFiltered)),
				out colorAxis);

			CreateReadOnlyProperty(
				PrivatePropertyNames.SectorSize,
				new SectorSizeAxis("SectorSize"),
				out sectorSizeAxis);

			CreateReadOnlyProperty(
				PrivatePropertyNames.VisualAttributes,
				new PieChartVisualAttributes(),
				out visualAttributes);

			CreateReadOnlyProperty(
				PrivatePropertyNames.Details,
				new PieDetails(),
				out details);

			// The details are populated only in this constructor. Loaded documents bring their own
			// items through deserialization, so these items are not added twice.
			details.Items.AddNamedItem(new PieChartSectorRatioDetailItem());
			// The axis detail items wrap the same axis instances that are held in the fields, so a
			// change made through either path is seen by both.
			details.Items.AddNamedItem(new AxisDetailItem(sectorSizeAxis));
			details.Items.AddNamedItem(new AxisDetailItem(colorAxis));
		}

		#region Properties

		internal ColorAxis ColorAxis
		{
			get { return colorAxis; }
		}

		/// <summary>
		/// Returns the sector size axis for the pie chart.
		/// </summary>
		public SectorSizeAxis SectorSizeAxis
		{
			[ApiVersion("2.0")]
			get { return sectorSizeAxis; }
		}

		/// <summary>
		/// Gets/sets settings controlling the visual appearance of the pie chart.
		/// </summary>
		public PieChartVisualAttributes VisualAttributes
		{
			[ApiVersion("2.0")]
			get { return visualAttributes; }
		}

		/// <summary>
		/// Is the pie chart enabled? False, if the marker renders as a scatter chart.
		/// </summary>
		internal bool Enabled
		{
			get { return enabled.Value; }
			set { enabled.Value = value; }
		}
		#endregion

		/// <summary>
		/// Gives access to information about the detail items that are connected to the pie marker.
		/// </summary>
		public PieDetails Details
		{
			[ApiVersion("2.0")]
			get { return details; }
		}

		#region Current sector information
		internal PieChartSectorInformation CurrentSector
		{
			get
			{
				// The value is stored per node instance rather than in a field, so it is not part
				// of the undo history or of serialization.
				return currentSector.GetValue(this);
			}
			set
			{
				currentSector.SetValue(this, value);
			}
		}

		#endregion

		/// <summary>
		/// Creates data attributes for the current data point.
		/// </summary>
		/// <param name="ctx">Rendering context</param>
		/// <param name="x">x-position of pie chart center</param>
		/// <param name="y">y-position of pie chart center</param>
		/// <param name="size">side of square bounding box of pie chart</param>
		/// <param name="panel">Rendering panel</param>
		/// <returns>PieChartDataAttributes created for this pie chart</returns>
		internal PieChartDataAttributes CreatePieChartDataAttributes(RenderContext ctx, float x, float y, float size, Plot2dPanel panel)
		{
			// The pie is centred on (x, y); for example, x = 50, y = 40 and size = 20 give the
			// square from (40, 30) to (60, 50).
			RectangleF pieBounds = new RectangleF(x - size / 2, y - size / 2, size, size);
			// Create panel based on current outer bounds but with pie bounding box as inner bounds
			var pieChartDataPanel = new Plot2dPanel(new DrawArea(panel.OuterBounds, pieBounds), panel.ViewContext);
			return new PieChartDataAttributes
			{
				RenderContext = ctx,
				Panel = pieChartDataPanel,
				Plot = Context.GetAncestor<Visualization>(),
				ColorAxis = ColorAxis,
				SectorSizeAxis = SectorSizeAxis,
				CurrentSector = CurrentSector,
				Details = Details
			};
		}

		/// <summary>
		/// PropertyName container for pie marker. Contains names of properties that can be used with get/set property methods on <see cref="PieMarker">PieMarker</see> and its sub-nodes.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			// These property names are for internal code. In general, create new properties using the PrivatePropertyNames class.
			#region Public property names
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieMarker.Enabled">Enabled</see> property.
			/// </summary>
			internal static readonly PropertyName Enabled = CreatePropertyName("Enabled");
			#endregion
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{

			#region Property names

			public static readonly PropertyName Color = CreatePropertyName("Color");
			public static readonly PropertyName SectorSize = CreatePropertyName("SectorSize"); 
			public static readonly PropertyName VisualAttributes = CreatePropertyName("VisualAttributes");
			public static readonly PropertyName Details = CreatePropertyName("Details");

			#endregion
		}

		#region Serialization

		private PieMarker(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Enabled, out enabled);
			// This reads properties by name, so the order differs from GetObjectData. The names
			// must stay equal to the keys written there.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SectorSize, out sectorSizeAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.VisualAttributes, out visualAttributes);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out colorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, enabled);
			// These raw keys must equal the PrivatePropertyNames strings, because the constructor
			// above reads the values back by those names.
			info.AddValue("Color", colorAxis, typeof(ColorAxis));
			info.AddValue("SectorSize", sectorSizeAxis, typeof(SectorSizeAxis));
			info.AddValue("VisualAttributes", visualAttributes, typeof(PieChartVisualAttributes));
			info.AddValue("Details", details, typeof(PieDetails));
		}
		#endregion


	}
}
