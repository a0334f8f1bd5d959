using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Thrown when applying a document state fails.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class ApplyStateException : Exception
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ApplyStateException"/> class.
		/// </summary>
		/// <param name="originalException">The original exception.</param>
		[DoNotUseOutsideAssembly]
		internal ApplyStateException(Exception originalException) :
			base(Localization.Format("An exception occurred during applying document state."), originalException)
		{
		}

		/// <summary>
		/// Deserialization constructor required by the Serializable contract; without it the
		/// exception cannot cross application domains. No own fields, so the base restores
		/// everything.
		/// </summary>
		private ApplyStateException(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
		}

		#endregion
	}
}
