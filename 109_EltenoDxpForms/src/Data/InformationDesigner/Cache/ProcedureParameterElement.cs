/*
 * Holds an editable copy of a procedure parameter's default value, nullability and prompt type,
 * keeping the default value as text for editing. The constructor turns the parameter's value into
 * text with the localized formatter for its data type. Build parses that text back into a copy of
 * the parameter.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class ProcedureParameterElement
	{
		private string defaultValue;
		private bool isNullable;
		private ProcedurePromptType promptType;
		private readonly Parameter parameter;

		internal ProcedureParameterElement(Parameter parameter, IEnumerable<ProcedurePromptType> promptTypes)
		{
			this.parameter = parameter;

			isNullable = parameter.Nullable;
			if (parameter.Value == null)
			{
				defaultValue = null;
			}
			else
			{
				var strValue = parameter.Value as string;
				if (strValue != null)
				{
					defaultValue = strValue;
				}
				else
				{
					defaultValue = DataTypes.GetLocalizedFormatter(parameter.DataType).Format(parameter.Value);
				}
			}
			// Picks the first prompt type whose Id equals the parameter's prompt type. A null
			// prompt type matches an entry with a null id, and with no match promptType stays
			// null.
			foreach (var promptDeviceFactoryBase in promptTypes)
			{
				if (promptDeviceFactoryBase.Id == parameter.PromptType)
				{
					promptType = promptDeviceFactoryBase;
					break;
				}
			}
		}

		public string Name
		{
			get { return parameter.ParameterId; }
		}

		public ExternalDataType DataType
		{
			get { return parameter.DataType; }
		}

		public string DefaultValue
		{
			get { return defaultValue; }
			set
			{
				if (defaultValue != value)
				{
					// Text that fails VerifyParameterValue leaves the previous value in place, for
					// example letters entered for a numeric parameter.
					defaultValue = VerifyParameterValue(value,defaultValue);
					if (DefaultValueChanged != null)
					{
						DefaultValueChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler DefaultValueChanged;

		public ProcedurePromptType PromptType
		{
			get { return promptType; }
			set
			{
				if (promptType != value)
				{
					promptType = value;
					if (PromptTypeChanged != null)
					{
						PromptTypeChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler PromptTypeChanged;

		public bool Nullable
		{
			get { return isNullable; }
			set
			{
				if (isNullable != value)
				{
					isNullable = value;
					if (NullableChanged != null)
					{
						NullableChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler NullableChanged;

		public Parameter Build()
		{
			return new Parameter(parameter)
			{
				Nullable = isNullable,
				PromptType = PromptType.Id,
				Value = ParseParameterValue(DefaultValue)
			};
		}

		/// <summary>
		/// Empty text becomes a null value, and a parameter reference is stored as the text itself
		/// rather than parsed.
		/// </summary>
		private object ParseParameterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}

			if (Parameter.IsNamedClientOrServerParameterReference(value))
			{
				return value;
			}
			return DataTypes.GetLocalizedFormatter(DataType).Parse(value);
		}

		/// <summary>
		/// Accepts empty text, a parameter reference, or text the formatter can parse; anything
		/// else returns oldValue.
		/// </summary>
		internal string VerifyParameterValue(string value, string oldValue)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			if (Parameter.IsNamedClientOrServerParameterReference(value))
			{
				return value;
			}
			object obj = null;
			if(DataTypes.GetLocalizedFormatter(DataType).TryParse(value,out obj))
			{
				return value;
			}
			return oldValue;
		}
	}
}
