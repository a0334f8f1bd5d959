using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Formerly used in a <see cref="VisualElement"/> to display extra data for every row defined in the visuals.
	/// This API is hidden since version 7.0
	/// </summary>
	[PersistenceVersion(2, 0)]
	[Serializable]
	internal sealed class DetailsOnDemandTablePlot : TablePlotBase
	{
		/// <summary>
		/// Displays the names of the properties.
		/// </summary>
		[PersistenceVersion(2, 0)]
		[Serializable]
		public enum DisplayOrientation
		{
			/// <summary>
			/// Displays a table with horizontal headers in canvases with larger height than width,
			/// and a vertical header in other cases.
			/// </summary>
			Automatic,
			/// <summary>
			/// Displays with horizontal headers.
			/// </summary>
			HorizontalHeaders,
			/// <summary>
			/// Displays with vertical headers.
			/// </summary>
			VerticalHeaders
		}

		/// <summary>
		/// This property names class contains all property names valid for the <see cref="DetailsOnDemandTablePlot"/> node.
		/// </summary>
		public abstract new class PropertyNames : TablePlotBase.PropertyNames
		{
			public static readonly PropertyName DisplayOrientationMode = CreatePropertyName("DisplayOrientationMode");

			public static readonly PropertyName NameColumnWidth = CreatePropertyName("NameColumnWidth");

			public static readonly PropertyName ValueColumnWidth = CreatePropertyName("ValueColumnWidth");
		}

		private readonly UndoableProperty<DisplayOrientation> displayOrientation;
		private readonly UndoableProperty<int> nameColumnWidth;
		private readonly UndoableProperty<int> valueColumnWidth;

		private DetailsOnDemandTablePlot()
			: base()
		{
			InitLegendItems();
			// The legend starts hidden for this plot.
			Legend.Visible = false;
			CreateProperty(PropertyNames.DisplayOrientationMode, out displayOrientation, DisplayOrientation.Automatic);
			// -1 is the initial value for both widths, yet the setters accept only 10 up to
			// int.MaxValue, so -1 can be set only here or by deserialization.
			CreateProperty(PropertyNames.NameColumnWidth, out nameColumnWidth, -1);
			CreateProperty(PropertyNames.ValueColumnWidth, out valueColumnWidth, -1);
		}

		private DetailsOnDemandTablePlot(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.DisplayOrientationMode, out displayOrientation);
			DeserializeProperty(info, context, PropertyNames.NameColumnWidth, out nameColumnWidth);
			DeserializeProperty(info, context, PropertyNames.ValueColumnWidth, out valueColumnWidth);
		}

		/// <summary>
		/// Is called when the object is serialized.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, displayOrientation);
			SerializeProperty(info, context, nameColumnWidth);
			SerializeProperty(info, context, valueColumnWidth);
		}

		internal override Trigger GetDetailsOnDemandTriggerOrNeverTriggerCore()
		{
			// Only the two column widths are watched here; orientation changes do not trigger
			// this.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.NameColumnWidth, PropertyNames.ValueColumnWidth);
		}

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			yield return "details-on-demand";
			foreach (string item in base.EnumerateClassesCore())
			{
				yield return item;
			}
		}

		/// <summary>
		/// Gets or sets how the orientation of the names respectively the properties should be displayed.
		/// </summary>
		public DisplayOrientation DisplayOrientationMode
		{
			get
			{
				return displayOrientation.Value;
			}
			set
			{
				// Rejects values outside the defined DisplayOrientation members before storing.
				Robustness.ValidateEnum("value", typeof(DisplayOrientation), value);
				displayOrientation.Value = value;
			}
		}
		/// <summary>
		/// Gets or sets the maximum width in pixels of the column with names when displaying the properties in a table.
		/// </summary>
		public int NameColumnWidth
		{
			get
			{
				return nameColumnWidth.Value;
			}
			set
			{
				// Values below 10 are rejected; the range covers every int from 10 up.
				Robustness.ValidateArgumentRange("value", 10.0, 2147483647.0, (double)value);
				nameColumnWidth.Value = value;
			}
		}
		/// <summary>
		/// Gets or sets the maximum width in pixels of the column with values when displaying the properties in a table.
		/// </summary>
		public int ValueColumnWidth
		{
			get
			{
				return valueColumnWidth.Value;
			}
			set
			{
				Robustness.ValidateArgumentRange("value", 10.0, 2147483647.0, (double)value);
				valueColumnWidth.Value = value;
			}
		}

		internal override ContainmentModel.INode StyleNodeParent
		{
			get
			{
				return ContainmentModel.Panel;
			}
		}

		/// <summary>
		/// Creates a new <see cref="TableLayout"/> object, which is required to call the access methods.
		/// </summary>
		/// <returns>The <see cref="TableLayout"/> object.</returns>
		public override TableLayout CreateLayout()
		{
			return new DetailsTableLayout(this);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);
			if (conf.DataTable != null)
			{
				// A table that cannot answer unaggregated queries is reported first; the
				// missing-columns error is shown only when unaggregated queries are supported.
				if (!conf.DataTable.Capabilites.SupportsUnaggregatedQueries)
				{
					conf.Error = Properties.Resources.ConfigurationError_ExternalTableOnlyAggregated;
				}
				else if (conf.DataTable.Capabilites.ManuallyAddTablePlotColumns && base.TableColumns.Count == 0)
				{
					conf.Error = Properties.Resources.ConfigurationError_ManuallySelectColumns;
				}
			}
			// A new Guid on every configuration gives each configured view a name of its own, so
			// view names never repeat between calls.
			conf.ViewName = "DetailsOnDemandTablePlot" + Guid.NewGuid();
		}

		internal override IEnumerable<IExpressionColumn> GetAdditionalExpressionColumns(HashSet<QualifiedName> includedColumns)
		{
			foreach (IExpressionColumn item in base.GetAdditionalExpressionColumns(includedColumns))
			{
				yield return item;
			}
			if (Data.DataTableReference != null)
			{
				QualifiedTypeCheckContext tcc = new QualifiedTypeCheckContext(Data.DataTableReference);
				// Only external tables add table plot columns here; includedColumns is updated in
				// place so a column already listed, here or by the base, is yielded once.
				if (Data.DataTableReference.IsExternal)
				{
					foreach (TableColumn tableColumn in TableColumns)
					{
						DataColumn dataColumn = tableColumn.DataColumn;
						if (dataColumn != null && !includedColumns.Contains(dataColumn.QualifiedName))
						{
							includedColumns.Add(dataColumn.QualifiedName);
							yield return new TablePlotExpressionColumn(dataColumn.QualifiedName, tcc);
						}
					}
				}
			}
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override TableLayoutInternal CreateLayoutInternalCore(AsyncRenderingHelper asyncRenderingHelper, TableLayoutOptions layoutOptions = null)
		{
			return CreateLayoutInternal(asyncRenderingHelper, layoutOptions);
		}

		internal DetailsTableLayoutInternal CreateLayoutInternal(AsyncRenderingHelper asyncRenderingHelper, TableLayoutOptions layoutOptions = null)
		{
			// The box path runs from the panel to this plot and gets the same style classes that
			// EnumerateClassesCore yields, starting with "details-on-demand".
			Box box = Box.CreatePath(ContainmentModel.Panel, this);
			foreach (string item in EnumerateClassesCore())
			{
				box.AddClass(item);
			}
			// Default options are used only when none are passed; 10000 is passed as given to
			// CreateDefaultLayoutOptions.
			layoutOptions = ((layoutOptions != null) ? layoutOptions : DetailsTableLayoutInternal.CreateDefaultLayoutOptions(this, true, true, 10000));
			return new DetailsTableLayoutInternal(this, asyncRenderingHelper, box, layoutOptions, new TableBoxCache());
		}

		internal override bool HasAlteredRendering()
		{
			return false;
		}
	}
}
