/*
 * Validates R script data functions. Both parameter names and the function name use
 * RFunctionDefinitionModel's R identifier check, and failures are reported under the R engine
 * name. Unlike the R function model, it starts from "Untitled" and also requires a non-empty
 * "script" setting.
 */
using System.Globalization;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Core = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.DataFunctions {
	[DoNotUseOutsideAssembly]
	internal class RScriptFunctionDefinitionModel : FunctionDefinitionModel {
		public RScriptFunctionDefinitionModel() : base("Untitled", DataFunctionExecutorTypeIdentifiers.RScriptExecutor) {}

		public override bool IsValidParameterName(string parameterName, out string errorMessage) {
			errorMessage = string.Empty;
			if (!RFunctionDefinitionModel.IsValidRParameterName(parameterName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, parameterName, Core.REngineName);
				return false;
			}

			return true;
		}

		protected override bool ValidateModelCore(out string errorMessage) {
			errorMessage = string.Empty;

			if (!RFunctionDefinitionModel.IsValidRParameterName(FunctionName)) {
				errorMessage = string.Format(CultureInfo.InvariantCulture, Core.FunctionNameNotStandard, FunctionName, Core.REngineName);
				return false;
			}

			// A missing or empty script makes validation fail with errorMessage left empty.
			if (!Settings.TryGetValue("script", out string script) || string.IsNullOrEmpty(script))
				return false;

			return true;
		}
	}
}
