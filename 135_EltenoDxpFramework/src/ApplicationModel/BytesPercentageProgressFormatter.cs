using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Formats the progress of a subtask that processes a known number of bytes, as a percentage
	/// ({0}), the processed size ({1}) and the total size ({2}).
	/// </summary>
	internal class BytesPercentageProgressFormatter : DeterminateProgressFormatter
	{
		/// <summary>
		/// The format string; {0} is the percentage done, {1} the processed and {2} the total size.
		/// </summary>
		private readonly string formatString;

		/// <summary>
		/// Initializes a new instance of the <see cref="BytesPercentageProgressFormatter"/> class.
		/// </summary>
		/// <param name="formatString">The format string; {0} is the percentage done, {1} the processed and {2} the total size.</param>
		public BytesPercentageProgressFormatter(string formatString)
		{
			this.formatString = formatString;
		}

		/// <summary>
		/// Formats the progress.
		/// </summary>
		/// <param name="completed">The number of processed bytes.</param>
		/// <param name="total">The total number of bytes.</param>
		/// <returns>The progress description.</returns>
		public override string FormatProgress(long completed, long total)
		{
			// An empty total counts as done; the percentage is kept within 0..100.
			int percentage = total <= 0 ? 100 : (int)Math.Min(100, Math.Max(0, (100 * completed) / total));
			return Localization.Format(this.formatString, percentage, BytesIndeterminateProgressFormatter.FormatBytes(completed), BytesIndeterminateProgressFormatter.FormatBytes(total));
		}
	}
}
