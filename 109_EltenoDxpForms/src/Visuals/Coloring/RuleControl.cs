using System;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	/// <summary>
	/// One row of the <see cref="RuleBuilderControl"/>: shows a rule's color and display name,
	/// with buttons that ask the owner to edit or remove the rule. The row itself takes the focus
	/// (the buttons do not), so the owner finds the row acted on as the focused one.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RuleControl : Control
	{
		private readonly Panel colorPanel;
		private readonly Label nameLabel;
		private readonly Button editButton;
		private readonly Button removeButton;

		private bool useForColor;

		/// <summary>
		/// Creates an empty row; <see cref="Initialize"/> binds it to a rule.
		/// </summary>
		public RuleControl()
		{
			this.SetStyle(ControlStyles.Selectable, true);
			this.Height = 24;

			this.colorPanel = new Panel { Location = new Point(4, 4), Size = new Size(16, 16), BorderStyle = BorderStyle.FixedSingle };
			this.nameLabel = new Label { Location = new Point(26, 4), AutoEllipsis = true, Height = 16, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			this.editButton = new Button { Text = "...", Size = new Size(24, 20), Anchor = AnchorStyles.Top | AnchorStyles.Right, TabStop = false };
			this.removeButton = new Button { Text = "X", Size = new Size(24, 20), Anchor = AnchorStyles.Top | AnchorStyles.Right, TabStop = false };

			this.editButton.Click += delegate { this.Focus(); this.OnEdit(); };
			this.removeButton.Click += delegate { this.Focus(); this.OnRemove(); };

			this.Controls.AddRange(new Control[] { this.colorPanel, this.nameLabel, this.editButton, this.removeButton });
			this.LayoutRow();
		}

		/// <summary>
		/// Raised when the user asks to remove the rule.
		/// </summary>
		public event EventHandler Remove;

		/// <summary>
		/// Raised when the user asks to edit the rule.
		/// </summary>
		public event EventHandler Edit;

		/// <summary>
		/// The rule shown.
		/// </summary>
		public IRule Rule { get; private set; }

		/// <summary>
		/// Binds the row to a rule and tells which of its settings the owner uses.
		/// </summary>
		public void Initialize(IRule rule, bool useForColor, bool useForShape, bool useForFontStyle)
		{
			this.Rule = rule;
			this.useForColor = useForColor;
			this.colorPanel.Visible = useForColor;
			this.UpdateRule();
		}

		/// <summary>
		/// Shows the rule's current color and display name.
		/// </summary>
		public void UpdateRule()
		{
			if (this.Rule == null)
			{
				return;
			}

			if (this.useForColor)
			{
				this.colorPanel.BackColor = this.Rule.Color;
			}

			this.nameLabel.Text = this.Rule.DisplayName;
		}

		/// <summary/>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.LayoutRow();
		}

		/// <summary/>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.Focus();
		}

		/// <summary/>
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			this.OnEdit();
		}

		private void LayoutRow()
		{
			this.removeButton.Location = new Point(this.Width - this.removeButton.Width - 2, 2);
			this.editButton.Location = new Point(this.removeButton.Left - this.editButton.Width - 2, 2);
			this.nameLabel.Width = Math.Max(0, this.editButton.Left - this.nameLabel.Left - 4);
		}

		private void OnEdit()
		{
			EventHandler handler = this.Edit;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void OnRemove()
		{
			EventHandler handler = this.Remove;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
