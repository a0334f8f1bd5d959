/*
 * Validates script-based S-PLUS function definitions, which start as "Untitled" under the script
 * executor type, reusing the S-PLUS name rule for parameters and for the function name.
 */
using System;
using System.Globalization;

using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    [DoNotUseOutsideAssembly]
    internal class SPlusScriptFunctionDefinitionModel : FunctionDefinitionModel
    {
        public SPlusScriptFunctionDefinitionModel()
            : base("Untitled", DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor)
        {
        }

        public override bool IsValidParameterName(string parameterName, out string errorMessage)
		{
			errorMessage = String.Empty;

			if (!SPlusFunctionDefinitionModel.IsValidSplusParameterName(parameterName))
			{
				errorMessage = String.Format(CultureInfo.InvariantCulture,
					Resources.FunctionNameNotStandard, parameterName, Resources.SPlusEngineName);
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// The name is checked first and sets the error message; a valid name still fails when
		/// Settings has no "script" entry or that entry is empty, and errorMessage then stays
		/// empty.
		/// </summary>
		protected override bool ValidateModelCore(out string errorMessage)
        {
			errorMessage = string.Empty;

			if (!SPlusFunctionDefinitionModel.IsValidSplusParameterName(FunctionName))
			{
				errorMessage = String.Format(CultureInfo.InvariantCulture,
					Resources.FunctionNameNotStandard, FunctionName, Resources.SPlusEngineName);
				return false;
			}
            else if (Settings.TryGetValue("script", out string script) &&
                     !string.IsNullOrEmpty(script))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
