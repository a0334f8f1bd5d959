using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Preferences;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Exception thrown from the <see cref="Preference"/> service.
	/// </summary>
	[Serializable]
	internal class PreferenceException : Exception
	{
		private readonly string faultCode;
		private readonly string serverStackTrace;

		/// <summary>
		/// Serialization constructor; it must read the same keys that GetObjectData writes, or
		/// deserialization fails.
		/// </summary>
		private PreferenceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.faultCode = info.GetString("faultCode");
			this.serverStackTrace = info.GetString("serverStackTrace");
		}

		/// <summary>
		/// Creates a new preference exception.
		/// </summary>
		public PreferenceException(string faultCode, string message) : this(faultCode, message, null)
		{
		}

		/// <summary>
		/// Creates a new preference exception.
		/// </summary>
		public PreferenceException(string faultCode, string message, Exception innerException)
			: base(message, innerException)
		{
			// The server stack trace stays null here; only the constructor that takes a service
			// exception sets it.
			this.faultCode = faultCode;
		}

		[DoNotUseOutsideAssembly]
		internal PreferenceException(PreferenceServiceException serviceException)
			: this(serviceException.FaultCode, serviceException.Message, serviceException)
		{
			// Keeps the service exception as the inner exception and copies its server stack
			// trace, so both survive serialization.
			this.serverStackTrace = serviceException.ServerStackTrace;
		}

		/// <summary>
		/// Gets the fault code of the exception. The value match the constants, defined in <see cref="PrefSoapFaultCode"/>.
		/// </summary>
		public string FaultCode
		{
			get { return this.faultCode; }
		}

		/// <summary>
		/// Gets the server stack trace if available; otherwise an empty string.
		/// </summary>
		public string ServerStackTrace
		{
			get { return this.serverStackTrace; }
		}

		/// <internal />
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Both fields are added under fixed key names that the serialization constructor reads
			// back; renaming one on either side breaks round-tripping.
			info.AddValue("faultCode", this.faultCode);
			info.AddValue("serverStackTrace", this.serverStackTrace);
		}
	}
}
