/*
 * Editor panel for a difference snippet: axis and hierarchy-level combo boxes, a numeric distance
 * field, a hide-empty-values button and a button opening the filter-rule property page. Invalidate
 * stores the change callback, the match and the filter rules, and it refreshes the child controls.
 * The distance handler later rebuilds the expression from that stored match. A non-matching
 * expression changes only the stored callback.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.ExpressionAdapter;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	using Elteno.Dxp.Application.ExpressionAdapter;

	[DoNotUseOutsideAssembly]
	internal class DifferenceSnippetControl : UserControl, IExpressionSnippetControl
	{
		readonly Difference model;
		readonly Action<string, DocumentNode> showPropertyPageCallback;
		Action<AxisExpressionParsed> setExpressionCallback;
		ExpressionPatternMatch match;
		FilterRuleCollection filterRules;
		System.ComponentModel.IContainer components = null;
		Label label2;
		AxisNameComboBox axisNameComboBox;
		NumericUpDown distanceNumericUpDown;
		Label label3;
		AxisHierarcyLevelNameComboBox axisHierarchyLevelNameComboBox;
		Label label1;
		HideEmptyValuesButton hideEmptyValuesButton;
		Button showHideRulePropertiesButton;

		public DifferenceSnippetControl(Difference model, Action<string, DocumentNode> showPropertyPageCallback)
			: this()
		{
			this.model = model;
			this.showPropertyPageCallback = showPropertyPageCallback;
		}

		DifferenceSnippetControl()
		{
			InitializeComponent();

			// These bounds span all ints, so any stored Distance, such as -3, fits into Value and
			// back through the int cast.
			distanceNumericUpDown.Maximum = Int32.MaxValue;
			distanceNumericUpDown.Minimum = Int32.MinValue;
		}

		public System.Windows.Forms.Control Instance
		{
			get { return this; }
		}

		public string TypeId
		{
			get { return model.TypeId; }
		}

		public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback)
		{
			setExpressionCallback = callback;

			ExpressionPatternMatch newMatch;
			if (!model.TryMatch(expression, out newMatch))
				return;
			match = newMatch;

			// The rules are kept for ShowRulesPropertyPage, which stays unreachable while the
			// button is disabled.
			showHideRulePropertiesButton.Enabled = visualization.TryGetFilterRules(out filterRules);

			axisNameComboBox.Invalidate(visualization, adapter, match, callback);
			axisHierarchyLevelNameComboBox.Invalidate(visualization, match, callback);
			hideEmptyValuesButton.Invalidate(visualization, adapter);

			int distance;
			if (!match.TryGetConstant("Distance", out distance))
				return;

			// Removing the handler while setting Value prevents a change event from sending the
			// unchanged expression back.
			distanceNumericUpDown.ValueChanged -= DistanceNumericUpDownOnValueChanged;
			distanceNumericUpDown.Value = distance;
			distanceNumericUpDown.ValueChanged += DistanceNumericUpDownOnValueChanged;
		}

		void DistanceNumericUpDownOnValueChanged(object sender, EventArgs eventArgs)
		{
			// For example, a new value of 2 becomes the Distance constant in the match, and the
			// regenerated expression is reported as continuous.
			match.AssignValue("Distance", (int) distanceNumericUpDown.Value);
			setExpressionCallback(AxisExpressionParsed.Continuous(match.CreateExpression()));
		}

		void ShowRulesPropertyPage(object sender, EventArgs e)
		{
			showPropertyPageCallback(null, filterRules);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(DifferenceSnippetControl));
			label2 = new Label();
			axisNameComboBox = new AxisNameComboBox();
			distanceNumericUpDown = new NumericUpDown();
			label3 = new Label();
			axisHierarchyLevelNameComboBox = new AxisHierarcyLevelNameComboBox();
			label1 = new Label();
			hideEmptyValuesButton = new HideEmptyValuesButton();
			showHideRulePropertiesButton = new Button();
			((System.ComponentModel.ISupportInitialize) distanceNumericUpDown).BeginInit();
			SuspendLayout();
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			axisNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			axisNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(axisNameComboBox, "axisNameComboBox");
			axisNameComboBox.Name = "axisNameComboBox";
			axisNameComboBox.OnAxisChangedCallback = null;
			resources.ApplyResources(distanceNumericUpDown, "distanceNumericUpDown");
			distanceNumericUpDown.Name = "distanceNumericUpDown";
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			axisHierarchyLevelNameComboBox.DisplayMember = "DisplayName";
			axisHierarchyLevelNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			axisHierarchyLevelNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(axisHierarchyLevelNameComboBox, "axisHierarchyLevelNameComboBox");
			axisHierarchyLevelNameComboBox.Name = "axisHierarchyLevelNameComboBox";
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			resources.ApplyResources(hideEmptyValuesButton, "hideEmptyValuesButton");
			hideEmptyValuesButton.Name = "hideEmptyValuesButton";
			hideEmptyValuesButton.UseVisualStyleBackColor = true;
			showHideRulePropertiesButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(showHideRulePropertiesButton, "showHideRulePropertiesButton");
			showHideRulePropertiesButton.Image = Resources.AxisExpressionVisualizationProperties;
			showHideRulePropertiesButton.Name = "showHideRulePropertiesButton";
			showHideRulePropertiesButton.UseVisualStyleBackColor = true;
			showHideRulePropertiesButton.Click += ShowRulesPropertyPage;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(showHideRulePropertiesButton);
			Controls.Add(hideEmptyValuesButton);
			Controls.Add(axisHierarchyLevelNameComboBox);
			Controls.Add(label1);
			Controls.Add(label3);
			Controls.Add(distanceNumericUpDown);
			Controls.Add(axisNameComboBox);
			Controls.Add(label2);
			Name = "DifferenceSnippetControl";
			((System.ComponentModel.ISupportInitialize) distanceNumericUpDown).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
