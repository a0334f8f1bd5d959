/*
 * Validates names for S-PLUS executor function definitions. The static name rule is shared with
 * the script model, and both the parameter check and model validation report failures through the
 * FunctionNameNotStandard message.
 */
using System;
using System.Globalization;

using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    [DoNotUseOutsideAssembly]
	class SPlusFunctionDefinitionModel : FunctionDefinitionModel
    {
        public SPlusFunctionDefinitionModel() : base(string.Empty, DataFunctionExecutorTypeIdentifiers.SPlusExecutor)
        {
        }

		public override bool IsValidParameterName(string parameterName, out string errorMessage)
		{
			if (IsValidSplusParameterName(parameterName))
			{
				errorMessage = String.Empty;
				return true;
			}
			errorMessage = String.Format(CultureInfo.InvariantCulture,
				Resources.FunctionNameNotStandard, parameterName, Resources.SPlusEngineName);
			return false;
		}

		/// <summary>
		/// A name must be an optional leading dot, a letter, then letters, digits or dots, and must
		/// not equal a reserved word under ordinal, case-sensitive comparison: ".x1" and "a.b"
		/// pass, "1x", "my_var" and "TRUE" fail, while "True" passes.
		/// </summary>
		internal static bool IsValidSplusParameterName(string name)
		{
			string[] reservedWords =
			{
				"if",
				"else",
				"for",
				"while",
				"repeat",
				"next",
				"break",
				"in",
				"function",
				"return",
				"TRUE",
				"T",
				"FALSE",
				"F",
				"NULL",
				"NA",
				"Inf",
				"NaN",
			};
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\.?[A-Za-z][A-Za-z0-9\.]*$");
			return regex.IsMatch(name) && Array.Exists(reservedWords, s => s.EqualsOrdinal(name)) == false;
		}

		protected override bool ValidateModelCore(out string errorMessage)
		{
			errorMessage = string.Empty;

			if (!IsValidSplusParameterName(FunctionName))
			{
				errorMessage = String.Format(CultureInfo.InvariantCulture,
				Resources.FunctionNameNotStandard, FunctionName, Resources.SPlusEngineName);
				return false;
			}
			else
			{
				return true;
			}
		}
    }
}
