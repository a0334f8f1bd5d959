using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
	/// <summary>
	/// Represents a prompt device that takes a low and a high value.
	/// The device will fill in a filter range expression if both values are specified.
	/// If only a low value is specified, an expression of the form '&gt;= value' is used.
	/// If only a high value is specified, an expression of the form '&lt;= value' is used
	/// </summary>
	internal class RangeFilterPromptDevice : PromptDeviceBase
	{
		internal const string PromptTypeString = "RangeFilter";

		internal const string ExpressionRange = "%Column% between %Values[0]% and %Values[1]%";
		internal const string ExpressionLessThanOrEqual = "%Column% <= %Value%";
		internal const string ExpressionGreaterThanOrEqual = "%Column% >= %Value%";
		internal const string ExpressionRangeIncludeNull = "%Column% between %Values[0]% and %Values[1]% or %Column% is null";
		internal const string ExpressionLessThanOrEqualIncludeNull = "%Column% <= %Value% or %Column% is null";
		internal const string ExpressionGreaterThanOrEqualIncludeNull = "%Column% >= %Value% or %Column% is null";
		internal const string ExpressionIsNull = "%Column% is null";

		private string lowValue = string.Empty;
		private string highValue = string.Empty;
		private bool lowValueValid = true;
		private bool highValueValid = true;

		/// <summary>
		/// Initializes a new instance of the RangeFilterPromptDevice class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal RangeFilterPromptDevice(PromptDeviceFactoryBase factory)
			: base(factory)
		{
		}


		/// <summary>
		/// The value of the lower bound or null to specify no lower bound.
		/// </summary>
		public string LowValue
		{
			get
			{
				return lowValue;
			}
			set
			{
				// An empty bound counts as valid and means unbounded. Unparsable text is kept so
				// the user can correct it, with the valid flag cleared.
				if (string.IsNullOrEmpty(value))
				{
					lowValue = string.Empty;
					lowValueValid = true;
				}
				else
				{
					object resultValue = null;
					lowValueValid = TryParseValue(value, out resultValue);
					lowValue = value;
				}
				SetDataChanged(false);
			}
		}

		/// <summary>
		/// The value of the upper bound or null to specify no upper bound.
		/// </summary>
		public string HighValue
		{
			get
			{
				return highValue;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					highValue = string.Empty;
					highValueValid = true;
				}
				else
				{
					object resultValue = null;
					highValueValid = TryParseValue(value, out resultValue);
					highValue = value;
				}
				SetDataChanged(false);
			}
		}

		public override string Title
		{
			get { return Elteno.Dxp.Data.Properties.Resources.RangeFilterPrompt_DisplayName; }
		}

		public override string PromptType
		{
			get { return PromptTypeString; }
		}

		public bool IsLowValueValid
		{
			get { return lowValueValid; }
		}

		public bool IsHighValueValid
		{
			get { return highValueValid; }
		}

		public bool IsValidRange
		{
			get
			{
				if (!IsLowValueValid || !IsHighValueValid)
				{
					return false;
				}
				// A range with a missing bound cannot be inverted, so it is accepted here.
				if (string.IsNullOrEmpty(lowValue) || string.IsNullOrEmpty(highValue))
				{
					return true;
				}
				// Parameter references are resolved later, so their order cannot be checked now.
				if (Parameter.IsNamedClientOrServerParameterReference(lowValue) || Parameter.IsNamedClientOrServerParameterReference(highValue))
				{
					return true;
				}
				object low = LocalizedFormatter.Parse(lowValue);
				object high = LocalizedFormatter.Parse(highValue);

				// Equal bounds are allowed. For example, low 5 and high 5 compare to 0, which is
				// valid, while low 7 and high 5 are rejected.
				return DataType.DefaultComparer.Compare(low, high) <= 0;
			}
		}

		public override bool IsFilterPrompt
		{
			get { return true; }
		}

		public override bool IsValid
		{
			get
			{
				if (Mandatory)
				{
					// A mandatory range needs both bounds; a single bound is not enough.
					if (string.IsNullOrEmpty(lowValue) || string.IsNullOrEmpty(highValue))
					{
						return false;
					}
				}
				return IsLowValueValid && IsHighValueValid && IsValidRange;
			}
		}

		public override bool IsValidFilter
		{
			get
			{
				// With both bounds empty, the filter is usable only when it is asked to match
				// nulls.
				return IsLowValueValid && IsHighValueValid && IsValidRange && !(string.IsNullOrEmpty(lowValue) && string.IsNullOrEmpty(highValue) && !IncludeNullCondition);
			}
		}

		protected override void Initialize()
		{
			IncludeNullCondition = false;
			// The values array length must match the template, two for between and one for a
			// single bound. Otherwise nothing is filled, except that the null flag is still kept.
			if (ExpressionRange.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase))
			{
				if (Definition.Values != null && Definition.Values.Length == 2)
				{
					lowValue = FormatValue(Definition.Values[0]);
					highValue = FormatValue(Definition.Values[1]);
					return;
				}
			}
			else if (ExpressionLessThanOrEqual.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase))
			{
				if (Definition.Values != null && Definition.Values.Length == 1)
				{
					highValue = FormatValue(Definition.Values[0]);
					return;
				}
			}
			else if (ExpressionGreaterThanOrEqual.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase))
			{
				if (Definition.Values != null && Definition.Values.Length == 1)
				{
					lowValue = FormatValue(Definition.Values[0]);
					return;
				}
			}
			else if (ExpressionRangeIncludeNull.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase))
			{
				IncludeNullCondition = true;
				if (Definition.Values != null && Definition.Values.Length == 2)
				{
					lowValue = FormatValue(Definition.Values[0]);
					highValue = FormatValue(Definition.Values[1]);
					return;
				}
			}
			else if (ExpressionLessThanOrEqualIncludeNull.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase))
			{
				IncludeNullCondition = true;
				if (Definition.Values != null && Definition.Values.Length == 1)
				{
					highValue = FormatValue(Definition.Values[0]);
					return;
				}
			}
			else if (ExpressionGreaterThanOrEqualIncludeNull.Equals(Definition.Expression, StringComparison.OrdinalIgnoreCase))
			{
				IncludeNullCondition = true;
				if (Definition.Values != null && Definition.Values.Length == 1)
				{
					lowValue = FormatValue(Definition.Values[0]);
					return;
				}
			}
			else if (Definition.Values != null && Definition.Values.Length == 2)
			{
				lowValue = FormatValue(Definition.Values[0]);
				highValue = FormatValue(Definition.Values[1]);
			}
		}

		public override void Refresh()
		{
		}

		public override Parameter GetResult()
		{
			// Definition is modified in place and returned, so every call overwrites its
			// expression and values.
			Parameter par = Definition;
			if (!string.IsNullOrEmpty(lowValue) && !string.IsNullOrEmpty(highValue))
			{
				par.Expression = IncludeNullCondition ? ExpressionRangeIncludeNull : ExpressionRange;
				par.Values = new object[2];
				par.Values[0] = ParseValue(lowValue);
				par.Values[1] = ParseValue(highValue);
			}
			else if (!string.IsNullOrEmpty(lowValue))
			{
				par.Expression = IncludeNullCondition ? ExpressionGreaterThanOrEqualIncludeNull : ExpressionGreaterThanOrEqual;
				par.Value = ParseValue(lowValue);
			}
			else if (!string.IsNullOrEmpty(highValue))
			{
				par.Expression = IncludeNullCondition ? ExpressionLessThanOrEqualIncludeNull : ExpressionLessThanOrEqual;
				par.Value = ParseValue(highValue);
			}
			else
			{
				// With no bounds, the result filters to nulls only. GetResultParameters drops it
				// unless IncludeNullCondition is set.
				par.Expression = ExpressionIsNull;
				par.Values = null;
			}
			return par;
		}

		public static bool SupportsExpression(string expression)
		{
			return ExpressionGreaterThanOrEqual == expression
				|| ExpressionGreaterThanOrEqualIncludeNull == expression
				|| ExpressionIsNull == expression
				|| ExpressionLessThanOrEqual == expression
				|| ExpressionLessThanOrEqualIncludeNull == expression
				|| ExpressionRange == expression
				|| ExpressionRangeIncludeNull == expression;
		}
	}

	/// <summary>
	/// Represents a prompt device that output a filter expression that specifies a value range.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RangeFilterPromptDeviceFactory : PromptDeviceFactoryBase
	{
		public override PromptDeviceBase NewPromptDevice()
		{
			return new RangeFilterPromptDevice(this);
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
			get { return RangeFilterPromptDevice.PromptTypeString; }
		}

		public override string PromptTypeTitle
		{
			get { return Elteno.Dxp.Data.Properties.Resources.RangeFilterPrompt_DisplayName; }
		}

		public override bool IsFilterPrompt
		{
			get { return true; }
		}

		public override bool DefaultMandatory
		{
			get { return false; }
		}

		public override bool SupportsMandatory
		{
			get { return true; }
		}
	}
}
