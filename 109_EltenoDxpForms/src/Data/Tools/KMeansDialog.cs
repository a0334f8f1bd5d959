/*
 * Lets the user set up a k-means run on a line chart: pick the chart, the maximum cluster count
 * and the distance measure, and choose whether results go to a new column or reuse an earlier
 * run's cluster column. The constructor fills the chart combo and selects an item, which fires
 * SelectedLineChartChanged. That handler rebuilds the list of earlier runs on the chart's table,
 * picks the result mode and calls ValidateDialogSettings. ValidateDialogSettings stores its
 * findings in validationResults, which Ok turns into confirmation boxes before writing the
 * settings into state.Current. Cancel, and updating an earlier run, remove the calculation that
 * state.Current held at construction from the document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Tools
{
	[DoNotUseOutsideAssembly]
	internal class KMeansDialog : PromptControl
	{
		/// <summary>
		/// Prompt model shared with the caller; Ok writes the chosen calculation back into its
		/// Current property.
		/// </summary>
		private readonly KMeansPromptModel state;
		/// <summary>
		/// Calculation held by state.Current when the dialog opened; it is the target in create-new
		/// mode and is removed from the document on Cancel or when an earlier run is reused.
		/// </summary>
		private readonly KMeansCalculation newExecution;
		/// <summary>
		/// Replaced on every ValidateDialogSettings call; Ok reads its Errors and Warnings.
		/// </summary>
		private CalculationSettingsValidationResult validationResults;
		/// <summary>
		/// Base name from which a unique column name is derived each time the selected chart
		/// changes.
		/// </summary>
		private readonly string suggestedNewName;

		/// <summary>
		/// Builds the designer controls and title; reached only through the public constructor.
		/// </summary>
		private KMeansDialog()
		{
			this.InitializeComponent();
			this.Title = Resources.KMeans_Title;
		}

		public KMeansDialog(KMeansPromptModel state)
			: this()
		{
			Robustness.ValidateArgumentNotNull("state", state);
			this.state = state;
			newExecution = state.Current;
			suggestedNewName = state.Current.Name;
			validationResults = new CalculationSettingsValidationResult();
			// With an empty chart list the combo gets no items, so SelectedLineChartChanged never
			// runs and the controls keep their designer state.
			if (state.LineCharts.Count < 1)
			{
				//this is handled in CancelLoad
				return;
			}
			comboBoxLineCharts.Enabled = true;
			radioCreateNew.Enabled = true;
			distanceMeasureComboBox.Enabled = true;
			MaxNumberOfClusters.Value = ((KMeansCalculation)newExecution).CalculationSettings.MaxClusterCount;
			// Index 0 stands for "correlation" and any other stored measure maps to index 1; Ok
			// maps back with 0 to "correlation" and otherwise "euclidean".
			distanceMeasureComboBox.SelectedIndex = ((KMeansCalculation)newExecution).CalculationSettings.DistanceMeasure == "correlation" ? 0 : 1;

			// Stays -1 unless the active visual shows one of the listed charts. For example, with
			// three charts and the second one active it becomes 1; with no match Math.Max falls
			// back to 0. Setting SelectedIndex fires SelectedLineChartChanged.
			int selectedIndex = -1;
			Visual selectedVisual = state.Document.ActiveVisualReference;
			foreach (LineChart lineChart in state.LineCharts)
			{
				comboBoxLineCharts.Items.Add(new KMeansLineSimilarityDialogHelper.LineChartComboBoxItem(lineChart));
				// The object casts force a reference comparison between the chart and the visual's
				// content.
				if (selectedVisual != null && (object)lineChart == (object)selectedVisual.InternalContent)
				{
					selectedIndex = comboBoxLineCharts.Items.Count - 1;
				}
			}
			comboBoxLineCharts.SelectedIndex = Math.Max(selectedIndex, 0);
		}

		/// <summary>
		/// Returning true after the message stops the prompt from loading when there is no chart to
		/// cluster.
		/// </summary>
		public override bool CancelLoad(PromptForm parent)
		{
			if (state.LineCharts.Count < 1)
			{
				MessageBoxUtilities.ShowLocalized(parent, MessageBoxIcon.Exclamation, Resources.KMeansNoValidLineCharts);
				return true;
			}
			return base.CancelLoad(parent);
		}

		#region Methods

		/// <summary>
		/// Drops the pending calculation from the document so an abandoned prompt leaves nothing
		/// behind.
		/// </summary>
		public override void Cancel()
		{
			base.Cancel();
			state.Document.Calculations.InternalRemove(newExecution);
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Returning false keeps the dialog open; returning true means state.Current holds fully
		/// updated settings.
		/// </summary>
		public override bool Ok()
		{
			if (!IsValid)
			{
				return false;
			}
			LineChart lineChart = SelectedLineChart;
			if (radioCreateNew.Checked)
			{
				// The trimmed name is checked against the root table's column names; on a clash a
				// unique variant is made, and the user must accept it with OK.
				String correctedColumnName = newColumnNameTextBox.Text.Trim();
				if (!NameString.IsValidUniqueName(correctedColumnName, newExecution.CalculationSettings.CrossMatrixProvider.GetRootDataTable().Columns.Names))
				{
					correctedColumnName = NameString.CreateUniqueName(correctedColumnName, newExecution.CalculationSettings.CrossMatrixProvider.GetRootDataTable().Columns.Names);
					if (MessageBoxUtilities.ShowLocalized(this, Resources.LineSimilarityWarningBoxCaption, MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1,
						MessageBoxIcon.Warning, Localization.Format(Resources.WarningOutputColumnExsists, correctedColumnName)) != System.Windows.Forms.DialogResult.OK)
					{
						return false;
					}
				}
				// Every warning must be answered Yes; any other answer aborts Ok.
				foreach (String warning in validationResults.Warnings)
				{
					if (MessageBoxUtilities.ShowLocalized(this, Resources.KMeansWarningBoxCaption, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1,
						MessageBoxIcon.Warning, warning) != System.Windows.Forms.DialogResult.Yes)
					{
						return false;
					}
				}

				state.Current = newExecution;
				state.Current.SetName(correctedColumnName);
			}
			else if (radioUpdateExisting.Checked)
			{
				//the selected item must be valid or otherwise we wouldn't end up in this code
				KMeansCalculation execution = (existingKMeansExecutions.SelectedItem as KMeansCalculation);
				// Errors and warnings are only shown when the chosen run already has a cluster
				// column. The error loop returns on the first error, so any error blocks Ok.
				if (execution.CalculationResults.ClusterColumn != null)
				{
					foreach (String error in validationResults.Errors)
					{
						MessageBoxUtilities.ShowLocalized(this, Resources.KMeansWarningBoxCaption, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1,
							MessageBoxIcon.Warning, error);
						return false;
					}
					foreach (String warning in validationResults.Warnings)
					{
						if (MessageBoxUtilities.ShowLocalized(this, Resources.KMeansWarningBoxCaption, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1,
							MessageBoxIcon.Warning, warning) != System.Windows.Forms.DialogResult.Yes)
						{
							return false;
						}
					}
					// References to the earlier cluster column are removed from the selected chart
					// before that run is reused.
					KMeansLineSimilarityToolHelper.RemoveReferences(lineChart, execution.CalculationResults.ClusterColumn);
				}

				// Switches to the chosen earlier run and discards the unused pending calculation
				// from the document.
				state.Current = existingKMeansExecutions.SelectedItem as KMeansCalculation;
				state.Document.Calculations.InternalRemove(newExecution);
			}
			// Settings go into whichever calculation state.Current now holds. StartTime is the key
			// SelectedLineChartChanged later sorts runs by.
			KMeansCalculationSettings settings = state.Current.CalculationSettings;
			settings.SetInputLineChart(lineChart);
			settings.TargetTableReference = lineChart.Data.DataTableReference;
			settings.MaxClusterCount = (int)MaxNumberOfClusters.Value;
			settings.DistanceMeasure = distanceMeasureComboBox.SelectedIndex == 0 ? "correlation" : "euclidean";
			settings.StartTime = DateTime.Now;
			return true;
		}

		/// <summary>
		/// Fires whenever the chart selection changes, including the constructor's initial
		/// selection. It resets the name, list, mode and cluster settings for the new chart.
		/// </summary>
		private void SelectedLineChartChanged(object sender, EventArgs e)
		{
			newExecution.CalculationSettings.SetInputLineChart(SelectedLineChart);
			// The suggested name is made unique against the new chart's root table columns.
			newColumnNameTextBox.Text = NameString.CreateUniqueName(suggestedNewName, newExecution.CalculationSettings.MatrixProvider.MatrixProvider.GetRootDataTable().Columns.Names);
			existingKMeansExecutions.Items.Clear();
			DataTable table = SelectedLineChart.Data.DataTableReference;

			List<KMeansCalculation> existingCalcs = new List<KMeansCalculation>(state.Calculations);
			List<DateTime> timeList = new List<DateTime>(existingCalcs.Count);
			foreach (KMeansCalculation execution in existingCalcs)
			{
				timeList.Add(execution.CalculationSettings.StartTime);
			}

			//We sort the list so that the execution closest to now is at the top
			Sorter.Sort<DateTime, KMeansCalculation>(timeList, existingCalcs, 0, existingCalcs.Count, Comparer<DateTime>.Default, SorterPolicy.Stable);
			// The stable sort orders both lists by StartTime ascending, and reversing puts the
			// newest first. For example, runs started at 9:00, 11:00 and 10:00 end up ordered
			// 11:00, 10:00, 9:00.
			existingCalcs.Reverse();
			foreach (KMeansCalculation execution in existingCalcs)
			{
				// Only earlier runs on the same target table that already produced a cluster
				// column are offered, never the pending calculation itself.
				if (!execution.Equals(newExecution) && execution.CalculationSettings.TargetTableReference == table &&
					execution.CalculationResults.ClusterColumn != null)
				{
					existingKMeansExecutions.Items.Add(execution);
				}
			}
			Boolean existingExecutionsExists = existingKMeansExecutions.Items.Count > 0;
			radioUpdateExisting.Enabled = existingExecutionsExists;
			if (existingExecutionsExists)
			{
				// The newest run is the default, but a run whose cluster column is one of the
				// chart's trellis panel columns takes precedence.
				existingKMeansExecutions.SelectedIndex = 0;

				//if we find a execution that is applicable to the new line chart instead we activate that one
				if (SelectedLineChart != null)
				{
					HashSet<DataColumn> trellisColumns = KMeansLineSimilarityToolHelper.TrellisPanelColumns(SelectedLineChart);
					int index = 0;
					foreach (KMeansCalculation execution in existingKMeansExecutions.Items)
					{
						if (execution.CalculationResults.ClusterColumn != null && trellisColumns.Contains(execution.CalculationResults.ClusterColumn))
						{
							existingKMeansExecutions.SelectedIndex = index;
							break;
						}
						index++;
					}
				}

				// Checking this radio button unchecks radioCreateNew, whose CheckedChanged handler
				// also copies the selected run's settings and revalidates.
				radioUpdateExisting.Checked = true;
				MaxNumberOfClusters.Value = ((KMeansCalculation)existingKMeansExecutions.SelectedItem).CalculationSettings.MaxClusterCount;
				distanceMeasureComboBox.SelectedIndex = ((KMeansCalculation)existingKMeansExecutions.SelectedItem).CalculationSettings.DistanceMeasure == "correlation" ? 0 : 1;
			}
			else
			{
				radioCreateNew.Checked = true;
			}

			// The chart combo is only usable when there is more than one chart to choose from.
			comboBoxLineCharts.Enabled = comboBoxLineCharts.Items.Count > 1;

			ValidateDialogSettings();
		}

		/// <summary>
		/// Only radioCreateNew has a CheckedChanged handler, so this handler covers both modes.
		/// Leaving create-new mode loads the selected run's cluster count and distance measure into
		/// the controls.
		/// </summary>
		private void radioCreateNew_CheckedChanged(Object sender, EventArgs e)
		{
			if (radioCreateNew.Checked)
			{
				newColumnNameTextBox.Enabled = true;
				existingKMeansExecutions.Enabled = false;
			}
			else
			{
				newColumnNameTextBox.Enabled = false;
				existingKMeansExecutions.Enabled = true;
				MaxNumberOfClusters.Value = ((KMeansCalculation)existingKMeansExecutions.SelectedItem).CalculationSettings.MaxClusterCount;
				distanceMeasureComboBox.SelectedIndex = ((KMeansCalculation)existingKMeansExecutions.SelectedItem).CalculationSettings.DistanceMeasure == "correlation" ? 0 : 1;
			}
			ValidateDialogSettings();
		}

		/// <summary>
		/// Need to handle this event seperatly to prevent the error provider for resetting it self
		/// when the circle in validating is re calculated
		/// </summary>
		private void NewColumnNameTextBox_TextChanged(object sender, EventArgs e)
		{
			// Uses the same trim and Unicode form C normalization as Validating. It only clears an
			// existing error here; setting errors is left to Validating.
			if (!String.IsNullOrEmpty(errorProvider.GetError(newColumnNameTextBox)) && NameString.IsValidName(newColumnNameTextBox.Text.Trim().Normalize(NormalizationForm.FormC)))
			{
				errorProvider.Clear();
				IsValid = true;
			}
		}

		/// <summary>
		/// Sets IsValid and the error mark from the normalized name; e.Cancel is not set, so focus
		/// may still leave the box.
		/// </summary>
		private void NewColumnNameTextBox_Validating(object sender, CancelEventArgs e)
		{
			if (NameString.IsValidName(newColumnNameTextBox.Text.Trim().Normalize(NormalizationForm.FormC)))
			{
				errorProvider.Clear();
				IsValid = true;
				toolTip1.SetToolTip(newColumnNameTextBox, newColumnNameTextBox.Text);
			}
			else
			{
				toolTip1.SetToolTip(newColumnNameTextBox, null);
				errorProvider.SetError(newColumnNameTextBox, Resources.ColumnNameInvalid);
				IsValid = false;
			}
		}

		private void existingKMeansExecutions_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The stored settings are copied only in update mode; in create-new mode the user's
			// control values are kept.
			if (radioUpdateExisting.Checked)
			{
				MaxNumberOfClusters.Value = ((KMeansCalculation)existingKMeansExecutions.SelectedItem).CalculationSettings.MaxClusterCount;
				distanceMeasureComboBox.SelectedIndex = ((KMeansCalculation)existingKMeansExecutions.SelectedItem).CalculationSettings.DistanceMeasure == "correlation" ? 0 : 1;
			}
			ValidateDialogSettings();
		}
		#endregion

		#region Utilities

		/// <summary>
		/// Null when nothing is selected, which can happen while item selection events are firing.
		/// </summary>
		private LineChart SelectedLineChart
		{
			get
			{
				if (comboBoxLineCharts.SelectedItem != null)
				{
					return ((KMeansLineSimilarityDialogHelper.LineChartComboBoxItem)(comboBoxLineCharts.SelectedItem)).LineChart;
				}
				return null;
			}
		}

		/// <summary>
		/// Resets validationResults, then lets the chart's calculability drive IsValid and the
		/// enabled state of the option controls. In update mode it also validates the chosen
		/// earlier run against the selected chart.
		/// </summary>
		private void ValidateDialogSettings()
		{
			validationResults = new CalculationSettingsValidationResult();
			LineChart lineChart = SelectedLineChart;
			if (lineChart == null)
			{
				return; //May happen due to item selection events
			}
			Boolean calculatable = KMeansLineSimilarityToolHelper.IsCalculatable(lineChart);
			if (calculatable)
			{
				KMeansLineSimilarityDialogHelper.RemoveComboBoxError(errorProvider, comboBoxLineCharts);
			}
			else
			{
				KMeansLineSimilarityDialogHelper.SetComboBoxError(errorProvider, comboBoxLineCharts, Resources.LineChartNotValid);
			}
			MaxNumberOfClusters.Enabled = calculatable;
			groupResultColumnOptions.Enabled = calculatable;
			labelMaxNumberClusters.Enabled = calculatable;

			IsValid = calculatable;

			if (calculatable && radioUpdateExisting.Checked)
			{
				var existing = (KMeansCalculation)existingKMeansExecutions.SelectedItem;
				LineChartMatrixProvider existingMatrixProvider = newExecution.CalculationSettings.MatrixProvider;
				LineChart originalLineChart = existingMatrixProvider.LineChartReference;
				if (originalLineChart == null || originalLineChart.PlotDataModel.View == null)
				{
					return;
				}

				// Collects, by reference, the columns a matrix for the selected chart would depend
				// on when built with a cloner for the earlier cluster column. The earlier run's
				// ValidateSettings checks these together with the filtering and marking
				// dependencies of the pending calculation's provider.
				HashSet<DataColumn> dependencies = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
				var matrixProvider = new LineChartMatrixProvider(lineChart, KMeansCalculationSettings.CreateCloner(existing.CalculationResults.ClusterColumn));
				dependencies.AddRange(matrixProvider.MatrixProvider.ColumnDependencies);
				var containsCluster = dependencies.Contains(existing.CalculationResults.ClusterColumn);
				validationResults = existing.CalculationSettings.ValidateSettings(dependencies, existingMatrixProvider.MatrixProvider.DataFilteringSelectionDependencies, existingMatrixProvider.MatrixProvider.DataMarkingSelectionDependencies);
				// When the earlier cluster column is itself an input, a warning is added if a
				// feature axis of the earlier run's chart has no match in the pending provider's
				// chart.
				if (containsCluster)
				{
					var newMatrixProvider = existing.CalculationSettings.MatrixProvider;
					if (HasFeatureAxesBeenRemoved(existingMatrixProvider.MatrixProvider.LineChart, newMatrixProvider.MatrixProvider.LineChart))
					{
						validationResults.AddWarning(Localization.Format(Resources.KMeansAxisExpressionsChanged));
					}
				}
			}
		}

		/// <summary>
		/// Returns true if either chart is null, or if any oldView feature axis has no equal plot
		/// expression among the newView axes; extra axes in newView do not count. For example, old
		/// {A,B} and new {A,C} gives true because B is missing, while old {A} and new {A,C} gives
		/// false.
		/// </summary>
		private static bool HasFeatureAxesBeenRemoved(LineChart newView, LineChart oldView)
		{
			if (newView == null || oldView == null)
			{
				return true;
			}
			foreach (Axis oldAxis in oldView.GetFeatureAxes())
			{
				Boolean found = false;
				foreach (Axis newAxis in newView.GetFeatureAxes())
				{
					if (oldAxis.PlotExpression.IsEqualTo(newAxis.PlotExpression, true, false))
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container, which owns errorProvider and toolTip1.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KMeansDialog));
			this.newColumnNameTextBox = new System.Windows.Forms.TextBox();
			this.radioCreateNew = new System.Windows.Forms.RadioButton();
			this.groupResultColumnOptions = new System.Windows.Forms.GroupBox();
			this.existingKMeansExecutions = new System.Windows.Forms.ComboBox();
			this.radioUpdateExisting = new System.Windows.Forms.RadioButton();
			this.labelMaxNumberClusters = new System.Windows.Forms.Label();
			this.MaxNumberOfClusters = new System.Windows.Forms.NumericUpDown();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.comboBoxLineCharts = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.distanceMeasureLabel = new System.Windows.Forms.Label();
			this.distanceMeasureComboBox = new System.Windows.Forms.ComboBox();
			this.groupResultColumnOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.MaxNumberOfClusters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// newColumnNameTextBox
			// 
			resources.ApplyResources(this.newColumnNameTextBox, "newColumnNameTextBox");
			this.newColumnNameTextBox.Name = "newColumnNameTextBox";
			this.newColumnNameTextBox.TextChanged += new System.EventHandler(this.NewColumnNameTextBox_TextChanged);
			this.newColumnNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.NewColumnNameTextBox_Validating);
			// 
			// radioCreateNew
			// 
			resources.ApplyResources(this.radioCreateNew, "radioCreateNew");
			this.radioCreateNew.Checked = true;
			this.radioCreateNew.Name = "radioCreateNew";
			this.radioCreateNew.TabStop = true;
			this.radioCreateNew.UseVisualStyleBackColor = true;
			this.radioCreateNew.CheckedChanged += new System.EventHandler(this.radioCreateNew_CheckedChanged);
			// 
			// groupResultColumnOptions
			// 
			resources.ApplyResources(this.groupResultColumnOptions, "groupResultColumnOptions");
			this.groupResultColumnOptions.Controls.Add(this.radioCreateNew);
			this.groupResultColumnOptions.Controls.Add(this.newColumnNameTextBox);
			this.groupResultColumnOptions.Controls.Add(this.existingKMeansExecutions);
			this.groupResultColumnOptions.Controls.Add(this.radioUpdateExisting);
			this.groupResultColumnOptions.Name = "groupResultColumnOptions";
			this.groupResultColumnOptions.TabStop = false;
			// 
			// existingKMeansExecutions
			// 
			resources.ApplyResources(this.existingKMeansExecutions, "existingKMeansExecutions");
			this.existingKMeansExecutions.DisplayMember = "Name";
			this.existingKMeansExecutions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.existingKMeansExecutions.FormattingEnabled = true;
			this.existingKMeansExecutions.Name = "existingKMeansExecutions";
			this.existingKMeansExecutions.SelectedIndexChanged += new System.EventHandler(this.existingKMeansExecutions_SelectedIndexChanged);
			// 
			// radioUpdateExisting
			// 
			resources.ApplyResources(this.radioUpdateExisting, "radioUpdateExisting");
			this.radioUpdateExisting.Name = "radioUpdateExisting";
			this.radioUpdateExisting.TabStop = true;
			this.radioUpdateExisting.UseVisualStyleBackColor = true;
			// 
			// labelMaxNumberClusters
			// 
			resources.ApplyResources(this.labelMaxNumberClusters, "labelMaxNumberClusters");
			this.labelMaxNumberClusters.Name = "labelMaxNumberClusters";
			// 
			// MaxNumberOfClusters
			// 
			resources.ApplyResources(this.MaxNumberOfClusters, "MaxNumberOfClusters");
			this.MaxNumberOfClusters.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.MaxNumberOfClusters.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.MaxNumberOfClusters.Name = "MaxNumberOfClusters";
			this.MaxNumberOfClusters.Value = new decimal(new int[] {
            6,
            0,
            0,
            0});
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// comboBoxLineCharts
			// 
			resources.ApplyResources(this.comboBoxLineCharts, "comboBoxLineCharts");
			this.comboBoxLineCharts.DisplayMember = "Title";
			this.comboBoxLineCharts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLineCharts.FormattingEnabled = true;
			this.comboBoxLineCharts.Name = "comboBoxLineCharts";
			this.comboBoxLineCharts.SelectedIndexChanged += new System.EventHandler(this.SelectedLineChartChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// distanceMeasureLabel
			// 
			resources.ApplyResources(this.distanceMeasureLabel, "distanceMeasureLabel");
			this.distanceMeasureLabel.Name = "distanceMeasureLabel";
			// 
			// distanceMeasureComboBox
			// 
			resources.ApplyResources(this.distanceMeasureComboBox, "distanceMeasureComboBox");
			this.distanceMeasureComboBox.DisplayMember = "Name";
			this.distanceMeasureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.distanceMeasureComboBox.FormattingEnabled = true;
			this.distanceMeasureComboBox.Items.AddRange(new object[] {
            resources.GetString("distanceMeasureComboBox.Items"),
            resources.GetString("distanceMeasureComboBox.Items1")});
			this.distanceMeasureComboBox.Name = "distanceMeasureComboBox";
			// 
			// KMeansDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.distanceMeasureComboBox);
			this.Controls.Add(this.distanceMeasureLabel);
			this.Controls.Add(this.comboBoxLineCharts);
			this.Controls.Add(this.MaxNumberOfClusters);
			this.Controls.Add(this.labelMaxNumberClusters);
			this.Controls.Add(this.groupResultColumnOptions);
			this.Controls.Add(this.label1);
			this.Name = "KMeansDialog";
			this.TopicId = "308000";
			this.groupResultColumnOptions.ResumeLayout(false);
			this.groupResultColumnOptions.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.MaxNumberOfClusters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Container that owns the error provider and tool tip; it is disposed in Dispose.
		/// </summary>
		private IContainer components;
		private TextBox newColumnNameTextBox;
		private RadioButton radioCreateNew;
		private GroupBox groupResultColumnOptions;
		private ComboBox existingKMeansExecutions;
		private RadioButton radioUpdateExisting;
		private Label labelMaxNumberClusters;
		/// <summary>
		/// The designer limits this to 1 through 1000 with a default of 6; Ok casts the value to
		/// int for MaxClusterCount.
		/// </summary>
		private NumericUpDown MaxNumberOfClusters;
		private ErrorProvider errorProvider;
		private ComboBox comboBoxLineCharts;
		private Label label1;
		private ToolTip toolTip1;
		private Label distanceMeasureLabel;
		/// <summary>
		/// Holds two items; index 0 is read as "correlation" and index 1 as "euclidean".
		/// </summary>
		private ComboBox distanceMeasureComboBox;

		#endregion
	}
}
