/*
 * Binds a scatter layer's marker settings to a Windows Forms page with four modes: one fixed
 * shape, shapes by column, pie-chart markers, or tiles. OnUpdateControls reads the layer and
 * pushes values into the controls, and the change handlers write control values back into the
 * layer. The handlers return early while IsUpdating is set. In by-column mode with a shape
 * expression set, SetUpShapeBy starts a streaming computer that counts categories for the scheme
 * list. TearDownShapeBy releases that computer on mode change or Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Represents a property page for the shape properties for a scatter plot.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class ScatterPlotMarkerShapePropertyPage : PropertyPage
	{
		/// <summary>
		/// Represents a method that will handle the compute enabled event.
		/// </summary>
		public delegate bool EnabledCompute();

		/// <summary>
		/// Default predicate for the constructor without a trigger, so that page is always enabled.
		/// </summary>
		static readonly EnabledCompute alwaysEnabledCompute=()=>true;

		private ScatterLayer layer;
		/// <summary>
		/// Set when the user picks by-column mode, so that mode stays selected while the shape axis
		/// expression is still empty.
		/// </summary>
		private bool showShapeBy;
		/// <summary>
		/// Non-null exactly while by-column mode is set up; SetUpShapeBy and TearDownShapeBy use it
		/// as their marker.
		/// </summary>
		private StreamingSnapshotComputer<ShapeAxis, int?> shapeAssignmentComputer;
		private ExternalEventManager shapeSchemeEventManager;

		EnabledCompute enabledCompute = alwaysEnabledCompute;

		/// <summary>
		/// Initializes a new instance of the <see cref="ScatterPlotMarkerShapePropertyPage"/> class.
		/// </summary>
		private ScatterPlotMarkerShapePropertyPage()
		{
			// Builds only the controls; no layer is bound and Init is not run.
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScatterPlotMarkerShapePropertyPage"/> class.
		/// </summary>
		/// <param name="layer">The scatter layer to represent in the property page.</param>
		/// <param name="topicId">Topic id for context sensitive help.</param>
		public ScatterPlotMarkerShapePropertyPage(ScatterLayer layer, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("layer", layer);
			this.layer = layer;
			Init();
		}
		
		/// <summary>
		/// Shared by both public constructors; the layer must already be assigned, because every
		/// step below reads it.
		/// </summary>
		void Init()
		{
			InitializeComponent();

			// The three mode group boxes get identical bounds and anchors and sit on top of each
			// other. OnUpdateControls shows at most one of them.
			fixedGroupBox.Left = 6;
			fixedGroupBox.Width = Width - 2 * fixedGroupBox.Left;
			fixedGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			byColumnGroupBox.Bounds = fixedGroupBox.Bounds;
			byColumnGroupBox.Anchor = fixedGroupBox.Anchor;
			pieGroupBox.Bounds = fixedGroupBox.Bounds;
			pieGroupBox.Anchor = fixedGroupBox.Anchor;

			axisTrayControl1.AutoSize = false;
			axisTrayControl1.Init(layer.ShapeAxis);

			// The fixed-shape combo box draws from a default palette; its ShapeChanged handler
			// writes the picked type back to the axis.
			var markerShapePalette=new MarkerShapePalette();
			markerShapePalette.SetDefault();
			fixedShapeComboBox.Palette = markerShapePalette;
			fixedShapeComboBox.ShapeChanged += fixedShapeComboBox_ShapeChanged;


			valuesAxisTrayControl.AutoSize = false;
			valuesAxisTrayControl.Init(layer.PieMarker.SectorSizeAxis);

			// Any of these layer, axis or pie-attribute properties changing triggers a refresh,
			// which covers changes made elsewhere and MarkerClass writes from the mode handlers.
			EventManager.AddEventHandler(UpdateControls,
				Trigger.CreatePropertyTrigger(layer.ShapeAxis,
					ShapeAxis.PropertyNames.DefaultShape,
					Axis.PropertyNames.PlotExpression,
					Axis.PropertyNames.RowMapper
				),
				Trigger.CreatePropertyTrigger(layer.MarkerByAxis, Axis.PropertyNames.PlotExpression),
				Trigger.CreatePropertyTrigger(layer, ScatterLayer.PropertyNames.MarkerClass),
				Trigger.CreatePropertyTrigger(layer.PieMarker.VisualAttributes,
					PieChartVisualAttributes.PropertyNames.LabelPercentage,
					PieChartVisualAttributes.PropertyNames.LabelValue,
					PieChartVisualAttributes.PropertyNames.LabelCategory,
					PieChartVisualAttributes.PropertyNames.LabelPosition,
					PieChartVisualAttributes.PropertyNames.LabelPercentageLimit,
					PieChartVisualAttributes.PropertyNames.LabelPercentageDecimalDigits,
					PieChartVisualAttributes.PropertyNames.SortSectorsBySize
				)
			);
			// Fills the controls once, before any change has fired a trigger.
			UpdateControls();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScatterPlotMarkerShapePropertyPage"/> class.
		/// </summary>
		/// <param name="layer">The scatter layer to represent in the property page.</param>
		/// <param name="topicId">Topic id for context sensitive help.</param>
		/// <param name="enabledTrigger">An event trigger used to check if this property page is enabled.</param>
        /// <param name="enabledCompute">Method for evaluating whether the page should be enabled or not.</param>
        public ScatterPlotMarkerShapePropertyPage(ScatterLayer layer, string topicId, Trigger enabledTrigger, EnabledCompute enabledCompute)
            : base(topicId)
		{
			Robustness.ValidateArgumentNotNull("enabledTrigger",enabledTrigger);
			Robustness.ValidateArgumentNotNull("enabledCompute", enabledCompute);
			Robustness.ValidateArgumentNotNull("layer", layer);

            this.layer = layer;
			this.enabledCompute = enabledCompute;

			// Registered before Init, so the caller's trigger also refreshes the page and re-runs
			// enabledCompute.
			EventManager.AddEventHandler(UpdateControls, enabledTrigger);

			Init();
		}

		/// <summary>
		/// Returns at once if already set up, so repeated refreshes in by-column mode do not
		/// rebuild the computer or its event manager.
		/// </summary>
		private void SetUpShapeBy()
		{
			if (shapeAssignmentComputer != null)
				return;

            shapeSchemeListView1.Init();

			var shapeAxis = layer.ShapeAxis;
			var shapeScheme = shapeAxis.ShapeScheme;

			// Redraws the scheme grid when user-set shapes change; this separate manager lets
			// TearDownShapeBy remove it alone.
			shapeSchemeEventManager = new ExternalEventManager();
			shapeSchemeEventManager.AddEventHandler(()=>shapeSchemeListView1.InvalidateGrid(),
				Trigger.CreatePropertyTrigger(shapeScheme, ShapeScheme.PropertyNames.UserSetShapes)
				);

			var automaticShapeAssignmentTrigger =
				Trigger.CreateMutablePropertyTrigger<AutomaticShapeAssignment>(shapeScheme,
				ShapeScheme.PropertyNames.AutomaticShapeAssignment,
				StatefulRuntimeProperty<ShapeAssignment>.PropertyNames.Value
				);

			var plotExpressionTrigger = Trigger.CreatePropertyTrigger(layer.ShapeAxis, Axis.PropertyNames.Column);

			var applicationThread = shapeScheme.Context.GetService<ApplicationThread>();
			// The computer re-runs when the automatic shape assignment value or the axis column
			// changes. It posts each count to the list view and reports progress through
			// OnEnterProgress.
			shapeAssignmentComputer = StreamingSnapshotComputer<ShapeAxis, int?>.Create(applicationThread, shapeAxis, Trigger.CreateCompositeTrigger(automaticShapeAssignmentTrigger, plotExpressionTrigger), (node) =>
			{
				var unused = node.ShapeScheme.AutomaticShapeAssignment.Value;
				List<CategoryKey> categoryKeys;
				// Uses category keys if they can be had without forcing the data view; otherwise
				// counts the leaves of the column's hierarchy, or 0 when there is no column.
				if (node.TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView (out categoryKeys))
					return categoryKeys.Count;
				else
				{
					var numCategories = 0;
					if (node.Column!=null)
						numCategories = DataColumn.GetImplementationHierarchy(node.Column).Leaves.Count;
					return numCategories;
				}
			}, streamingSnapshotResult =>
			{
				shapeSchemeListView1.OnNewResult(new CategoricalShapeValues(streamingSnapshotResult));
			}, shapeSchemeListView1.OnEnterProgress);
        }

		/// <summary>
		/// Method that updates all the controls on this page.
		/// </summary>
		/// <remarks>
		/// This method is called by the framework when the underlying document object has changed or when the controls need updating.
		/// </remarks>
		protected override void OnUpdateControls()
		{
			// Disables the whole page when the supplied predicate returns false.
			Enabled = enabledCompute();
			settingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(layer.ShapeAxis);

			// Tiles are allowed only under a marker layer visualization with no projection;
			// outside such a visualization the radio button's state is left as it is.
			var markerLayerVisualization = this.layer.Context.GetAncestor<MarkerLayerVisualization>();
			if (markerLayerVisualization != null)
			{
				modeTilesRadioButton.Enabled = markerLayerVisualization.Projection.Equals(Projection.None);
			}

			fixedShapeComboBox.MarkerShape = layer.ShapeAxis.DefaultShape;

			// Pie mode is disabled only when markers are not already charts and the marker-by
			// expression contains a row number. When pie mode is already active it stays enabled,
			// so it can still be shown as selected.
			if (layer.MarkerClass != MarkerClass.Chart)
			{
				if (layer.MarkerByAxis.PlotExpression.ContainsRowNumber())
					modePieRadioButton.Enabled = false;
				else
					modePieRadioButton.Enabled = true;
			}
			else
				modePieRadioButton.Enabled = true;

			// Example: MarkerClass Simple, empty shape expression, showShapeBy true gives fixed
			// unchecked and by-column checked, so the by-column group shows.
			modeFixedRadioButton.Checked = layer.MarkerClass == MarkerClass.Simple &&
				layer.ShapeAxis.PlotExpression.IsEmpty &&
				showShapeBy == false;
			var showShapeByNow = (layer.MarkerClass == MarkerClass.Simple &&
				(!layer.ShapeAxis.PlotExpression.IsEmpty || showShapeBy));
			modeByColumnRadioButton.Checked = showShapeByNow;
			modePieRadioButton.Checked = layer.MarkerClass == MarkerClass.Chart;
			modeTilesRadioButton.Checked = layer.MarkerClass == MarkerClass.Tile;

			fixedGroupBox.Visible = modeFixedRadioButton.Checked;
			byColumnGroupBox.Visible = modeByColumnRadioButton.Checked;
			pieGroupBox.Visible = modePieRadioButton.Checked;

			// In that example the expression is empty, so no computer is started; the old one is
			// torn down and the scheme list is disabled until a column is chosen.
			if (showShapeByNow && !layer.ShapeAxis.PlotExpression.IsEmpty)
				SetUpShapeBy();
			else
			{
				TearDownShapeBy();
				shapeSchemeListView1.Disable();
			}

			// Pie attributes are refreshed in every mode, even while the pie group is hidden.
			var visualAttributes = layer.PieMarker.VisualAttributes;
			sortSectorsCheckBox.Checked = visualAttributes.SortSectorsBySize;

			sectorPercentageCheckBox.Checked = visualAttributes.LabelPercentage;
			sectorValueCheckBox.Checked = visualAttributes.LabelValue;
			sectorCategoryCheckBox.Checked = visualAttributes.LabelCategory;
			positionInsideRadioButton.Checked = visualAttributes.LabelPosition == LabelPosition.Inside;
			positionOutsideRadioButton.Checked = visualAttributes.LabelPosition == LabelPosition.Outside;
			thresholdNumericUpDown.Value = visualAttributes.LabelPercentageLimit;
			digitsNumericUpDown.Value = visualAttributes.LabelPercentageDecimalDigits;
		}

		/// <summary>
		/// Safe to call repeatedly; each part is disposed at most once and its field is cleared.
		/// </summary>
		private void TearDownShapeBy()
		{
			if (shapeSchemeEventManager!=null)
			{
				shapeSchemeEventManager.Dispose();
				shapeSchemeEventManager = null;
			}

			if (shapeAssignmentComputer != null)
			{
				shapeAssignmentComputer.Dispose();
				shapeAssignmentComputer = null;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by this component and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				// Stops the streaming computer and the scheme event handler before the base class
				// disposes the controls.
				TearDownShapeBy();
				
				layer = null;

			}
			base.Dispose(disposing);
		}

		private void fixedShapeComboBox_ShapeChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			// Stores a new MarkerShape built from the selected type only, not the combo box's
			// instance.
			layer.ShapeAxis.DefaultShape = new MarkerShape(fixedShapeComboBox.MarkerShape.MarkerType);
		}
		/// <summary>
		/// Shared by all four mode radio buttons. It runs once for the button losing its check and
		/// once for the one gaining it, and acts on whichever is checked now.
		/// </summary>
		private void shapeModeRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			if (modeFixedRadioButton.Checked)
			{
				showShapeBy = false;
				// Both writes happen in one transaction, so leaving by-column mode also clears the
				// shape column.
				layer.Transactions.ExecuteTransaction(() =>
				{
					layer.MarkerClass = MarkerClass.Simple;
					layer.ShapeAxis.PlotExpression = Elteno.Dxp.Data.Expressions.PlotExpressionParsed.EmptyCategorical;
				});
				// showShapeBy is not a layer property, so no trigger reflects its change; the page
				// is refreshed directly.
				OnUpdateControls();
			}
			else if (modeByColumnRadioButton.Checked)
			{
				showShapeBy = true;
				// The shape expression is kept. If MarkerClass is already Simple, only the direct
				// refresh below brings up the by-column group.
				layer.MarkerClass = MarkerClass.Simple;
				OnUpdateControls();
			}
			else if (modePieRadioButton.Checked)
			{
				// Pie and tile modes rely on the MarkerClass trigger to refresh the page.
				layer.MarkerClass = MarkerClass.Chart;
			}
			else if (modeTilesRadioButton.Checked)
			{
				layer.MarkerClass = MarkerClass.Tile;
			}
		}

		void sortSectorsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			layer.PieMarker.VisualAttributes.SortSectorsBySize = sortSectorsCheckBox.Checked;
		}

		void sectorValueCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			layer.PieMarker.VisualAttributes.LabelValue = sectorValueCheckBox.Checked;
		}

		void sectorCategoryCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			layer.PieMarker.VisualAttributes.LabelCategory = sectorCategoryCheckBox.Checked;
		}

		void sectorPercentageCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			layer.PieMarker.VisualAttributes.LabelPercentage = sectorPercentageCheckBox.Checked;
		}

		void positionInsideRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			// Both position radio buttons call this pattern; either event yields the same
			// LabelPosition, so the duplicate write is harmless.
			layer.PieMarker.VisualAttributes.LabelPosition = (positionInsideRadioButton.Checked) ? LabelPosition.Inside : LabelPosition.Outside;
		}

		void positionOutsideRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			layer.PieMarker.VisualAttributes.LabelPosition = (positionOutsideRadioButton.Checked) ? LabelPosition.Outside : LabelPosition.Inside;
		}

		void thresholdNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			// The decimal value is cast to int, which drops any fraction.
			layer.PieMarker.VisualAttributes.LabelPercentageLimit = (int)thresholdNumericUpDown.Value;
		}

		void digitsNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			// The designer caps this control at 6, so at most 6 decimal digits can be set here.
			layer.PieMarker.VisualAttributes.LabelPercentageDecimalDigits = (int)digitsNumericUpDown.Value;
		}

		private void settingsButton_Click(object sender, EventArgs e)
		{
			// Opens a modal dialog on the shape axis; the button is enabled only when
			// AxisAdvancedSettingsDialog.CanEdit allows it.
			var frm = new AxisAdvancedSettingsDialog(layer.ShapeAxis);
			frm.ShowDialog(this);
		}

	}
}
