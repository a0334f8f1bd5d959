/*
 * Exception type for preference service failures. Both preference clients route errors through
 * CreateCustomException here, which hands them to the generic ServiceException helper along with a
 * factory that builds this type from a fault.
 */
using Elteno.Dxp.Services.ZalviniaSoapServices;
using System;
using System.Linq;

namespace Elteno.Dxp.Services.Preferences
{
	/// <summary>
	/// PreferenceService exceptions wrapper.
	/// </summary>
	[Serializable]
	class PreferenceServiceException : ServiceException
	{

		/// <summary>
		/// Server.PreferenceService.NullArgumentError.
		/// </summary>
		public const string NullArgumentErrorFaultCode = "Server.PreferenceService.NullArgumentError";
		/// <summary>
		/// Server.PreferenceService.PreferenceStorageError.
		/// </summary>
		public const string PreferenceStorageErrorFaultCode = "Server.PreferenceService.PreferenceStorageError";
		/// <summary>
		/// Server.PreferenceService.PreferenceObjectIllegalAccessError.
		/// </summary>
		public const string PreferenceObjectIllegalAccessErrorFaultCode = "Server.PreferenceService.PreferenceObjectIllegalAccessError";


		/// <summary>
		/// Takes its state from an already built ServiceException through the base constructor.
		/// </summary>
		public PreferenceServiceException(ServiceException serviceException)
			: base(serviceException)
		{
		}

		#region Methods

		/// <summary>
		/// Creates a custom exception from an exception.
		/// </summary>
		public new static Exception CreateCustomException(Exception exception)
		{
			// FaultInfo is the fault detail type given to the helper, and the lambda wraps the
			// resulting fault exception.
			return CreateCustomException<PreferenceServiceException, FaultInfo>(exception,
				faultException => new PreferenceServiceException(faultException),
				null);
		}

		#endregion
	}
}
