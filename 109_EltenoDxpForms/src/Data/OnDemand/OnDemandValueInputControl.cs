using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.OnDemand
{
	/// <summary>
	/// Input source where the user gives the parameter's value or values directly: typed values,
	/// a property, or a custom expression, with the option to include empty values.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class OnDemandValueInputControl : UserControl, IOnDemandInputControl
	{
		private readonly OnDemandValuesControl valuesControl = new OnDemandValuesControl();
		private readonly CheckBox includeNullCheckBox = new CheckBox();
		private readonly CheckBox distinctValuesCheckBox = new CheckBox();

		/// <summary>
		/// Creates the control.
		/// </summary>
		public OnDemandValueInputControl()
		{
			valuesControl.Location = new Point(0, 0);
			valuesControl.Size = new Size(300, 150);
			valuesControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			includeNullCheckBox.Text = "Include empty values";
			includeNullCheckBox.AutoSize = true;
			includeNullCheckBox.Location = new Point(0, 156);
			includeNullCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			distinctValuesCheckBox.Text = "Distinct values";
			distinctValuesCheckBox.AutoSize = true;
			distinctValuesCheckBox.Location = new Point(150, 156);
			distinctValuesCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			Size = new Size(300, 180);
			Controls.AddRange(new Control[] { valuesControl, includeNullCheckBox, distinctValuesCheckBox });
		}

		/// <summary>
		/// The name of this input source, as listed among the sources.
		/// </summary>
		public string DisplayName => "Values";

		DataOnDemandParameterValue IOnDemandInputControl.ParameterValue
		{
			// Null when no value is given.
			get
			{
				if (valuesControl.ParameterValue == null)
				{
					return null;
				}

				return valuesControl.GetParameterValue(includeNullCheckBox.Checked, distinctValuesCheckBox.Checked);
			}

			set
			{
				TrySetParameterValue(value);
			}
		}

		bool IOnDemandInputControl.Visible
		{
			get { return Visible; }
			set { Visible = value; }
		}

		/// <summary>
		/// Returns false and changes nothing for values that are not simple values (ranges).
		/// </summary>
		public bool TrySetParameterValue(DataOnDemandParameterValue value)
		{
			var simpleValue = value as DataOnDemandParameterSimpleValue;
			if (simpleValue == null)
			{
				return false;
			}

			valuesControl.ParameterValue = simpleValue;
			includeNullCheckBox.Checked = simpleValue.IncludeNull;
			distinctValuesCheckBox.Checked = simpleValue.DistinctValues;
			return true;
		}

		/// <summary>
		/// Returns an empty string if the input is valid, otherwise a descriptive error message.
		/// </summary>
		public string ValidateInput()
		{
			string error = valuesControl.GetValueError();
			if (!string.IsNullOrEmpty(error))
			{
				return error;
			}

			return valuesControl.ParameterValue == null ? "Enter a value." : string.Empty;
		}

		/// <summary>
		/// Call once before use. The control is left hidden for the host to show.
		/// </summary>
		public void Initialize(DataManager dataManager, InputControlSettings settings)
		{
			valuesControl.InitControl(dataManager, settings.Parameter, settings.DistinctValuesLoader);
			valuesControl.Settings = settings;
			// Distinct values are offered only for named parameters.
			distinctValuesCheckBox.Visible = settings.Parameter is DataOnDemandNamedParameter;
			Visible = false;
		}
	}
}
