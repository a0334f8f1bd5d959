/*
 * Turns an exception raised while adding data into an error dialog model. Contextual data-function
 * error details are used when present. Otherwise the exception's user message is used, reworded
 * for import failures caused by information-model validation or authorization faults.
 */
using System;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal static class AddDataExceptionHelper
	{
		public static ErrorDialogPromptModel CreateErrorPromptModel(Exception ex, string defaultMessage, string title)
		{
			DataFunctionExecutionError data;
			if (ExceptionHelper.TryGetContextualData(ex, out data))
			{
				return new ErrorDialogPromptModel(title, data.Title, data.Details, data.ErrorMessage, ex, ErrorDialogPromptModel.Severity.Error);
			}

			// Falls back to defaultMessage only when the exception carries no user message of its
			// own.
			string userMessage = ExceptionHelper.GetUserMessage(ex) ?? defaultMessage;

			if (ExceptionHelper.IsOfType(typeof (ImportException), ex))
			{
				InformationModelException imex = ex.InnerException as InformationModelException;
				if (imex != null && imex.FaultCode == InformationModelExceptionFaultCode.ValidationError)
				{
					userMessage = imex.BuildValidationMessage(Resources.ValidateIMDisplayName);
				}

				// The two fault codes differ, so at most one of these two branches replaces the
				// message.
				if (imex != null && imex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
					userMessage = Resources.IsExUnauthorizedError;
			}

			return new ErrorDialogPromptModel(title, userMessage, ex);
		}
	}
}
