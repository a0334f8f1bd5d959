/*
 * CreateCustomException asks the generic ServiceException factory, typed with FaultInfo, to
 * convert an exception. It then wraps the resulting ServiceException in this class through the
 * private constructor.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.Library
{
	[Serializable]
	internal class LibraryServiceException : ServiceException
	{
		private LibraryServiceException(ServiceException serviceException)
			: base(serviceException)
		{
		}

		public static new Exception CreateCustomException(Exception exception)
		{
			return ServiceException.CreateCustomException<LibraryServiceException, FaultInfo>(
				exception,
				(serviceException) => new LibraryServiceException(serviceException),
				null);
		}
	}
}
