/*
 * Carries a user-directory fault code along with the usual message and inner exception. It can
 * also wrap a service-level fault so that the fault's code, message and server-side stack trace
 * travel with it.
 */
using System;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Framework.UserDirectory
{
    using System.Diagnostics.CodeAnalysis;
    using Elteno.Dxp.Internal;

    internal class UserDirectoryException : Exception
    {
        string faultCode;
        string serverStackTrace;

        public UserDirectoryException(string faultCode, string message)
            : this (faultCode, message, null)
        {
        }

        /// <summary>
        /// FaultCode may be null; nothing here checks it.
        /// </summary>
        public UserDirectoryException(string faultCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.faultCode = faultCode;
        }

        /// <summary>
        /// The wrapped service exception becomes InnerException. ServerStackTrace stays null for
        /// every other constructor.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal UserDirectoryException(UserDirectoryServiceException serviceException)
            : this(serviceException.FaultCode, serviceException.Message, serviceException)
        {
            this.serverStackTrace = serviceException.ServerStackTrace;
        }

        public string FaultCode
        {
            get { return this.faultCode; }
        }

        public string ServerStackTrace
        {
            get { return this.serverStackTrace; }
        }
    }
}
