/*
 * A WinForms editor for a change-relative-to-start snippet that offers only an axis picker and a
 * formatting drop-down. Invalidate matches the expression against the model and, on success,
 * stores the match and syncs the combo box. The combo box then handles axis changes through the
 * model's static AssignCategoryIndexColumnName.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	[DoNotUseOutsideAssembly]
	internal class ChangeRelativeToStartSnippetControl : UserControl, IExpressionSnippetControl
	{
		private readonly ChangeRelativeToStart model;
		private readonly Action<string, DocumentNode> showPropertyPageCallback;
		private ExpressionPatternMatch match;
		private ScaleAxis scaleAxis;

		private IContainer components;
		private Label label2;
		private AxisNameComboBox axisNameComboBox;
		private DropDownButton formattingButton;

		public ChangeRelativeToStartSnippetControl(ChangeRelativeToStart model, Action<string, DocumentNode> showPropertyPageCallback)
			: this()
		{
			this.model = model;
			this.showPropertyPageCallback = showPropertyPageCallback;
			// Set after this(), so it replaces the null that InitializeComponent assigns.
			axisNameComboBox.OnAxisChangedCallback = ChangeRelativeToStart.AssignCategoryIndexColumnName;
		}

		private ChangeRelativeToStartSnippetControl()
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

		/// <summary>
		/// On a failed match it returns at once, so the match, scale axis and button state from the
		/// previous call stay.
		/// </summary>
		public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback)
		{
			ExpressionPatternMatch newMatch;
			if (!model.TryMatch(expression, out newMatch))
			{
				return;
			}
			match = newMatch;
			axisNameComboBox.Invalidate(visualization, adapter, match, callback);
			scaleAxis = adapter.Node as ScaleAxis;
			formattingButton.Enabled = scaleAxis != null;
		}

		/// <summary>
		/// Cancels the drop-down when the node is not a ScaleAxis; otherwise it rebuilds the menu
		/// from the current match on each opening.
		/// </summary>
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChangeRelativeToStartSnippetControl));
			label2 = new Label();
			formattingButton = new DropDownButton();
			axisNameComboBox = new AxisNameComboBox();
			SuspendLayout();

			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";

			resources.ApplyResources(formattingButton, "formattingButton");
			formattingButton.Name = "formattingButton";
			formattingButton.UseVisualStyleBackColor = true;
			formattingButton.DropDownOpening += FormattingButtonDropDownOpening;

			axisNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			axisNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(axisNameComboBox, "axisNameComboBox");
			axisNameComboBox.Name = "axisNameComboBox";
			axisNameComboBox.OnAxisChangedCallback = null;

			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(formattingButton);
			Controls.Add(axisNameComboBox);
			Controls.Add(label2);
			Name = "ChangeRelativeToStartSnippetControl";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
