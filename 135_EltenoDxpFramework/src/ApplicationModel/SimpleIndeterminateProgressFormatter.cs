using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Formats the number of completed steps into a format string, e.g. "{0} rows read".
	/// </summary>
	[ApiVersion("2.0")]
	public class SimpleIndeterminateProgressFormatter : IndeterminateProgressFormatter
	{
		/// <summary>
		/// The format string; {0} is the number of completed steps.
		/// </summary>
		private readonly string formatString;

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleIndeterminateProgressFormatter"/> class.
		/// </summary>
		/// <param name="formatString">The format string; {0} is the number of completed steps.</param>
		[ApiVersion("2.0")]
		public SimpleIndeterminateProgressFormatter(string formatString)
		{
			this.formatString = formatString;
		}

		/// <summary>
		/// Formats the progress.
		/// </summary>
		/// <param name="completed">The number of completed steps.</param>
		/// <returns>The progress description.</returns>
		[ApiVersion("2.0")]
		public override string FormatProgress(long completed)
		{
			return Localization.Format(this.formatString, completed);
		}
	}
}
