/*
 * Shows the color categories in two lists, split by whether the scale axis docks each one near or
 * far, and moves selected categories between them. Initialize stores the axes, registers property
 * triggers that refresh the lists, labels or computer, then calls InitComputer. InitComputer
 * builds a streaming computer that runs ComputeCategories on the scale axis and hands each
 * snapshot to OnNewResult. OnNewResult swaps in the snapshot, and UpdateListViews filters its keys
 * per dock with GetCategoryKeysForDock. The move buttons write the new dock for each selected key
 * in one transaction, which the Dock trigger registered in Initialize answers by calling
 * UpdateListViews.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Control containing all the Control parts of the Scale Docking Dialog
	/// </summary>
	internal partial class ScaleDockControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Designer texts, kept so UpdateNearFarLabels can restore them when the chart is not
		/// horizontal.
		/// </summary>
		private readonly string defaultNearLabelText;
		private readonly string defaultFarLabelText;

		/// <summary>
		/// Holds every trigger subscription made in Initialize and is disposed with the control.
		/// </summary>
		private ExternalEventManager externalEventManager;

		private ScaleAxis scaleAxis;
		private ColorAxis colorAxis;
		private BarChart barChart;
		private CombinationChart combinationChart;

		/// <summary>
		/// Recreated by InitComputer whenever the categorical color rule changes; it produces the
		/// snapshots stored in result.
		/// </summary>
		private StreamingSnapshotComputer<ScaleAxis, List<CategoryKey>> categoricalColorComputer;
		/// <summary>
		/// Latest snapshot, owned by this control: disposed when replaced, when the computer is
		/// reset, and in Dispose. Null before the first snapshot and after a reset.
		/// </summary>
		private StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> result;
		/// <summary>
		/// The rule the current computer was built for, compared by reference in InitComputer.
		/// </summary>
		private CategoricalColorRule currentCategoricalColorRule;
		#endregion

		public ScaleDockControl()
		{
			InitializeComponent();

			// Read after InitializeComponent, because the resources applied there set these texts.
			this.defaultNearLabelText = this.nearLabel.Text;
			this.defaultFarLabelText = this.farLabel.Text;
		}

		/// <summary>
		/// Gets the latest result
		/// </summary>
		public StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> Result
		{
			get
			{
				return result;
			}
		}

		#region init and event handling code

		/// <summary>
		/// True only with a bar chart ancestor in horizontal orientation; without a bar chart it is
		/// false.
		/// </summary>
		private bool IsTransposed
		{
			get { return barChart != null && barChart.Orientation == BarChartOrientation.Horizontal; }
		}

		/// <summary>
		/// Compute function of the streaming computer. Returns an empty list when there is no color
		/// axis or no matching hierarchy, and null while the view still awaits streaming data.
		/// </summary>
		private static List<CategoryKey> ComputeCategories(ScaleAxis scaleAxis)
		{
			var colorAxis = scaleAxis.Context.GetService<ColorAxis>();
			if (colorAxis == null)
				return new List<CategoryKey>();

			var rule = colorAxis.Coloring.GetCategoricalColorRule();
			if (rule != null)
			{
				ColorAssignment assigment = rule.AutomaticColorAssignment.Value;
			}

			List<CategoryKey> categoryKeys;
			// Tries the key lookup that avoids forcing the data view first; only on failure does
			// it read the view's hierarchy.
			if (colorAxis.TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView(out categoryKeys))
				return categoryKeys;
			else
			{
				var dataView = colorAxis.View;
				if (dataView != null && dataView.IsAwaitingStreamingData())
					return null; // Block until data is available

				var column = colorAxis.Column_Raw;
				if (dataView == null || column == null || !dataView.ContainsHierarchy(column.Properties.Name))
					return new List<CategoryKey>();

				// Each hierarchy key becomes a CategoryKey, in the order the key set yields them.
				return dataView.GetHierarchyKeySet(column.Properties.Name).Select(key => new CategoryKey(key)).ToList();
			}

		}

		private void UpdateNearFarLabels()
		{
			var horizontal = this.IsTransposed;
			// Horizontal bars place near at the bottom and far at the top, so the resource titles
			// replace the defaults.
			nearLabel.Text = horizontal ? Forms.Properties.Resources.ScaleTitleBottom : defaultNearLabelText;
			farLabel.Text = horizontal ? Forms.Properties.Resources.ScaleTitleTop : defaultFarLabelText;
		}

		private void UpdateListViews()
		{
			if (result == null)
				return;

			// Each list gets the snapshot filtered by dock; keys A, B, C with only B docked far
			// give near [A, C] and far [B]. Combination charts get the values type matching the
			// series button column from CreateAttributeGridViewColumn.
			var nearResult = result.Map(keys => this.GetCategoryKeysForDock(ScaleDock.Near, keys));
			var farResult = result.Map(keys => this.GetCategoryKeysForDock(ScaleDock.Far, keys));
			if (combinationChart != null)
			{
				nearScaleDockListView.OnNewResult(new CombinationChartScaleDockListViewValues(combinationChart, nearResult));
				farScaleDockListView.OnNewResult(new CombinationChartScaleDockListViewValues(combinationChart, farResult));
			}
			else
			{
				nearScaleDockListView.OnNewResult(new ScaleDockListViewValues(nearResult));
				farScaleDockListView.OnNewResult(new ScaleDockListViewValues(farResult));
			}
		}

		private void InvalidateListViews()
		{
			nearScaleDockListView.InvalidateGrid();
			farScaleDockListView.InvalidateGrid();
		}

		/// <summary>
		/// On the first snapshot the grids are invalidated; later snapshots dispose the previous
		/// one before replacing it.
		/// </summary>
		private void OnNewResult(StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> streamingSnapshotResult)
		{
			if (result != null)
			{
				// No need to clear data.
				result.Dispose();
			}
			else
			{
				nearScaleDockListView.InvalidateGrid();
				farScaleDockListView.InvalidateGrid();
			}

			result = streamingSnapshotResult;
			this.UpdateListViews();
		}

		/// <summary>
		/// Null passes through as null, so a blocked computation stays distinct from an empty one.
		/// </summary>
		private List<CategoryKey> GetCategoryKeysForDock(ScaleDock scaleDock, List<CategoryKey> categoryKeys)
		{
			if (categoryKeys == null)
				return null;
			var filteredCategoryKeys = new List<CategoryKey>();
			foreach (var key in categoryKeys)
			{
				var dock = scaleAxis.Scale.IndexedDock[key];
				if (dock == scaleDock)
					filteredCategoryKeys.Add(key);
			}
			return filteredCategoryKeys;
		}

		/// <summary>
		/// Keeps track of the state of the color rule. Resets the computer if the state in the color rule changes.
		/// </summary>
		private void InitComputer()
		{
			var rule = this.colorAxis.Coloring.GetCategoricalColorRule();

			// Keeps the running computer when the rule reference is unchanged, so repeated
			// appearance triggers do not restart the computation.
			if (categoricalColorComputer != null && rule == this.currentCategoricalColorRule)
				return;

			//Resets the computer for new result
			this.currentCategoricalColorRule = rule;

			//Reset computation
			if (categoricalColorComputer != null)
				categoricalColorComputer.Dispose();
			categoricalColorComputer = null;
			// The old snapshot is dropped and both lists show progress until OnNewResult delivers
			// a new one.
			if (result != null)
				result.Dispose();
			result = null;

			nearScaleDockListView.OnEnterProgress();
			farScaleDockListView.OnEnterProgress();

			// With a rule, recompute on its category trigger; without one, on changes to the color
			// axis column or the coloring's default color.
			Trigger trigger = rule != null ? rule.GetCategoryTrigger() : Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(colorAxis, Axis.PropertyNames.Column),
					Trigger.CreatePropertyTrigger(colorAxis.Coloring, Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring.PropertyNames.DefaultColor));

			var applicationThread = colorAxis.Context.GetService<ApplicationThread>();
			// ComputeCategories runs against the scale axis and OnNewResult receives each result;
			// the last callback does nothing.
			categoricalColorComputer = StreamingSnapshotComputer<ScaleAxis, List<CategoryKey>>.Create(applicationThread, scaleAxis, trigger, ComputeCategories, OnNewResult,
						// NOP, happens when we get new computation.
						 () => { }
				);
		}

		/// <summary>
		/// Must run before the control is used; either chart ancestor may be null, which decides
		/// labels, columns and list values.
		/// </summary>
		public void Initialize(ColorAxis colorAxis, ScaleAxis scaleAxis)
		{
			this.scaleAxis = scaleAxis;
			this.colorAxis = colorAxis;
			barChart = colorAxis.Context.GetAncestor<BarChart>();
			combinationChart = colorAxis.Context.GetAncestor<CombinationChart>();

			externalEventManager = new ExternalEventManager();
			externalEventManager.AddEventHandler(this.UpdateListViews, Trigger.CreatePropertyTrigger(this.scaleAxis.Scale, Elteno.Dxp.Application.Visuals.Scale.PropertyNames.Dock));
			externalEventManager.AddEventHandler(this.InvalidateListViews, Trigger.CreateSubTreeTrigger(colorAxis, typeof(CategoricalColorRule), CategoricalColorRule.PropertyNames.UserSetColors));
			if (barChart != null)
				externalEventManager.AddEventHandler(this.UpdateNearFarLabels, Trigger.CreatePropertyTrigger(barChart, BarChart.PropertyNames.Orientation));
			if (combinationChart != null)
				externalEventManager.AddEventHandler(this.InvalidateListViews, Trigger.CreatePropertyTrigger(combinationChart, CombinationChart.PropertyNames.SeriesType));
			// InitComputer rechecks the color rule each time the property page appearance trigger
			// fires.
			externalEventManager.AddEventHandler(this.InitComputer, this.colorAxis.Coloring.PropertyPageAppearanceTrigger);

			// Each list gets its own column instance.
			nearScaleDockListView.Init(this.CreateAttributeGridViewColumn());
			farScaleDockListView.Init(this.CreateAttributeGridViewColumn());

			farScaleDockListView.SelectionChanged += (sender, args) => this.UpdateButtons();
			nearScaleDockListView.SelectionChanged += (sender, args) => this.UpdateButtons();
			nearScaleDockListView.DisableInteraction();
			farScaleDockListView.DisableInteraction();

			// Runs after the handlers and column setup, so the lists exist when progress and
			// results arrive.
			InitComputer();
			UpdateButtons();
			UpdateNearFarLabels();
		}

		#endregion

		#region actions

		/// <summary>
		/// Series button column for combination charts, color button column otherwise, matching the
		/// values type chosen in UpdateListViews.
		/// </summary>
		private DataGridViewColumn CreateAttributeGridViewColumn()
		{
			return combinationChart != null ?
				(DataGridViewColumn)SeriesButtonCell.CreateSeriesButtonColumn() :
				(DataGridViewColumn)SchemeListControl.DataGridViewColorButtonColumn.Create();
		}

		private void MoveFarButtonClick(object sender, EventArgs e)
		{
			MoveItems(ScaleDock.Far);
		}

		private void MoveNearButtonClick(object sender, EventArgs e)
		{
			MoveItems(ScaleDock.Near);
		}

		/// <summary>
		/// The source is always the list opposite the target. Selections are moved before the dock
		/// values are written, and nothing happens when the source has no selection.
		/// </summary>
		private void MoveItems(ScaleDock toDock)
		{
			var fromControl = toDock == ScaleDock.Near ? this.farScaleDockListView : this.nearScaleDockListView;
			var toControl = toDock == ScaleDock.Near ? this.nearScaleDockListView : this.farScaleDockListView;

			var selectedItems = fromControl.SelectedEntries;
			if (selectedItems == null)
				return;

			fromControl.SetSelection(new List<CategoryKey>());
			toControl.SetSelection(selectedItems.ToList());

			// All dock writes share one transaction, so a multi-item move is applied as one
			// change.
			scaleAxis.Transactions.ExecuteTransaction(() =>
			{
				foreach (var item in selectedItems)
				{
					scaleAxis.Scale.IndexedDock[item] = toDock;
				}
			});
		}
		#endregion

		private void UpdateButtons()
		{
			// A null selection makes the comparison false, disabling the button; the move-far
			// button depends on the near list and vice versa.
			this.moveFarButton.Enabled = nearScaleDockListView.SelectedEntries?.Count > 0;
			this.moveNearButton.Enabled = farScaleDockListView.SelectedEntries?.Count > 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			// Null-conditional, so disposal works even if Initialize was never called.
			this.externalEventManager?.Dispose();
			this.categoricalColorComputer?.Dispose();
			this.result?.Dispose();

			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Wraps a snapshot of key and label pairs as combo box values; Items reads the snapshot's
	/// current value and Dispose disposes the snapshot.
	/// </summary>
	internal class ScaleSettingFeatures : StreamingComboBoxValues<CategoryKey>
	{
		private readonly StreamingSnapshotResult<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> streamingSnapshotResult;

		public ScaleSettingFeatures(StreamingSnapshotResult<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> streamingSnapshotResult)
			: base()
		{
			this.streamingSnapshotResult = streamingSnapshotResult;
		}

		public override void Dispose()
		{
			this.streamingSnapshotResult.Dispose();
		}

		public override List<KeyValuePair<CategoryKey, string>> Items
		{
			get { return streamingSnapshotResult.Value; }
		}

		public StreamingSnapshotResult<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> StreamingSnapshotResult
		{
			get { return streamingSnapshotResult; }
		}
	}
}
