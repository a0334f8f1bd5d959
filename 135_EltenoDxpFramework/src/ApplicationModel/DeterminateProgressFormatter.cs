using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Formats the progress of a subtask with a known total number of steps.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class DeterminateProgressFormatter
	{
		/// <summary>
		/// Formats the progress.
		/// </summary>
		/// <param name="completed">The number of completed steps.</param>
		/// <param name="total">The total number of steps.</param>
		/// <returns>The progress description.</returns>
		[ApiVersion("2.0")]
		public abstract string FormatProgress(long completed, long total);
	}
}
