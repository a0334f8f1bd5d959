/*
 * Validates script data functions for the DALDATROScriptExecutor type and reports failures under
 * the DALDATRO engine name. It has its own copy of the R-style name check. That copy differs from
 * RFunctionDefinitionModel's only in comparing keywords with OrdinalIgnoreCase instead of
 * EqualsOrdinal. A model also needs a non-empty "script" setting.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Core = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.DataFunctions {
	[DoNotUseOutsideAssembly]
	internal class SNextScriptFunctionDefinitionModel : FunctionDefinitionModel {
		public SNextScriptFunctionDefinitionModel() : base("Untitled", DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor) { }

		public override bool IsValidParameterName(string parameterName, out string errorMessage) {
			errorMessage = string.Empty;
			if (!IsValidRParameterName(parameterName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, parameterName, Core.DALDATROEngineName);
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

			// This is the same pattern as the R model: an optional leading dot, a letter, then
			// letters, digits, dots or underscores.
			var regularRIdentifier = new Regex(@"^\.?[A-Za-z][A-Za-z0-9\._]*$");
			// Because case is ignored, "true", "Null" and "nan" are rejected here as well as
			// "TRUE", "NULL" and "NaN".
			return regularRIdentifier.IsMatch(name) && Array.Exists(keywords, s => s.Equals(name, StringComparison.OrdinalIgnoreCase)) == false;
		}

		protected override bool ValidateModelCore(out string errorMessage) {
			errorMessage = string.Empty;

			if (!IsValidRParameterName(FunctionName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, FunctionName, Core.DALDATROEngineName);
				return false;
			}

			// A missing or empty script makes validation fail without an error message.
			if (!Settings.TryGetValue("script", out string script) || string.IsNullOrEmpty(script))
				return false;

			return true;
		}
	}
}
