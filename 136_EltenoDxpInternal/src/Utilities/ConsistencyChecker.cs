namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Checks the internal consistency of the program's own state; a failed check is a program
	/// error, not a user error.
	/// </summary>
	internal static class ConsistencyChecker
	{
		/// <summary>
		/// Throws an <see cref="System.InvalidOperationException"/> with the message when the condition does not hold.
		/// </summary>
		/// <param name="condition">The condition that must hold.</param>
		/// <param name="message">What is inconsistent when it does not.</param>
		internal static void Validate(bool condition, string message)
		{
			if (!condition)
			{
				throw ExceptionHelper.InvalidOperation(message);
			}
		}
	}
}
