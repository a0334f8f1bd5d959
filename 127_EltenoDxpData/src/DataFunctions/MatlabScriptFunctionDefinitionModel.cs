/*
 * Validates MATLAB script data functions, which start from the name "Untitled". Parameter names
 * and the function name must match an identifier pattern and must not be one of a few reserved
 * words. A model also needs a non-empty "script" setting. The base ValidateModel calls
 * ValidateModelCore only after its duplicate-parameter checks pass.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Core = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.DataFunctions {
	[DoNotUseOutsideAssembly]
	internal class MatlabScriptFunctionDefinitionModel : FunctionDefinitionModel {
		public MatlabScriptFunctionDefinitionModel() : base("Untitled", DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor) {}

		public override bool IsValidParameterName(string parameterName, out string errorMessage) {
			errorMessage = string.Empty;
			if (!IsValidMatlabParameterName(parameterName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, parameterName, Core.MatlabEngineName);
				return false;
			}

			return true;
		}

		internal static bool IsValidMatlabParameterName(string name) {
			//https://www.mathworks.com/help/matlab/ref/namelengthmax.html
			//https://www.mathworks.com/help/matlab/matlab_prog/variable-names.html
			var keywords = new[] { "if", "else", "end" };
			// The name may start with one optional underscore, then needs a letter, then letters,
			// digits or underscores; "_x1" matches, while "1x" and "__x" do not.
			var regularMatlabIdentifier = new Regex("^_?[A-Za-z][A-Za-z0-9_]*$");
			// Keywords are compared with OrdinalIgnoreCase, so "End" and "IF" are rejected as well
			// as "end".
			return regularMatlabIdentifier.IsMatch(name) && Array.Exists(keywords, s => s.Equals(name, StringComparison.OrdinalIgnoreCase)) == false;
		}

		protected override bool ValidateModelCore(out string errorMessage) {
			errorMessage = string.Empty;

			if (!IsValidMatlabParameterName(FunctionName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, FunctionName, Core.MatlabEngineName);
				return false;
			}

			// A missing or empty "script" setting makes validation fail, and errorMessage is left
			// empty.
			if (!Settings.TryGetValue("script", out string script) || string.IsNullOrEmpty(script))
				return false;

			return true;
		}
	}
}
