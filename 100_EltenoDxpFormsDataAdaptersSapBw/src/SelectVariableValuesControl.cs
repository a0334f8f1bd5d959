namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using Elteno.Dxp.Data.Adapters.SapBw;
	using Elteno.Dxp.Forms.Components;

	/// <summary>
	/// The loaded state of <see cref="LoadVariableValuesContextControl"/>: a search box over the
	/// tree of the variable's members, where the user picks the value (one member, or several
	/// when the model allows multi-selection).
	/// </summary>
	internal class SelectVariableValuesControl : UserControl, ILoadVariableValuesState
	{
		private readonly TextBox searchTextBox;
		private readonly VirtualTreeView membersTreeView;
		private HierarchyMembersTreeViewModel model;
		private StandardValueDisplayFormat valueDisplayStyle;

		public SelectVariableValuesControl()
		{
			this.searchTextBox = new TextBox { Dock = DockStyle.Top };
			this.membersTreeView = new VirtualTreeView { Dock = DockStyle.Fill };
			this.Controls.Add(this.membersTreeView);
			this.Controls.Add(this.searchTextBox);
			this.searchTextBox.TextChanged += HandleSearchTextChanged;
		}

		/// <summary>
		/// Raised with the new value when the user changes the selection.
		/// </summary>
		public event EventHandler<VariableValue> SelectedVariableValueChanged;

		/// <summary>
		/// Gets or sets the tree of members shown; the display style set earlier applies to it.
		/// </summary>
		public HierarchyMembersTreeViewModel Model
		{
			get
			{
				return this.model;
			}

			set
			{
				if (this.model != null)
				{
					this.model.SelectedValueChanged -= HandleSelectedValueChanged;
				}

				this.model = value;
				if (this.model != null)
				{
					if (this.valueDisplayStyle != null)
					{
						this.model.ValueDisplayStyle = this.valueDisplayStyle;
					}

					this.model.SelectedValueChanged += HandleSelectedValueChanged;
				}

				this.membersTreeView.Model = this.model;
			}
		}

		/// <summary>
		/// Gets or sets the selected value, or null when nothing is selected (or no members are
		/// loaded).
		/// </summary>
		public VariableValue SelectedValue
		{
			get { return this.model?.SelectedValue; }
			set
			{
				if (this.model != null)
				{
					this.model.SelectedValue = value;
				}
			}
		}

		/// <summary>
		/// Sets how the members are shown (key, text, or both).
		/// </summary>
		public StandardValueDisplayFormat ValueDisplayStyle
		{
			set
			{
				this.valueDisplayStyle = value;
				if (this.model != null)
				{
					this.model.ValueDisplayStyle = value;
				}
			}
		}

		public void HideState()
		{
			this.Visible = false;
		}

		public void ShowState()
		{
			this.Visible = true;
		}

		public void Change(Size size)
		{
			this.Size = size;
		}

		/// <summary>
		/// Has no background work, so there is nothing to stop.
		/// </summary>
		public void Quit()
		{
		}

		private void HandleSearchTextChanged(object sender, EventArgs e)
		{
			this.model?.Search(this.searchTextBox.Text);
		}

		private void HandleSelectedValueChanged(object sender, EventArgs e)
		{
			this.SelectedVariableValueChanged?.Invoke(this, this.model.SelectedValue);
		}
	}
}
