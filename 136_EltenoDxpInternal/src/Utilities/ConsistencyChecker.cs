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

		/// <summary>
		/// Reports a failed assertion in debug builds; the program goes on either way.
		/// </summary>
		/// <param name="condition">The condition that is expected to hold.</param>
		/// <param name="message">What is inconsistent when it does not.</param>
		internal static void Assert(bool condition, string message)
		{
			System.Diagnostics.Debug.Assert(condition, message);
		}

		/// <summary>
		/// As <see cref="Assert"/>, and returns the condition so that the caller can take another
		/// way when it does not hold.
		/// </summary>
		internal static bool AssertAndReturnAssertValue(bool condition, string message)
		{
			Assert(condition, message);
			return condition;
		}
	}
}
