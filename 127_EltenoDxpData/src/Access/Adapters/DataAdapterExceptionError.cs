/*
 * Turns an exception into an adapter error. It has a fixed localized message, the full exception
 * text as its single detail, no context, and a log level of Error.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Properties;
using log4net.Core;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    [DoNotUseOutsideAssembly]
    internal class DataAdapterExceptionError : DataAdapterError
    {
        private readonly Exception exception;

        public DataAdapterExceptionError(Exception exception)
        {
            this.exception = exception;
        }

        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterExceptionError;
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // ToString gives the type, message, stack trace and inner exceptions, not just
            // Message.
            errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterExceptionError_ExceptionTextLabel, exception.ToString()));
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }

        /// <summary>
        /// Overrides the level chosen by the base class, so these errors are always logged as
        /// Error.
        /// </summary>
        internal override Level GetSuitableLogLevel()
        {
            return Level.Error;
        }
    }
}
