/*
 * Dialog for hierarchical clustering options. Three combo boxes list enum member names, which
 * Parse turns back into values. The replacement and normalization boxes list fixed texts whose
 * positions map to factory calls in the EmptyValueReplacement and Normalization getters, and back
 * to positions in Init. A caller passes the settings to the constructor, calls Init for the heat
 * map options, shows the dialog and then reads the getters, each of which builds a new object from
 * the current controls. UpdateControls enables the number boxes that the current choices use and
 * gates OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Computations.Clustering;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Edits the settings of a hierarchical clustering: the distance measure, the clustering
	/// method, the ordering weight, how empty values are replaced and how values are normalized.
	/// </summary>
	internal sealed class EditClusteringSettingsForm : Form
	{
		/// <summary>
		/// Positions 0 to 3 must match the cases in EmptyValueReplacement and Init; reordering
		/// these texts changes which replacement is built.
		/// </summary>
		private static readonly string[] ReplacementNames = { "Constant value", "Column average", "Row average", "Row interpolation" };
		/// <summary>
		/// Position 0 means no normalization and yields null; positions 2 and 3 are the only ones
		/// that read the percentage box.
		/// </summary>
		private static readonly string[] NormalizationNames = { "None", "Normalization by mean", "Normalization by trimmed mean", "Normalization by percentile", "Scale between 0 and 1", "Subtract the mean", "Subtract the median", "Z-score calculation", "Normalization by standard deviation" };

		/// <summary>
		/// Items are the enum's member names, so a selected item parses straight back to its value.
		/// </summary>
		private readonly ComboBox measureComboBox = NewComboBox(Enum.GetNames(typeof(HierarchicalClusteringSimilarityDistanceMeasure)));
		private readonly ComboBox methodComboBox = NewComboBox(Enum.GetNames(typeof(HierarchicalClusteringMethod)));
		private readonly ComboBox weightComboBox = NewComboBox(Enum.GetNames(typeof(HierarchicalClusteringOrderingWeight)));
		private readonly ComboBox replacementComboBox = NewComboBox(ReplacementNames);
		/// <summary>
		/// Enabled only while the constant replacement is chosen; its value is converted to double
		/// when the replacement is built.
		/// </summary>
		private readonly NumericUpDown constantUpDown = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 4 };
		private readonly ComboBox normalizationComboBox = NewComboBox(NormalizationNames);
		/// <summary>
		/// Starts at 10 and keeps that value unless Init shows a trimmed mean or percentile
		/// normalization.
		/// </summary>
		private readonly NumericUpDown percentageUpDown = new NumericUpDown { Minimum = 0, Maximum = 100, DecimalPlaces = 2, Value = 10 };
		private readonly Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };

		/// <summary>
		/// Creates the form showing <paramref name="settings"/>.
		/// </summary>
		public EditClusteringSettingsForm(HierarchicalClusteringSettings settings)
		{
			Text = "Edit Clustering Settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 250);
			AddRow(0, "Distance measure:", measureComboBox);
			AddRow(1, "Clustering method:", methodComboBox);
			AddRow(2, "Ordering weight:", weightComboBox);
			AddRow(3, "Empty value replacement:", replacementComboBox);
			AddRow(4, "Constant value:", constantUpDown);
			AddRow(5, "Normalization:", normalizationComboBox);
			AddRow(6, "Percentage:", percentageUpDown);
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 215) };
			okButton.Location = new Point(252, 215);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
			// With null settings, each of the three boxes stays on the first name returned by
			// Enum.GetNames.
			if (settings != null)
			{
				measureComboBox.SelectedItem = settings.SimilarityDistanceMeasure.ToString();
				methodComboBox.SelectedItem = settings.ClusteringMethod.ToString();
				weightComboBox.SelectedItem = settings.OrderingWeight.ToString();
			}

			// The weight box has no handler because it affects no enabled state; the final
			// UpdateControls covers the selections made above.
			measureComboBox.SelectedIndexChanged += delegate { UpdateControls(); };
			methodComboBox.SelectedIndexChanged += delegate { UpdateControls(); };
			replacementComboBox.SelectedIndexChanged += delegate { UpdateControls(); };
			normalizationComboBox.SelectedIndexChanged += delegate { UpdateControls(); };
			UpdateControls();
		}

		/// <summary>
		/// Gets the clustering settings chosen.
		/// </summary>
		public HierarchicalClusteringSettings Settings
		{
			get
			{
				// A new settings object is built from the current selections on every access.
				return new HierarchicalClusteringSettings(
					Parse<HierarchicalClusteringSimilarityDistanceMeasure>(measureComboBox),
					Parse<HierarchicalClusteringMethod>(methodComboBox),
					Parse<HierarchicalClusteringOrderingWeight>(weightComboBox));
			}
		}

		/// <summary>
		/// Gets the empty value replacement chosen.
		/// </summary>
		public HeatMapEmptyValueReplacement EmptyValueReplacement
		{
			get
			{
				// Position 3 gives row interpolation, and so does any position not listed.
				switch (replacementComboBox.SelectedIndex)
				{
					case 0: return HeatMapEmptyValueReplacement.CreateConstantEmptyValueReplacement((double)constantUpDown.Value);
					case 1: return HeatMapEmptyValueReplacement.CreateColumnAverageEmptyValueReplacement();
					case 2: return HeatMapEmptyValueReplacement.CreateRowAverageEmptyValueReplacement();
					default: return HeatMapEmptyValueReplacement.CreateRowInterpolationEmptyValueReplacement();
				}
			}
		}

		/// <summary>
		/// Gets the normalization chosen; null when values are not normalized.
		/// </summary>
		public HeatMapNormalization Normalization
		{
			get
			{
				// Read in every case but passed on only by positions 2 and 3; with the default
				// value, a trimmed mean normalization gets 10.
				double percentage = (double)percentageUpDown.Value;
				switch (normalizationComboBox.SelectedIndex)
				{
					case 1: return HeatMapNormalization.CreateMeanNormalization();
					case 2: return HeatMapNormalization.CreateTrimmedMeanNormalization(percentage);
					case 3: return HeatMapNormalization.CreatePercentileNormalization(percentage);
					case 4: return HeatMapNormalization.CreateScaleBetween0And1Normalization();
					case 5: return HeatMapNormalization.CreateSubtractMeanNormalization();
					case 6: return HeatMapNormalization.CreateSubtractMedianNormalization();
					case 7: return HeatMapNormalization.CreateZScoreCalculationNormalization();
					case 8: return HeatMapNormalization.CreateStandardDeviationNormalization();
					default: return null;
				}
			}
		}

		/// <summary>
		/// Shows the empty value replacement and the normalization to edit.
		/// </summary>
		public void Init(HeatMapEmptyValueReplacement emptyValueReplacement, HeatMapNormalization normalization)
		{
			// Setting SelectedIndex fires the handlers, and the last call keeps the enabled states
			// right even when no selection changed. A null or unrecognized replacement leaves the
			// replacement box as it was, while a null normalization selects None.
			var constant = emptyValueReplacement as HeatMapEmptyValueReplacementConstant;
			if (constant != null)
			{
				replacementComboBox.SelectedIndex = 0;
				// The constant box is filled only for this kind; for the other kinds it keeps its
				// earlier value.
				constantUpDown.Value = (decimal)constant.Value;
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementColumnAverage)
			{
				replacementComboBox.SelectedIndex = 1;
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementRowAverage)
			{
				replacementComboBox.SelectedIndex = 2;
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementRowInterpolation)
			{
				replacementComboBox.SelectedIndex = 3;
			}

			if (normalization is HeatMapNormalizationMean) normalizationComboBox.SelectedIndex = 1;
			else if (normalization is HeatMapNormalizationTrimmedMean trimmed) { normalizationComboBox.SelectedIndex = 2; percentageUpDown.Value = (decimal)trimmed.Percentage; }
			else if (normalization is HeatMapNormalizationPercentile percentile) { normalizationComboBox.SelectedIndex = 3; percentageUpDown.Value = (decimal)percentile.Percentage; }
			else if (normalization is HeatMapNormalizationScaleBetween0And1) normalizationComboBox.SelectedIndex = 4;
			else if (normalization is HeatMapNormalizationSubtractMean) normalizationComboBox.SelectedIndex = 5;
			else if (normalization is HeatMapNormalizationSubtractMedian) normalizationComboBox.SelectedIndex = 6;
			else if (normalization is HeatMapNormalizationZScoreCalculation) normalizationComboBox.SelectedIndex = 7;
			else if (normalization is HeatMapNormalizationStandardDeviation) normalizationComboBox.SelectedIndex = 8;
			else normalizationComboBox.SelectedIndex = 0;

			UpdateControls();
		}

		/// <summary>
		/// DropDownList limits the selection to the given items, and selecting the first item means
		/// Parse never sees a null item as long as the array is not empty.
		/// </summary>
		private static ComboBox NewComboBox(string[] items)
		{
			var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			comboBox.Items.AddRange(items);
			comboBox.SelectedIndex = 0;
			return comboBox;
		}

		/// <summary>
		/// Enum.Parse is case-sensitive here and matches the exact names that NewComboBox added.
		/// </summary>
		private static T Parse<T>(ComboBox comboBox)
		{
			return (T)Enum.Parse(typeof(T), (string)comboBox.SelectedItem);
		}

		/// <summary>
		/// Rows are 28 pixels apart and each label sits 3 pixels below its control. Row 2 puts the
		/// label at y 69 and the control at y 66; row 6 places its control at y 178, above the
		/// buttons at y 215.
		/// </summary>
		private void AddRow(int row, string text, Control control)
		{
			Controls.Add(new Label { Text = text, AutoSize = true, Location = new Point(10, 13 + row * 28) });
			control.Location = new Point(170, 10 + row * 28);
			control.Width = 238;
			Controls.Add(control);
		}

		private void UpdateControls()
		{
			// For example, Constant value (position 0) enables the constant box, and Percentile
			// (position 3) enables the percentage box.
			constantUpDown.Enabled = replacementComboBox.SelectedIndex == 0;
			percentageUpDown.Enabled = normalizationComboBox.SelectedIndex == 2 || normalizationComboBox.SelectedIndex == 3;
			// Ward's method requires the half square Euclidean distance.
			okButton.Enabled = Parse<HierarchicalClusteringMethod>(methodComboBox) != HierarchicalClusteringMethod.WardsMethod
				|| Parse<HierarchicalClusteringSimilarityDistanceMeasure>(measureComboBox) == HierarchicalClusteringSimilarityDistanceMeasure.HalfSquareEuclidean;
		}
	}
}
