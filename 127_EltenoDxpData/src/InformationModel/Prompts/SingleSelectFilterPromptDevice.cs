using System;
using System.ComponentModel.Design;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
	/// <summary>
	/// Represents a prompt device that obtains qualitative data for a filter expression
	/// by allowing the user to select from a set of allowed values.
	/// </summary>
	/// <seealso cref="MultiSelectFilterPromptDevice"/>
	internal class SingleSelectFilterPromptDevice : SelectFilterPromptDevice
	{
		internal const string PromptTypeString = "SingleSelectFilter";
		internal const string ExpressionValue = "%Column% = %Value%";
		internal const string ExpressionValueIncludeNull = "%Column% = %Value% or %Column% is null";

		/// <summary>
		/// Initializes a new instance of the SingleSelectFilterPromptDevice class.
		/// </summary>
		internal SingleSelectFilterPromptDevice(PromptDeviceFactoryBase factory)
			: base(factory)
		{
		}

		public override string Title
		{
			get { return Elteno.Dxp.Data.Properties.Resources.SingleSelectFilterPrompt_DisplayName; }
		}

		public override string PromptType
		{
			get { return PromptTypeString; }
		}

		protected override void Initialize()
		{
			if (ExpressionValueIncludeNull.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase))
			{
				IncludeNullCondition = true;
				return;
			}
			IncludeNullCondition = false;
		}

		public override void Refresh()
		{
			object oldValue = null;
			// The previous choice is remembered across the reload. A preset value is used only if
			// its runtime type matches the column's representation type, otherwise IndexOf could
			// never match.
			if (AllValues != null && Selection != null && Selection.Capacity > 0)
			{
				oldValue = AllValues[Selection.First];
			}
			else if (Definition.Value != null)
			{
				Type t = DataTypes.ToDataType(Definition.DataType).RepresentationType;
				if (Definition.Value.GetType() == t)
				{
					oldValue = Definition.Value;
				}
			}

			AllValues = PromptModel.LoadColumnValues(this);
			// A new selection is assigned before any index is added, which replaces the stale
			// indices from the old list.
			Selection = new IndexSet(AllValues.Count, false);

			if (Selection.Capacity > 0)
			{
				int index = oldValue != null ? AllValues.IndexOf(oldValue) : -1;
				// If the old value disappeared, the first item is selected, so a non-empty list
				// always has a selection.
				if (index == -1)
				{
					Selection.AddIndex(0);
				}
				else
				{
					Selection.AddIndex(index);
				}
			}

			SetDataChanged(true);
		}

		public override Parameter GetResult()
		{
			Parameter par = Definition;
			// With nothing selected, the value is left empty.
			par.Value = Selection.Count > 0 ? AllValues[Selection.First] : null;
			if (DataType == DataType.String && par.Value != null)
			{
				// String values are escaped because they are inserted into the expression text.
				par.Value = Parameter.EscapeStringValue(par.Value as string);
			}
			if (IncludeNullCondition)
			{
				par.Expression = ExpressionValueIncludeNull;
			}
			else
			{
				par.Expression = ExpressionValue;
			}

			return par;
		}

		public static bool SupportsExpression(string expression)
		{
			return ExpressionValue == expression
				|| ExpressionValueIncludeNull == expression;
		}
	}

	/// <summary>
	/// Represents a prompt device that obtain qualitative data for a filter expression
	/// by allowing the user to select from a set of allowed values.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SingleSelectFilterPromptDeviceFactory : PromptDeviceFactoryBase
	{
		public override PromptDeviceBase NewPromptDevice()
		{
			return new SingleSelectFilterPromptDevice(this);
		}

		/// <summary>
		/// Determines if this prompt device can be used to create results with
		/// the specified type name.
		/// </summary>
		/// <param name="dataType">The type name as defined by the InformationDesigner API.</param>
		/// <returns>True if this device supports the specified data type.</returns>
		/// <seealso cref="ExternalDataType"/>
		public override bool SupportsDataType(String dataType)
		{
			if (dataType == "Blob" || dataType == "Clob")
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the identifier which corresponds to the identifier in the InformationDesigner API.
		/// </summary>
		public override string PromptType
		{
			get { return SingleSelectFilterPromptDevice.PromptTypeString; }
		}

		public override string PromptTypeTitle
		{
			get { return Elteno.Dxp.Data.Properties.Resources.SingleSelectFilterPrompt_DisplayName; }
		}

		public override bool IsFilterPrompt
		{
			get { return true; }
		}

		public override bool DefaultMandatory
		{
			get { return true; }
		}
	}
}
