/*
 * Edits a year-to-date total expression through a single axis combo box. When the model recognizes
 * the parsed expression, it passes the match and the update callback to the combo box. Otherwise
 * it leaves the control as it was.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class YearToDateTotalSnippetControl : UserControl, IExpressionSnippetControl
	{
		private readonly YearToDateTotal model;
		/// <summary>
		/// Overwritten by every TryMatch call, failing ones included, since it is passed as an out
		/// argument.
		/// </summary>
		private ExpressionPatternMatch match;
		private IContainer components;
		private Label label2;
		private AxisNameComboBox axisNameComboBox;

		public YearToDateTotalSnippetControl(YearToDateTotal model)
			: this()
		{
			this.model = model;
		}

		private YearToDateTotalSnippetControl()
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

		public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression,
			Action<AxisExpressionParsed> callback)
		{
			// When the expression does not match, the combo box is not refreshed and the callback
			// is never handed on.
			if (!model.TryMatch(expression, out match))
				return;

			// The combo box receives the callback and uses it to report an edited expression.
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

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(CumulativeSumSnippetControl));
			label2 = new Label();
			axisNameComboBox = new AxisNameComboBox();
			SuspendLayout();
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// axisNameComboBox
			// 
			axisNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			axisNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(axisNameComboBox, "axisNameComboBox");
			axisNameComboBox.Name = "axisNameComboBox";
			// 
			// YearToDateTotalSnippetControl
			// 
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
