namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System;
	using System.Linq;
	using System.Windows.Forms;

	using Elteno.Dxp.Data.Adapters.SapBw;
	using Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties;

	/// <summary>
	/// The prompt view of one SAP BW variable: how its members are shown (key, text or both) and
	/// the members to pick from, loaded on request; the value picked goes into the prompt model.
	/// </summary>
	internal sealed class VariableSettingsUserControl : UserControl
	{
		private readonly SapBwVariableSettingsPromptModel model;
		private readonly ComboBox valueDisplayOptionComboBox;
		private readonly LoadVariableValuesContextControl valuesControl;

		public VariableSettingsUserControl(SapBwVariableSettingsPromptModel model)
		{
			this.model = model;

			this.valueDisplayOptionComboBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
			foreach (ValueDisplayOption option in Enum.GetValues(typeof(ValueDisplayOption)))
			{
				this.valueDisplayOptionComboBox.Items.Add(new OptionItem(option));
			}

			this.valueDisplayOptionComboBox.SelectedItem = this.valueDisplayOptionComboBox.Items.Cast<OptionItem>().First(item => item.Option == model.ValueDisplayOption);
			this.valueDisplayOptionComboBox.SelectedIndexChanged += HandleValueDisplayOptionChanged;

			this.valuesControl = new LoadVariableValuesContextControl { Dock = DockStyle.Fill };
			this.valuesControl.ValueDisplayStyle = new StandardValueDisplayFormat(model.ValueDisplayOption);
			this.valuesControl.SelectedVariableValueChanged += HandleSelectedVariableValueChanged;

			this.Controls.Add(this.valuesControl);
			this.Controls.Add(this.valueDisplayOptionComboBox);

			var initialValue = model.SelectedValues == null ? model.Variable.DefaultValue : VariableValueInput.FromNamedValues(model.Variable, model.SelectedValues).Value;
			this.valuesControl.Initialize(model.LoadedMembers, model.Variable, initialValue, model.DataSourceLink, model.Variable.VariableSelectionType == VariableSelectionType.MultiValue);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.valuesControl.SelectedVariableValueChanged -= HandleSelectedVariableValueChanged;
				this.valuesControl.Quit();
			}

			base.Dispose(disposing);
		}

		private void HandleValueDisplayOptionChanged(object sender, EventArgs e)
		{
			var option = ((OptionItem)this.valueDisplayOptionComboBox.SelectedItem).Option;
			this.model.ValueDisplayOption = option;
			this.valuesControl.ValueDisplayStyle = new StandardValueDisplayFormat(option);
		}

		private void HandleSelectedVariableValueChanged(object sender, VariableValue value)
		{
			this.model.SetSelectedValues(value == null ? null : new VariableValueInput(false, value));
		}

		/// <summary>
		/// A value display option as the combo box shows it.
		/// </summary>
		private sealed class OptionItem
		{
			public OptionItem(ValueDisplayOption option)
			{
				this.Option = option;
			}

			public ValueDisplayOption Option { get; }

			public override string ToString()
			{
				switch (this.Option)
				{
					case ValueDisplayOption.Key: return Resources.ValueDisplayOption_Key;
					case ValueDisplayOption.KeyText: return Resources.ValueDisplayOption_KeyText;
					case ValueDisplayOption.TextKey: return Resources.ValueDisplayOption_TextKey;
					default: return Resources.ValueDisplayOption_Text;
				}
			}
		}
	}
}
