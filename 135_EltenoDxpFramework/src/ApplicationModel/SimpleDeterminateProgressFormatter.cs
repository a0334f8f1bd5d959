using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Formats the completed and total steps into a format string, e.g. "{0} of {1}".
	/// </summary>
	[ApiVersion("2.0")]
	public class SimpleDeterminateProgressFormatter : DeterminateProgressFormatter
	{
		/// <summary>
		/// The format string; {0} is the number of completed steps and {1} the total.
		/// </summary>
		private readonly string formatString;

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleDeterminateProgressFormatter"/> class.
		/// </summary>
		/// <param name="formatString">The format string; {0} is the number of completed steps and {1} the total.</param>
		[ApiVersion("2.0")]
		public SimpleDeterminateProgressFormatter(string formatString)
		{
			this.formatString = formatString;
		}

		/// <summary>
		/// Formats the progress.
		/// </summary>
		/// <param name="completed">The number of completed steps.</param>
		/// <param name="total">The total number of steps.</param>
		/// <returns>The progress description.</returns>
		[ApiVersion("2.0")]
		public override string FormatProgress(long completed, long total)
		{
			return Localization.Format(this.formatString, completed, total);
		}
	}
}
