/*
 * Editor panel for a cumulative-sum expression snippet, holding a label and an axis combo box
 * whose layout and text come from localized resources. Invalidate tries to match the incoming axis
 * expression against the model's pattern. On success it passes the visualization, adapter, match
 * and change callback to the combo box, which then does all the editing.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.ExpressionAdapter;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	using Elteno.Dxp.Application.ExpressionAdapter;

	[DoNotUseOutsideAssembly]
	internal class CumulativeSumSnippetControl : UserControl, IExpressionSnippetControl
	{
		readonly CumulativeSum model;
		ExpressionPatternMatch match;
		System.ComponentModel.IContainer components = null;
		Label label2;
		AxisNameComboBox axisNameComboBox;

		public CumulativeSumSnippetControl(CumulativeSum model)
			: this()
		{
			this.model = model;
		}

		CumulativeSumSnippetControl()
		{
			InitializeComponent();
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
			// On a failed match nothing below runs, so the combo box keeps the state from its last
			// successful Invalidate.
			if (!model.TryMatch(expression, out match))
				return;

			axisNameComboBox.Invalidate(visualization, adapter, match, callback);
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
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(CumulativeSumSnippetControl));
			label2 = new Label();
			axisNameComboBox = new AxisNameComboBox();
			SuspendLayout();
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			axisNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			axisNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(axisNameComboBox, "axisNameComboBox");
			axisNameComboBox.Name = "axisNameComboBox";
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(axisNameComboBox);
			Controls.Add(label2);
			Name = "CumulativeSumSnippetControl";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
