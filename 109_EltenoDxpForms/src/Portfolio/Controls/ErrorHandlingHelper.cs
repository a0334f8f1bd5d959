using System;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
	[DoNotUseOutsideAssembly]
	class ErrorHandlingHelper
	{
        /// <summary>
        /// Calls the executor and reports any error using the errorReporter
        /// </summary>
        /// <param name="executor">Executor to call</param>
        /// <param name="errorReporter">Where to report error</param>
        /// <param name="errorTitle">Title for the error</param>
        /// <param name="errorMessage">The error message prefix</param>
        public static void PerformWithErrorHandling( Executor executor, IErrorReporter errorReporter, string errorTitle, string errorMessage )
		{
			// The timing block is named after the executor's method, e.g. "Portfolio.Rename"; the
			// block is also closed when the executor throws.
			using (Timing.BeginBlock("Portfolio." + executor.Method.Name))
			{
				try
				{
					executor();
				}
				catch (ListsException lex)
				{
					errorReporter.ReportError(errorTitle, errorMessage, lex);
				}
				catch (Exception ex)
				{
					errorReporter.ReportError(errorTitle, errorMessage, ex);
				}
			}
		}

        /// <summary>
        /// Calls the executor and ignores any error
        /// </summary>
        /// <param name="executor">Executor to call</param>
        public static void PerformWithSilentErrorHandling( Executor executor)
        {
            using (Timing.BeginBlock("Portfolio." + executor.Method.Name))
            {
                try
                {
                    executor();
                }
                catch
                {
                }
            }
        }
    }
}
