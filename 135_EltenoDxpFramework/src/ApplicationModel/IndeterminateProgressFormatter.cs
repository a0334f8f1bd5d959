using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Formats the progress of a subtask whose total number of steps is not known.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class IndeterminateProgressFormatter
	{
		/// <summary>
		/// Formats the progress.
		/// </summary>
		/// <param name="completed">The number of completed steps.</param>
		/// <returns>The progress description.</returns>
		[ApiVersion("2.0")]
		public abstract string FormatProgress(long completed);
	}
}
