/*
 * Binds the appearance settings of a combination chart to a Windows Forms property page: bar
 * stacking and width, line width, markers, stepped and broken lines, the marked-item colour and
 * the series sort order. The constructor sets control ranges, makes UpdateControls re-run when
 * listed properties of the plot, its bars or its lines change, and starts a streaming computer
 * that fills the sort combo box. OnUpdateControls copies model values into the controls. Each
 * change handler returns early while IsUpdating, so a refresh from the model is not written back
 * to it. Track bar and numeric edits run as sticky transactions keyed by _stickyGuid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// The CombinationChart appearance property page.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	class CombinationChartAppearancePropertyPage : PropertyPage
	{
		/// <summary>
		/// Keeps the transparency track bar in step with the plot; it is disposed with the page.
		/// </summary>
		private readonly IDisposable _handler;
		private readonly CombinationChart _plot;
		/// <summary>
		/// Produces the category keys and formatted labels offered by the sort combo box; it is set
		/// to null once disposed.
		/// </summary>
		private StreamingSnapshotComputer<CombinationChart, List<KeyValuePair<CategoryKey, string>>> _sortByComputer;
		/// <summary>
		/// Key shared by sticky transactions; it is renewed when the bar width, line width or
		/// marker size control gains focus, so all steps of one drag or spin use the same key.
		/// </summary>
		private Guid _stickyGuid;

		/// <summary>
		/// Creates a new instance of the CombinationChartAppearancePropertyPage class.
		/// </summary>
		public CombinationChartAppearancePropertyPage()
		{
			// Only builds the controls: no plot is bound and no triggers or computers are created.
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new instance of the CombinationChartAppearancePropertyPage class.
		/// </summary>
		/// <param name="plot">the plot.</param>
		/// <param name="topicId">the help topic id</param>
		public CombinationChartAppearancePropertyPage(CombinationChart plot, string topicId) : base(topicId)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);
			_plot = plot;

			InitializeComponent();
			// Gives handlers a key even if a value changes before any control has raised Enter.
			_stickyGuid = Guid.NewGuid();

			_handler = new VisualizationTransparencyTrackBarValueSynchronizer(plot, _transparencyTrackBar);

			// Ranges must be set before UpdateControls writes values, because TrackBar and
			// NumericUpDown throw on an out-of-range Value; a bar width of 150 or a line width of
			// 0 would fail there.
			using (BeginUpdateControls(this))
			{
				_barWidthTrackBar.SetRange(0, 100);
				_barWidthTrackBar.Enter += StickyTransactionControl_Enter;

				_lineWidthControl.Minimum = 1;
				_lineWidthControl.Maximum = 10;
				_lineWidthControl.Enter += StickyTransactionControl_Enter;

				_lineMarkerSizeTrackBar.SetRange(1, 100);
				_lineMarkerSizeTrackBar.Enter += StickyTransactionControl_Enter;

				_timeSeriesOptionsControl.Initialize(_plot);
			}

			// Only changes to the properties listed in these three triggers re-run UpdateControls.
			var anyPropertyChanged = Trigger.CreatePropertyTrigger(plot, new PropertyName[] { CombinationChart.PropertyNames.SortBy, Visualization.PropertyNames.UseSeparateColorForMarkedItems });
			var anyBarPropertyChanged = Trigger.CreatePropertyTrigger(plot.Bars, new PropertyName[] { CombinationChartBarProperties.PropertyNames.StackMode, CombinationChartBarProperties.PropertyNames.Width });
			var anyLinePropertyChanged = Trigger.CreatePropertyTrigger(plot.Lines, new PropertyName[] { CombinationChartLineProperties.PropertyNames.BreakOnEmpty, CombinationChartLineProperties.PropertyNames.MarkerSize, CombinationChartLineProperties.PropertyNames.ShowMarkers, CombinationChartLineProperties.PropertyNames.Width, CombinationChartLineProperties.PropertyNames.SteppedLines });
			EventManager.AddEventHandler(UpdateControls, anyPropertyChanged, anyBarPropertyChanged, anyLinePropertyChanged);

			_sortSeriesComboBox.Initialize();

			var thread = _plot.Context.GetService<ApplicationThread>();
			// The sort candidates are recomputed when the plotted values change or when the colour
			// axis gets another row mapper.
			var trigger = Trigger.CreateCompositeTrigger(_plot.PlotDataModel.ValuesTrigger, Trigger.CreatePropertyTrigger(_plot.ColorAxis, new PropertyName[] { Axis.PropertyNames.RowMapper }));
			// Each new result is wrapped in SortByCategories and handed to the combo box;
			// OnEnterProgress is the progress callback.
			_sortByComputer = StreamingSnapshotComputer<CombinationChart, List<KeyValuePair<CategoryKey, string>>>.Create(thread, _plot, trigger, ComputeSortBy, result => _sortSeriesComboBox.OnNewResult(new SortByCategories<CombinationChart>(result)), _sortSeriesComboBox.OnEnterProgress);

			// Subscribed after Initialize, so setting up the combo box does not write SortBy.
			_sortSeriesComboBox.SelectedItemChanged += SortSeriesComboBox_SelectedIndexChanged;

			UpdateControls();
		}
		
		
		/// <summary>
		/// Lists every leaf path of the colour axis category hierarchy as a raw key with its
		/// formatted text. It returns an empty list when the row mapper is not a CategoryMapper or
		/// has no hierarchy. It is static and reads only the plot it is passed.
		/// </summary>
		static List<KeyValuePair<CategoryKey, string>> ComputeSortBy(CombinationChart plot)
		{
			if (plot.IsAwaitingStreamingData())
			{
				// Null, not an empty list, signals that streaming data is still pending.
				return null;
			}

			var formattedCategories = new List<KeyValuePair<CategoryKey, string>>();
			var mapper = plot.ColorAxis.RowMapper as CategoryMapper;
			var hierarchy = mapper?.Hierarchy;
			if (hierarchy != null)
			{
				foreach (var rawKeyWithFormattedValue in hierarchy.GetNodePathKeysFormatted(hierarchy.Leaves))
				{
					var key = CategoryKey.Create(rawKeyWithFormattedValue.Key);
					var formattedKey = rawKeyWithFormattedValue.Value;
					formattedCategories.Add(new KeyValuePair<CategoryKey, string>(key, formattedKey));
				}
			}

			return formattedCategories;
		}

		/// <summary>
		/// Disposes the property page.
		/// </summary>
		/// <param name="disposing">a flag, indicating whether to dispose.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Stopped first so no new result reaches the combo box during teardown; setting it
				// to null makes a second Dispose skip it.
				_sortByComputer?.Dispose();
				_sortByComputer = null;

				if (_handler != null)
				{
					_handler.Dispose();
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the controls of the property page.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// The sort selection is refreshed before the other controls.
			UpdateSeriesComboBox();

			// A stack mode other than None or Stack leaves both radio buttons unchecked.
			_sideBySideRadioButton.Checked = _plot.Bars.StackMode == StackMode.None;
			bool isStacked = _plot.Bars.StackMode == StackMode.Stack;
			_stackedRadioButton.Checked = isStacked;

			// Reversing segment order only applies to stacked bars, so the check box is disabled
			// otherwise.
			_reverseSegmentOrderCheckBox.Enabled = isStacked;
			_reverseSegmentOrderCheckBox.Checked = _plot.Bars.ReverseSegmentOrder;

			// The cast truncates, so a width of 42.7 shows as 42.
			_barWidthTrackBar.Value = (int)_plot.Bars.Width;
			// Bar width can only be edited when the x axis is continuous.
			_barWidthTrackBar.Enabled = _plot.XAxis.AxisMode == AxisMode.Continuous;
			_barWidthLabel.Enabled = _barWidthTrackBar.Enabled;

			// A width outside 1 to 10 makes NumericUpDown throw.
			_lineWidthControl.Value = (decimal)_plot.Lines.Width;
			_showLineMarkersCheckBox.Checked = _plot.Lines.ShowMarkers;
			_lineMarkerSizeTrackBar.Value = (int)_plot.Lines.MarkerSize;

			_steppedLinesCheckBox.Checked = _plot.Lines.SteppedLines;
			_breakLinesOnEmptyCheckBox.Checked = _plot.Lines.BreakOnEmpty;

			_useSeparateColorForMarkedItems.Checked = _plot.UseSeparateColorForMarkedItems;
		}

		private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			_plot.UseSeparateColorForMarkedItems = _useSeparateColorForMarkedItems.Checked;
		}

		void SortSeriesComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// No selection is stored as CategoryKey.Empty; UpdateSeriesComboBox turns Empty back
			// into null.
			var selected = _sortSeriesComboBox.SelectedEntry ?? CategoryKey.Empty;
			_plot.SortBy = selected;
		}

		void BarWidthTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// Every scroll step before the next Enter uses the same key.
			_plot.Transactions.ExecuteStickyTransaction(_stickyGuid, () =>
			{
				_plot.Bars.Width = _barWidthTrackBar.Value;
			});
		}

		void LineWidthControl_ValueChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			_plot.Transactions.ExecuteStickyTransaction(_stickyGuid, () =>
			{
				// NumericUpDown yields a decimal, so it is converted back to the float width.
				_plot.Lines.Width = (float)_lineWidthControl.Value;
			});
		}

		void ShowLineMarkersCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			_plot.Lines.ShowMarkers = _showLineMarkersCheckBox.Checked;
		}

		void LineMarkerSizeTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			_plot.Transactions.ExecuteStickyTransaction(_stickyGuid, () =>
			{
				_plot.Lines.MarkerSize = _lineMarkerSizeTrackBar.Value;
			});
		}

		void SteppedLinesCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			_plot.Lines.SteppedLines = _steppedLinesCheckBox.Checked;
		}

		void BreakLinesOnEmptyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			_plot.Lines.BreakOnEmpty = _breakLinesOnEmptyCheckBox.Checked;
		}

		void SideBySideRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			_plot.Bars.StackMode = StackMode.None;
		}

		void StackedRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			_plot.Bars.StackMode = StackMode.Stack;
		}

		void ReverseSegmentOrderCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			_plot.Bars.ReverseSegmentOrder = _reverseSegmentOrderCheckBox.Checked;
		}

		/// <summary>
		/// Starts a new sticky key, so edits made after focus returns to a control are kept apart
		/// from earlier ones.
		/// </summary>
		void StickyTransactionControl_Enter(object sender, EventArgs e)
		{
			_stickyGuid = Guid.NewGuid();
		}

		/// <summary>
		/// Shows the plot's SortBy in the combo box. An empty key, or a key that cannot be
		/// formatted against the current view under the colour axis name, is shown as no selection.
		/// </summary>
		void UpdateSeriesComboBox()
		{
			var currentKey = _plot.SortBy;
			if (currentKey.IsEmpty)
			{
				currentKey = null;
			}

			DataView2WithHierarchies view = _plot.PlotDataModel.View;

			if(!CategoryKey.TryFormat(currentKey, view, _plot.ColorAxis.Name, out var currentKeyFormatted)) {
				currentKey = null;
			}

			// The key and its formatted text are passed together, so the box can show the current
			// choice before the computer delivers its list.
			_sortSeriesComboBox.SetSelectedEntry(currentKey, currentKeyFormatted);
		}

		#region Windows Forms Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(CombinationChartAppearancePropertyPage));
			this._reverseSegmentOrderCheckBox = new System.Windows.Forms.CheckBox();
			this._useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this._transparencyLabel = new System.Windows.Forms.Label();
			this._transparencyTrackBar = new System.Windows.Forms.TrackBar();
			this._steppedLinesCheckBox = new System.Windows.Forms.CheckBox();
			this._timeSeriesOptionsControl = new Elteno.Dxp.Forms.Visuals.Plots.TimeSeriesOptionsControl();
			this._stackedRadioButton = new System.Windows.Forms.RadioButton();
			this._sideBySideRadioButton = new System.Windows.Forms.RadioButton();
			this._stackingLabel = new System.Windows.Forms.Label();
			this._sortSeriesComboBox = new Elteno.Dxp.Forms.Visuals.Plots.SortOrderComboBox();
			this._sortSeriesLabel = new System.Windows.Forms.Label();
			this._breakLinesOnEmptyCheckBox = new System.Windows.Forms.CheckBox();
			this._lineMarkerSizeTrackBar = new System.Windows.Forms.TrackBar();
			this._lineMarkerSizeLabel = new System.Windows.Forms.Label();
			this._showLineMarkersCheckBox = new System.Windows.Forms.CheckBox();
			this._lineWidthControl = new System.Windows.Forms.NumericUpDown();
			this._lineWidthLabel = new System.Windows.Forms.Label();
			this._barWidthTrackBar = new System.Windows.Forms.TrackBar();
			this._barWidthLabel = new System.Windows.Forms.Label();
			this.linesSectionTitleLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.barsSectionTitleLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			((System.ComponentModel.ISupportInitialize)(this._transparencyTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._lineMarkerSizeTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._lineWidthControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._barWidthTrackBar)).BeginInit();
			this.SuspendLayout();
			// 
			// _reverseSegmentOrderCheckBox
			// 
			resources.ApplyResources(this._reverseSegmentOrderCheckBox, "reverseSegmentOrderCheckBox");
			this._reverseSegmentOrderCheckBox.Name = "reverseSegmentOrderCheckBox";
			this._reverseSegmentOrderCheckBox.UseVisualStyleBackColor = true;
			this._reverseSegmentOrderCheckBox.CheckedChanged += new System.EventHandler(this.ReverseSegmentOrderCheckBoxCheckedChanged);
			// 
			// _useSeparateColorForMarkedItems
			// 
			resources.ApplyResources(this._useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			this._useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			this._useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			this._useSeparateColorForMarkedItems.CheckedChanged += new System.EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
			// 
			// _transparencyLabel
			// 
			resources.ApplyResources(this._transparencyLabel, "transparencyLabel");
			this._transparencyLabel.Name = "transparencyLabel";
			// 
			// _transparencyTrackBar
			// 
			resources.ApplyResources(this._transparencyTrackBar, "transparencyTrackBar");
			this._transparencyTrackBar.LargeChange = 10;
			this._transparencyTrackBar.Maximum = 100;
			this._transparencyTrackBar.Name = "transparencyTrackBar";
			this._transparencyTrackBar.TickFrequency = 10;
			this._transparencyTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
			// 
			// _steppedLinesCheckBox
			// 
			resources.ApplyResources(this._steppedLinesCheckBox, "steppedLinesCheckBox");
			this._steppedLinesCheckBox.Name = "steppedLinesCheckBox";
			this._steppedLinesCheckBox.UseVisualStyleBackColor = true;
			this._steppedLinesCheckBox.CheckedChanged += new System.EventHandler(this.SteppedLinesCheckBox_CheckedChanged);
			// 
			// _timeSeriesOptionsControl
			// 
			resources.ApplyResources(this._timeSeriesOptionsControl, "timeSeriesOptionsControl");
			this._timeSeriesOptionsControl.Name = "timeSeriesOptionsControl";
			// 
			// _stackedRadioButton
			// 
			resources.ApplyResources(this._stackedRadioButton, "stackedRadioButton");
			this._stackedRadioButton.Name = "stackedRadioButton";
			this._stackedRadioButton.TabStop = true;
			this._stackedRadioButton.UseVisualStyleBackColor = true;
			this._stackedRadioButton.CheckedChanged += new System.EventHandler(this.StackedRadioButton_CheckedChanged);
			// 
			// _sideBySideRadioButton
			// 
			resources.ApplyResources(this._sideBySideRadioButton, "sideBySideRadioButton");
			this._sideBySideRadioButton.Name = "sideBySideRadioButton";
			this._sideBySideRadioButton.TabStop = true;
			this._sideBySideRadioButton.UseVisualStyleBackColor = true;
			this._sideBySideRadioButton.CheckedChanged += new System.EventHandler(this.SideBySideRadioButton_CheckedChanged);
			// 
			// _stackingLabel
			// 
			resources.ApplyResources(this._stackingLabel, "stackingLabel");
			this._stackingLabel.Name = "stackingLabel";
			// 
			// _sortSeriesComboBox
			// 
			resources.ApplyResources(this._sortSeriesComboBox, "sortSeriesComboBox");
			this._sortSeriesComboBox.Name = "sortSeriesComboBox";
			// 
			// _sortSeriesLabel
			// 
			resources.ApplyResources(this._sortSeriesLabel, "sortSeriesLabel");
			this._sortSeriesLabel.Name = "sortSeriesLabel";
			// 
			// _breakLinesOnEmptyCheckBox
			// 
			resources.ApplyResources(this._breakLinesOnEmptyCheckBox, "breakLinesOnEmptyCheckBox");
			this._breakLinesOnEmptyCheckBox.Name = "breakLinesOnEmptyCheckBox";
			this._breakLinesOnEmptyCheckBox.UseVisualStyleBackColor = true;
			this._breakLinesOnEmptyCheckBox.CheckedChanged += new System.EventHandler(this.BreakLinesOnEmptyCheckBox_CheckedChanged);
			// 
			// _lineMarkerSizeTrackBar
			// 
			resources.ApplyResources(this._lineMarkerSizeTrackBar, "lineMarkerSizeTrackBar");
			this._lineMarkerSizeTrackBar.Name = "lineMarkerSizeTrackBar";
			this._lineMarkerSizeTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
			this._lineMarkerSizeTrackBar.Scroll += new System.EventHandler(this.LineMarkerSizeTrackBar_Scroll);
			// 
			// _lineMarkerSizeLabel
			// 
			resources.ApplyResources(this._lineMarkerSizeLabel, "lineMarkerSizeLabel");
			this._lineMarkerSizeLabel.Name = "lineMarkerSizeLabel";
			// 
			// _showLineMarkersCheckBox
			// 
			resources.ApplyResources(this._showLineMarkersCheckBox, "showLineMarkersCheckBox");
			this._showLineMarkersCheckBox.Name = "showLineMarkersCheckBox";
			this._showLineMarkersCheckBox.UseVisualStyleBackColor = true;
			this._showLineMarkersCheckBox.CheckedChanged += new System.EventHandler(this.ShowLineMarkersCheckBox_CheckedChanged);
			// 
			// _lineWidthControl
			// 
			resources.ApplyResources(this._lineWidthControl, "lineWidthControl");
			this._lineWidthControl.Name = "lineWidthControl";
			this._lineWidthControl.ValueChanged += new System.EventHandler(this.LineWidthControl_ValueChanged);
			// 
			// _lineWidthLabel
			// 
			resources.ApplyResources(this._lineWidthLabel, "lineWidthLabel");
			this._lineWidthLabel.Name = "lineWidthLabel";
			// 
			// _barWidthTrackBar
			// 
			resources.ApplyResources(this._barWidthTrackBar, "barWidthTrackBar");
			this._barWidthTrackBar.Name = "barWidthTrackBar";
			this._barWidthTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
			this._barWidthTrackBar.Scroll += new System.EventHandler(this.BarWidthTrackBar_Scroll);
			// 
			// _barWidthLabel
			// 
			resources.ApplyResources(this._barWidthLabel, "barWidthLabel");
			this._barWidthLabel.Name = "barWidthLabel";
			// 
			// linesSectionTitleLabel
			// 
			resources.ApplyResources(this.linesSectionTitleLabel, "linesSectionTitleLabel");
			this.linesSectionTitleLabel.Name = "linesSectionTitleLabel";
			// 
			// barsSectionTitleLabel
			// 
			resources.ApplyResources(this.barsSectionTitleLabel, "barsSectionTitleLabel");
			this.barsSectionTitleLabel.Name = "barsSectionTitleLabel";
			// 
			// CombinationChartAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._reverseSegmentOrderCheckBox);
			this.Controls.Add(this._useSeparateColorForMarkedItems);
			this.Controls.Add(this._transparencyLabel);
			this.Controls.Add(this._transparencyTrackBar);
			this.Controls.Add(this._steppedLinesCheckBox);
			this.Controls.Add(this._timeSeriesOptionsControl);
			this.Controls.Add(this._stackedRadioButton);
			this.Controls.Add(this._sideBySideRadioButton);
			this.Controls.Add(this._stackingLabel);
			this.Controls.Add(this._sortSeriesComboBox);
			this.Controls.Add(this._sortSeriesLabel);
			this.Controls.Add(this._breakLinesOnEmptyCheckBox);
			this.Controls.Add(this._lineMarkerSizeTrackBar);
			this.Controls.Add(this._lineMarkerSizeLabel);
			this.Controls.Add(this._showLineMarkersCheckBox);
			this.Controls.Add(this._lineWidthControl);
			this.Controls.Add(this._lineWidthLabel);
			this.Controls.Add(this._barWidthTrackBar);
			this.Controls.Add(this._barWidthLabel);
			this.Controls.Add(this.linesSectionTitleLabel);
			this.Controls.Add(this.barsSectionTitleLabel);
			this.Name = "CombinationChartAppearancePropertyPage";
			((System.ComponentModel.ISupportInitialize)(this._transparencyTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._lineMarkerSizeTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._lineWidthControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._barWidthTrackBar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Windows Forms Designer generated code

		/// <summary>
		/// Pairs a category key with its display title.
		/// </summary>
		private class SeriesListItem
		{
			public SeriesListItem(CategoryKey key, string title)
			{
				Key = key;
				Title = title;
			}

			public CategoryKey Key { get; set; }
			public string Title { get; set; }
		}

		#region Component designer declarations

		/// <summary>
		/// Disposed in Dispose when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private LabelWithDivider barsSectionTitleLabel;
		private LabelWithDivider linesSectionTitleLabel;
		private System.Windows.Forms.Label _barWidthLabel;
		private System.Windows.Forms.TrackBar _barWidthTrackBar;
		private System.Windows.Forms.Label _lineWidthLabel;
		private System.Windows.Forms.NumericUpDown _lineWidthControl;
		private System.Windows.Forms.CheckBox _showLineMarkersCheckBox;
		private System.Windows.Forms.Label _lineMarkerSizeLabel;
		private System.Windows.Forms.TrackBar _lineMarkerSizeTrackBar;
		private System.Windows.Forms.CheckBox _breakLinesOnEmptyCheckBox;
		private System.Windows.Forms.Label _sortSeriesLabel;
		private Elteno.Dxp.Forms.Visuals.Plots.SortOrderComboBox _sortSeriesComboBox;
		private System.Windows.Forms.RadioButton _stackedRadioButton;
		private System.Windows.Forms.RadioButton _sideBySideRadioButton;
		private System.Windows.Forms.Label _stackingLabel;
		private Elteno.Dxp.Forms.Visuals.Plots.TimeSeriesOptionsControl _timeSeriesOptionsControl;
		private System.Windows.Forms.CheckBox _steppedLinesCheckBox;
		private System.Windows.Forms.Label _transparencyLabel;
		private System.Windows.Forms.TrackBar _transparencyTrackBar;
		private System.Windows.Forms.CheckBox _useSeparateColorForMarkedItems;
		private System.Windows.Forms.CheckBox _reverseSegmentOrderCheckBox;

		#endregion Component designer declarations

	}
}
