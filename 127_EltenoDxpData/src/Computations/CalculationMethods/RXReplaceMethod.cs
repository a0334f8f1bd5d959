/*
 * Performs a regular-expression replacement on a string row, using four arguments: input, pattern,
 * replacement and a flag string. The flags i, s and g select ignore-case, single-line and
 * replace-all. Bad flags or an invalid pattern give null.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RXReplaceMethod : RowMethod<string>
	{
		public RXReplaceMethod()
			: base("RXReplace", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.String, DataType.String, DataType.String))
		{
		}

		public override string DisplayName
		{
			get
			{
				return Resources.RXReplace_DisplayName;
			}
		}

		public override string Description
		{
			get
			{
				return Resources.RXReplaceMethod_Description;
			}
		}

		public override string Section => Sections.TextFunctions;

		internal override string QueryOperatorName => Name;

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			var input = ((DataValue<string>)arguments[0]).ValidValue;
			var pattern = ((DataValue<string>)arguments[1]).ValidValue;
			var replacement = ((DataValue<string>)arguments[2]).ValidValue;
			var settings = ((DataValue<string>)arguments[3]).ValidValue;

			// Each flag present adds 1, and the total must equal the length, so each letter may
			// appear at most once and no other characters are allowed. For example, "ig" passes (2
			// = 2), "gg" fails (1 ≠ 2) and "x" fails (0 ≠ 1). An empty string passes and means
			// case-sensitive, first-match-only replacement.
			if (settings == null || (settings.ContainsOrdinal("i") ? 1 : 0) + (settings.ContainsOrdinal("g") ? 1 : 0) + (settings.ContainsOrdinal("s") ? 1 : 0) != settings.Length)
			{
				result.SetNullValue();
				return;
			}

			// An empty pattern leaves the input unchanged rather than matching at every position.
			if (string.IsNullOrEmpty(pattern))
			{
				result.ValidValue = input;
				return;
			}

			var regexOptions = RegexOptions.None;

			if (settings.ContainsOrdinal("i"))
			{
				regexOptions |= RegexOptions.IgnoreCase;
			}

			if (settings.ContainsOrdinal("s"))
			{
				regexOptions |= RegexOptions.Singleline;
			}

			try
			{
				if (settings.ContainsOrdinal("g"))
				{
					var output = Regex.Replace(input, pattern, replacement, regexOptions);
					result.ValidValue = output;
				}
				else
				{
					// Without g, only the first match is replaced. match.Result expands
					// substitutions such as $1 in the replacement. For example, "a-b-c" with
					// pattern "-" and replacement "+" gives "a+b-c", while adding g gives "a+b+c".
					var match = Regex.Match(input, pattern, regexOptions);
					if (match.Success)
					{
						var sb = new StringBuilder();
						sb.Append(input.Substring(0, match.Index));
						sb.Append(match.Result(replacement));
						sb.Append(input.Substring(match.Index + match.Length));
						result.ValidValue = sb.ToString();
					}
					else
					{
						result.ValidValue = input;
					}
				}
			}
			catch (ArgumentException)
			{
				// An invalid pattern makes the Regex calls throw ArgumentException, which becomes
				// a null result.
				result.SetNullValue();
			}
		}
	}
}
