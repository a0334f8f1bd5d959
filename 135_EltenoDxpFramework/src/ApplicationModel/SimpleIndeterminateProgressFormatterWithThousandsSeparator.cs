using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// SimpleIndeterminateProgressFormatter which adds a thousand separator.
	/// </summary>
	internal class SimpleIndeterminateProgressFormatterWithThousandsSeparator : IndeterminateProgressFormatter
	{
		#region Constructors and Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleIndeterminateProgressFormatterWithThousandsSeparator"/> class.         
		/// </summary>		
		/// <param name="formatString">The format string.</param>		
		public SimpleIndeterminateProgressFormatterWithThousandsSeparator(string formatString) : this(formatString, true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleIndeterminateProgressFormatterWithThousandsSeparator"/> class.         
		/// </summary>		
		/// <param name="formatString">The format string.</param>		
		/// <param name="formatZeroProgress">The format zero progress.</param>		
		public SimpleIndeterminateProgressFormatterWithThousandsSeparator(string formatString, bool formatZeroProgress)
		{
			this.formatString = formatString;
			this.formatZeroProgress = formatZeroProgress;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Formats the progress.
		/// </summary>
		/// <param name="completed">The completed.</param>
		/// <returns>The percentage string.</returns>
		public override string FormatProgress(long completed)
		{
			// An empty string is returned only for exactly zero while formatZeroProgress is false.
			// The one-argument constructor sets it true, so zero is shown by default.
			if (!this.formatZeroProgress && completed == 0)
			{
				return string.Empty;
			}

			// N0 groups digits and drops decimals, so 1234567 becomes "1,234,567" under an English
			// culture. The grouped text is passed as the only format argument.
			return Localization.Format(this.formatString, new object[] { completed.ToString(@"N0", Localization.CurrentCulture) });
		}
		#endregion

		#region Instance Fields
		/// <summary>
		/// The format string
		/// </summary>
		private readonly string formatString;

		/// <summary>
		/// The format zero progress
		/// </summary>
		private readonly bool formatZeroProgress;
		#endregion
	}
}
