/*
 * Validates SAS script data functions. Parameter names and the function name must be at most 32
 * characters long, must match an identifier pattern and must not be one of the listed reserved
 * names. A model also needs a non-empty "script" setting. Failures are reported under the SAS
 * engine name.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Core = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.DataFunctions {
	[DoNotUseOutsideAssembly]
	internal class SasScriptFunctionDefinitionModel : FunctionDefinitionModel {

		public SasScriptFunctionDefinitionModel() : base("Untitled", DataFunctionExecutorTypeIdentifiers.SasScriptExecutor) {}

		public override bool IsValidParameterName(string parameterName, out string errorMessage) {
			errorMessage = String.Empty;
			if (!IsValidSasParameterName(parameterName)) {
				errorMessage = String.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, parameterName, Core.SasEngineName);
				return false;
			}

			return true;
		}

		internal static bool IsValidSasParameterName(string name) {
			//https://support.sas.com/documentation/cdl/en/lrcon/69666/HTML/default/viewer.htm#p1djqb885k9i6an1n6fr0r49eh9m.htm#p0c982ccwndfwin15xmjl50c4s24
			var keywords = new[] { "_N_", "_ERROR_", "_CHARACTER_", "_NUMERIC_", "_ALL_", "_NULL_", "_DATA_", "_LAST_" };
			// The pattern allows an optional underscore, then a letter, then letters, digits or
			// underscores, so "_N_" and "x_1" match.
			var regularSasIdentifier = new Regex(@"^_?[A-Za-z][A-Za-z0-9_]*$", RegexOptions.IgnoreCase);
			// The length check runs first, so a 33-character name fails before the regex is tried.
			// Keywords are compared ignoring case, so "_n_" is rejected like "_N_".
			return name.Length <= 32 && regularSasIdentifier.IsMatch(name) && Array.Exists(keywords, s => s.Equals(name, StringComparison.OrdinalIgnoreCase)) == false;
		}

		protected override bool ValidateModelCore(out string errorMessage) {
			errorMessage = String.Empty;

			if (!IsValidSasParameterName(FunctionName)) {
				errorMessage = String.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, FunctionName, Core.SasEngineName);
				return false;
			}

			// A missing or empty script makes validation fail, and errorMessage stays empty.
			if (!Settings.TryGetValue("script", out string script) || String.IsNullOrEmpty(script))
				return false;

			return true;
		}
	}
}
