using System;
using System.Collections.Generic;
using Elteno.Ixtevio.Data.Access.Adapters;
using Elteno.Ixtevio.Data.Properties;
using log4net.Core;
using Elteno.Ixtevio.Internal;

namespace Elteno.Ixtevio.Data.Access.Adapters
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
            errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterExceptionError_ExceptionTextLabel, exception.ToString()));
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }

        internal override Level GetSuitableLogLevel()
        {
            return Level.Error;
        }
    }
}
