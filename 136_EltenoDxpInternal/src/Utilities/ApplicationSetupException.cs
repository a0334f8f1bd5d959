using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Thrown when the application is set up wrongly (missing or bad installation or
	/// configuration); created through ExceptionHelper.ApplicationSetup.
	/// </summary>
	[Serializable]
	internal class ApplicationSetupException : Exception
	{
		public ApplicationSetupException()
		{
		}

		public ApplicationSetupException(string message) : base(message)
		{
		}

		public ApplicationSetupException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected ApplicationSetupException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
