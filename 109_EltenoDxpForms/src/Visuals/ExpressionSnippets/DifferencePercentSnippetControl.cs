/*
 * Editor panel for a percent-difference snippet: axis and hierarchy-level combo boxes, a numeric
 * distance field, a formatting drop-down, a hide-empty-values button and a filter-rule button.
 * Invalidate must run before the handlers act, because it stores the callback, match, scale axis
 * and filter rules they read. Edits return as a rebuilt continuous expression through the stored
 * callback. Property pages open through the callback given at construction.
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
	internal class DifferencePercentSnippetControl : UserControl, IExpressionSnippetControl
	{
		readonly DifferencePercent model;
		readonly Action<string, DocumentNode> showPropertyPageCallback;
		Action<AxisExpressionParsed> setExpressionCallback;
		ExpressionPatternMatch match;
		ScaleAxis scaleAxis;
		FilterRuleCollection filterRules;
		System.ComponentModel.IContainer components;
		Label label2;
		AxisNameComboBox axisNameComboBox;
		NumericUpDown distanceNumericUpDown;
		Label label3;
		DropDownButton formattingButton;
		AxisHierarcyLevelNameComboBox axisHierarchyLevelNameComboBox;
		Label label1;
		HideEmptyValuesButton hideEmptyValuesButton;
		Button showHideRulePropertiesButton;

		public DifferencePercentSnippetControl(DifferencePercent model, Action<string, DocumentNode> showPropertyPageCallback)
			: this()
		{
			this.model = model;
			this.showPropertyPageCallback = showPropertyPageCallback;
		}

		DifferencePercentSnippetControl()
		{
			InitializeComponent();

			// Widening the range to the full int span lets any Distance constant, negative ones
			// included, be assigned to Value without being rejected, and keeps the handler's int
			// cast in range.
			distanceNumericUpDown.Maximum = Int32.MaxValue;
			distanceNumericUpDown.Minimum = Int32.MinValue;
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
			setExpressionCallback = callback;

			// A non-matching expression leaves match as it was, so the handlers keep a match.
			ExpressionPatternMatch newMatch;
			if (!model.TryMatch(expression, out newMatch))
				return;
			match = newMatch;

			// Formatting needs a scale axis; for any other node scaleAxis is null, so the button
			// is disabled and its opening handler cancels.
			scaleAxis = adapter.Node as ScaleAxis;
			formattingButton.Enabled = scaleAxis != null;

			showHideRulePropertiesButton.Enabled = visualization.TryGetFilterRules(out filterRules);

			axisNameComboBox.Invalidate(visualization, adapter, match, callback);
			axisHierarchyLevelNameComboBox.Invalidate(visualization, match, callback);
			hideEmptyValuesButton.Invalidate(visualization, adapter);

			// The distance handler is attached only here, so the field writes nothing back until a
			// matched expression carries a Distance constant.
			int distance;
			if (!match.TryGetConstant("Distance", out distance))
				return;

			// Detaching around the assignment stops this programmatic update from firing the
			// handler and echoing the expression back.
			distanceNumericUpDown.ValueChanged -= DistanceNumericUpDownOnValueChanged;
			distanceNumericUpDown.Value = distance;
			distanceNumericUpDown.ValueChanged += DistanceNumericUpDownOnValueChanged;
		}

		void DistanceNumericUpDownOnValueChanged(object sender, EventArgs eventArgs)
		{
			match.AssignValue("Distance", (int) distanceNumericUpDown.Value);
			setExpressionCallback(AxisExpressionParsed.Continuous(match.CreateExpression()));
		}

		void ShowRulesPropertyPage(object sender, EventArgs e)
		{
			showPropertyPageCallback(null, filterRules);
		}

		void FormattingButtonDropDownOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = false;

			if (scaleAxis == null)
			{
				e.Cancel = true;
				return;
			}

			var contextMenu = formattingButton.ContextMenuStrip;
			// The menu is cleared and rebuilt on every opening, so it always reflects the current
			// scale axis and match.
			contextMenu.Items.Clear();
			FormattingFormsAdapter.CreateFormattingSubMenu(contextMenu.Items, scaleAxis, match, (s, c) => showPropertyPageCallback(s, c.Target));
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
			components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(DifferencePercentSnippetControl));
			label2 = new Label();
			axisNameComboBox = new AxisNameComboBox();
			distanceNumericUpDown = new NumericUpDown();
			label3 = new Label();
			formattingButton = new DropDownButton();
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
			resources.ApplyResources(formattingButton, "formattingButton");
			formattingButton.Name = "formattingButton";
			formattingButton.UseVisualStyleBackColor = true;
			formattingButton.DropDownOpening += FormattingButtonDropDownOpening;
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
			Controls.Add(formattingButton);
			Controls.Add(label3);
			Controls.Add(distanceNumericUpDown);
			Controls.Add(axisNameComboBox);
			Controls.Add(label2);
			Name = "DifferencePercentSnippetControl";
			((System.ComponentModel.ISupportInitialize) distanceNumericUpDown).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
