/*
 * Exception for preference administration that carries a fault code with its message; the internal
 * constructors set the code, while the public ones leave it at the enum's default value.
 */
using System;
using Elteno.Dxp.Services.Preferences;

namespace Elteno.Dxp.Framework.Preferences.Administration
{
	class PreferenceAdministrationException : Exception
	{
		private readonly PreferenceAdministrationExceptionFaultCode faultCode;

		public PreferenceAdministrationException(string message) : base(message) { }

        public PreferenceAdministrationException() { }

		public PreferenceAdministrationException(string message, Exception innerException) : base(message, innerException)	{}

		/// <summary>
		/// Only the service exception's message is kept, not the exception itself as inner
		/// exception, and the fault code becomes Undefined; a null argument throws when Message is
		/// read.
		/// </summary>
		internal PreferenceAdministrationException(PreferenceServiceException serviceException)
			: base(serviceException.Message)
		{
			faultCode = PreferenceAdministrationExceptionFaultCode.Undefined;
		}

		internal PreferenceAdministrationException(PreferenceAdministrationExceptionFaultCode faultCode)
		{
			this.faultCode = faultCode;
		}

		internal PreferenceAdministrationException(PreferenceAdministrationExceptionFaultCode faultCode, string message)
			: base(message)
		{
			this.faultCode = faultCode;
		}

		/// <summary>
		/// The wrapped exception supplies both the message and the inner exception, so it must not
		/// be null.
		/// </summary>
		internal PreferenceAdministrationException(PreferenceAdministrationExceptionFaultCode faultCode, Exception exception)
			: base(exception.Message, exception)
		{
			this.faultCode = faultCode;
		}

		/// <summary>
		/// Fixed after construction because the backing field is readonly.
		/// </summary>
		public PreferenceAdministrationExceptionFaultCode FaultCode
		{
			get { return faultCode; }
		}
	}
}
