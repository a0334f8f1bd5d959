using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

using DataTable = Elteno.Dxp.Data.DataTable;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// A strip with a drop-down list of data tables. Before the selection changes,
	/// <see cref="SelectedIndexChanging"/> lets the owner cancel it; a cancelled change is undone,
	/// and <see cref="HasValueBeenRevertedByCancelation"/> is true while it is undone.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TableSelector : UserControl
	{
		private readonly Label label;
		private readonly ComboBox comboBox;
		private int committedIndex = -1;

		/// <summary>
		/// Creates an empty selector; <see cref="Initialize"/> fills it.
		/// </summary>
		public TableSelector()
		{
			this.label = new Label { Text = "Data table:", AutoSize = true, Location = new Point(6, 8) };
			this.comboBox = new ComboBox
			{
				DropDownStyle = ComboBoxStyle.DropDownList,
				DisplayMember = "Name",
				Location = new Point(90, 4),
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
			};
			this.comboBox.SelectedIndexChanged += this.OnComboBoxSelectedIndexChanged;
			this.Height = 30;
			this.comboBox.Width = Math.Max(50, this.Width - this.comboBox.Left - 6);
			this.Controls.Add(this.label);
			this.Controls.Add(this.comboBox);
		}

		/// <summary>
		/// Raised before the selection changes; cancel to keep the current table.
		/// </summary>
		public event CancelEventHandler SelectedIndexChanging;

		/// <summary>
		/// Raised after the selection has changed.
		/// </summary>
		public event EventHandler<EventArgs> SelectedIndexChanged;

		/// <summary>
		/// True while a change cancelled in <see cref="SelectedIndexChanging"/> is being undone.
		/// </summary>
		public bool HasValueBeenRevertedByCancelation { get; private set; }

		/// <summary>
		/// The number of tables offered.
		/// </summary>
		public int TableCount
		{
			get { return this.comboBox.Items.Count; }
		}

		/// <summary>
		/// The selected table, or null.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DataTable SelectedItem
		{
			get { return this.comboBox.SelectedItem as DataTable; }
			set { this.comboBox.SelectedItem = value; }
		}

		/// <summary>
		/// Offers the given tables, in order.
		/// </summary>
		public void Initialize(IEnumerable<DataTable> tables)
		{
			this.comboBox.BeginUpdate();
			try
			{
				this.comboBox.Items.Clear();
				foreach (DataTable table in tables)
				{
					this.comboBox.Items.Add(table);
				}
			}
			finally
			{
				this.comboBox.EndUpdate();
			}

			this.committedIndex = this.comboBox.SelectedIndex;
		}

		/// <summary/>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (this.comboBox != null)
			{
				this.comboBox.Width = Math.Max(50, this.Width - this.comboBox.Left - 6);
			}
		}

		private void OnComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.HasValueBeenRevertedByCancelation)
			{
				return;
			}

			CancelEventArgs changing = new CancelEventArgs();
			CancelEventHandler changingHandler = this.SelectedIndexChanging;
			if (changingHandler != null)
			{
				changingHandler(this, changing);
			}

			if (changing.Cancel)
			{
				this.HasValueBeenRevertedByCancelation = true;
				try
				{
					this.comboBox.SelectedIndex = this.committedIndex < this.comboBox.Items.Count ? this.committedIndex : -1;
				}
				finally
				{
					this.HasValueBeenRevertedByCancelation = false;
				}

				return;
			}

			this.committedIndex = this.comboBox.SelectedIndex;
			EventHandler<EventArgs> changedHandler = this.SelectedIndexChanged;
			if (changedHandler != null)
			{
				changedHandler(this, EventArgs.Empty);
			}
		}
	}
}
