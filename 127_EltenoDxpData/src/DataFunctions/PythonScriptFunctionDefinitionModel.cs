/*
 * Validates Python script data functions. Parameter names and the function name must be
 * identifiers that are not in a fixed list of reserved words. A model also needs a non-empty
 * "script" setting. The base ValidateModel reaches ValidateModelCore only after its duplicate
 * input and output parameter checks pass.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Core = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.DataFunctions {
	[DoNotUseOutsideAssembly]
	internal class PythonScriptFunctionDefinitionModel : FunctionDefinitionModel {
		/// <summary>
		/// The starting name "Untitled" already passes the identifier check, so a fresh model fails
		/// only because it has no script.
		/// </summary>
		public PythonScriptFunctionDefinitionModel() : base("Untitled", DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor) { }

		public override bool IsValidParameterName(string parameterName, out string errorMessage) {
			errorMessage = string.Empty;
			if (!IsValidPythonIdentifierName(parameterName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, parameterName, Core.PythonEngineName);
				return false;
			}

			return true;
		}

		protected override bool ValidateModelCore(out string errorMessage) {
			errorMessage = string.Empty;

			if (!IsValidPythonIdentifierName(FunctionName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, FunctionName, Core.PythonEngineName);
				return false;
			}

			// Without a non-empty "script" value the model is invalid, but errorMessage stays
			// empty.
			if (!Settings.TryGetValue("script", out string script) || string.IsNullOrEmpty(script))
				return false;

			return true;
		}

		internal static bool IsValidPythonIdentifierName(string name) {
			// https://www.python.org/dev/peps/pep-0008/#function-and-variable-names
			//https://docs.python.org/3.6/reference/lexical_analysis.html#keywords
			var invalidKeywords = new[] {
				"True", "False", "None", "_", "and", "as", "assert", "break", "class",
				"continue", "def", "del", "elif", "else", "except", "finally", "for",
				"from", "global", "if", "import", "in", "is", "lambda", "nonlocal", "not",
				"or", "pass", "raise", "return", "try", "while", "with", "yield"};
			// Any number of leading underscores is allowed, so "__init" and "_x9" match, while
			// "9x" does not. A lone "_" matches the pattern and is rejected only because it is in
			// the keyword list.
			var regularPythonIdentifier = new Regex("^[_A-Za-z][_a-zA-Z0-9]*$");
			// Keywords are matched with EqualsOrdinal rather than the OrdinalIgnoreCase comparison
			// used by the MATLAB, SAS and SNext models.
			return regularPythonIdentifier.IsMatch(name)
				&& Array.Exists(invalidKeywords, s => s.EqualsOrdinal(name)) == false;
		}
	}
}
