/*
 * A WinForms editor for a compound annual growth rate snippet with an axis picker, a numeric
 * "Distance" field, formatting, hide-empty-values and filter-rule controls. Invalidate matches the
 * expression, refreshes each child control from the visualization and adapter, and copies the
 * matched Distance constant into the up-down. Changing the up-down writes the value back into the
 * same match and passes the rebuilt expression to the callback stored by Invalidate.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	[DoNotUseOutsideAssembly]
	internal class CompoundAnnualGrowthRateSnippetControl : UserControl, IExpressionSnippetControl
	{
		private readonly CompoundAnnualGrowthRate model;
		private readonly Action<string, DocumentNode> showPropertyPageCallback;
		private FilterRuleCollection filterRules;
		private ExpressionPatternMatch match;
		private Action<AxisExpressionParsed> setExpressionCallback;
		private ScaleAxis scaleAxis;

		private IContainer components;
		private Label label2;
		private AxisNameComboBox axisNameComboBox;
		private Label label3;
		private NumericUpDown distanceNumericUpDown;
		private DropDownButton formattingButton;
		private HideEmptyValuesButton hideEmptyValuesButton;
		private Button showHideRulePropertiesButton;

		public CompoundAnnualGrowthRateSnippetControl(CompoundAnnualGrowthRate model, Action<string, DocumentNode> showPropertyPageCallback)
			: this()
		{
			this.model = model;
			this.showPropertyPageCallback = showPropertyPageCallback;
			// Set after this(), so it replaces the null that InitializeComponent assigns.
			axisNameComboBox.OnAxisChangedCallback = CompoundAnnualGrowthRate.AssignYearLevelColumnName;
		}

		private CompoundAnnualGrowthRateSnippetControl()
		{
			InitializeComponent();
			// Widened to the full int range so any Distance in the match can be shown; a Value
			// outside Minimum and Maximum would make NumericUpDown throw.
			distanceNumericUpDown.Maximum = int.MaxValue;
			distanceNumericUpDown.Minimum = int.MinValue;
		}

		public Control Instance
		{
			get { return this; }
		}

		public string TypeId
		{
			get { return model.TypeId; }
		}

		public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback)
		{
			// Stored before matching, so a failed match still replaces the callback.
			setExpressionCallback = callback;
			ExpressionPatternMatch newMatch;
			if (!model.TryMatch(expression, out newMatch))
			{
				return;
			}
			match = newMatch;
			scaleAxis = adapter.Node as ScaleAxis;
			formattingButton.Enabled = scaleAxis != null;
			// The rules button is enabled only when the visualization supplies filter rules, and
			// ShowRulesPropertyPage opens those stored rules.
			showHideRulePropertiesButton.Enabled = visualization.TryGetFilterRules(out filterRules);
			axisNameComboBox.Invalidate(visualization, adapter, match, callback);
			hideEmptyValuesButton.Invalidate(visualization, adapter);

			int distance;
			// Without a "Distance" constant the up-down keeps its earlier value.
			if (!match.TryGetConstant("Distance", out distance))
			{
				return;
			}
			// Detached while Value is set so that loading the value does not fire the handler and
			// emit an expression.
			distanceNumericUpDown.ValueChanged -= DistanceNumericUpDownOnValueChanged;
			distanceNumericUpDown.Value = distance;
			distanceNumericUpDown.ValueChanged += DistanceNumericUpDownOnValueChanged;
		}

		private void FormattingButtonDropDownOpening(object sender, CancelEventArgs e)
		{
			e.Cancel = false;
			if (scaleAxis == null)
			{
				e.Cancel = true;
				return;
			}
			ContextMenuStrip menu = formattingButton.ContextMenuStrip;
			menu.Items.Clear();

			FormattingFormsAdapter.CreateFormattingSubMenu(menu.Items, scaleAxis, match, (s, c) => showPropertyPageCallback(s, c.Target));
		}

		private void DistanceNumericUpDownOnValueChanged(object sender, EventArgs eventArgs)
		{
			// The decimal Value is cast to int; with the default zero decimal places it is always
			// whole.
			match.AssignValue("Distance", (int)distanceNumericUpDown.Value);
			setExpressionCallback(AxisExpressionParsed.Continuous(match.CreateExpression()));
		}

		private void ShowRulesPropertyPage(object sender, EventArgs e)
		{
			// Passes a null name with the filter rules stored by the last Invalidate.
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

		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CompoundAnnualGrowthRateSnippetControl));
			label2 = new Label();
			axisNameComboBox = new AxisNameComboBox();
			label3 = new Label();
			distanceNumericUpDown = new NumericUpDown();
			formattingButton = new DropDownButton();
			hideEmptyValuesButton = new HideEmptyValuesButton();
			showHideRulePropertiesButton = new Button();
			((ISupportInitialize)distanceNumericUpDown).BeginInit();
			SuspendLayout();

			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";

			axisNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			axisNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(axisNameComboBox, "axisNameComboBox");
			axisNameComboBox.Name = "axisNameComboBox";
			axisNameComboBox.OnAxisChangedCallback = null;

			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";

			resources.ApplyResources(distanceNumericUpDown, "distanceNumericUpDown");
			distanceNumericUpDown.Name = "distanceNumericUpDown";

			resources.ApplyResources(formattingButton, "formattingButton");
			formattingButton.Name = "formattingButton";
			formattingButton.UseVisualStyleBackColor = true;
			formattingButton.DropDownOpening += FormattingButtonDropDownOpening;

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
			Controls.Add(formattingButton);
			Controls.Add(distanceNumericUpDown);
			Controls.Add(label3);
			Controls.Add(axisNameComboBox);
			Controls.Add(label2);
			Name = "CompoundAnnualGrowthRateSnippetControl";
			((ISupportInitialize)distanceNumericUpDown).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
