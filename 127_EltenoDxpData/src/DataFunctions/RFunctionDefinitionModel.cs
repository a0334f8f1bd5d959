/*
 * Validates names for R function data functions and provides the R identifier check that
 * RScriptFunctionDefinitionModel reuses. A name needs an optional leading dot, then a letter, then
 * letters, digits, dots or underscores. It must not be one of the listed control-flow words or
 * constants. No "script" setting is required here.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Core = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.DataFunctions {
	[DoNotUseOutsideAssembly]
	internal class RFunctionDefinitionModel : FunctionDefinitionModel {
		/// <summary>
		/// The starting name is empty, and an empty name fails IsValidRParameterName. A new model,
		/// or one reset by Clear, fails ValidateModelCore until FunctionName is set.
		/// </summary>
		public RFunctionDefinitionModel() : base(String.Empty, DataFunctionExecutorTypeIdentifiers.RExecutor) {}

		public override bool IsValidParameterName(string parameterName, out string errorMessage) {
			errorMessage = string.Empty;
			if (!IsValidRParameterName(parameterName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, parameterName, Core.REngineName);
				return false;
			}

			return true;
		}

		internal static bool IsValidRParameterName(string name) {
			var keywords = new[] { //Control Flow Keywords & Constants
									"if", "else", "for",
									"while", "repeat",
									"next", "break", "in", "function", "return",
									"TRUE", "FALSE",
									"NULL", "NA",

									//Extra Constants
									"NA_integer_", "NA_real_",
									"NA_complex_", "NA_character_",
									"Inf", "NaN" };

			// ".x_1" and "a.b" match, while "_x", "..x" and ".1x" do not.
			var regularRIdentifier = new Regex(@"^\.?[A-Za-z][A-Za-z0-9\._]*$");
			// "NA_real_" matches the pattern but is then rejected by the keyword list, which is
			// compared with EqualsOrdinal.
			return regularRIdentifier.IsMatch(name) && Array.Exists(keywords, s => s.EqualsOrdinal(name)) == false;
		}

		protected override bool ValidateModelCore(out string errorMessage) {
			errorMessage = string.Empty;

			if (!IsValidRParameterName(FunctionName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, FunctionName, Core.REngineName);
				return false;
			}
			return true;
		}
	}
}
