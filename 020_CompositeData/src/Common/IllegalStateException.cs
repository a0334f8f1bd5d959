using System;

namespace Composite.Data.Common
{
	/// <summary> Exception thrown when a piece of code reaches a logic branch that
	/// is meant to be theoritically unreachable.  This is as opposed to a
	/// programming error, or, an IllegalArgumentException.
	/// 
	/// </summary>
	public sealed class IllegalStateException:System.ApplicationException
	{
		/// <summary>
		/// Carries only a message; there is no constructor that takes an inner exception.
		/// </summary>
		public IllegalStateException(System.String message):base(message)
		{
		}
		
		
		/// <summary>
		/// The returned copy carries a fixed message, not the message of this instance.
		/// </summary>
		public System.Exception clone()
		{
			return new IllegalStateException("eror!");
		}
		
		public string getClassName()
		{
			return "cs.ADONet.driver.lang.IllegalStateException";
		}
	}
}
