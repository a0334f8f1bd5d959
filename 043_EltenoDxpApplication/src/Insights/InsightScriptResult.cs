using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Application.Insights
{
	/// <summary>
	/// Encapsulates the result of a script execution.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class InsightScriptResult
	{
		private readonly string output;
		private readonly string warnings;
		private readonly string error;
		private readonly string traceback;
		private readonly bool canceled;

		/// <summary>
		/// Creates an insight script result that is canceled.
		/// </summary>
		internal InsightScriptResult()
		{
			this.output = String.Empty;
			this.warnings = String.Empty;
			this.error = String.Empty;
			this.traceback = String.Empty;
			// Only this constructor sets canceled, so the four-argument results always count as
			// not canceled.
			this.canceled = true;
		}

		/// <summary>
		/// Creates a new instance of <see cref="InsightScriptResult"/>.
		/// </summary>
		/// <param name="output">The output that was written during script execution.</param>
		/// <param name="warnings">The warnings that were written during script execution.</param>
		/// <param name="error">The error result of the script execution.</param>
		/// <param name="traceback">The traceback result from the script execution.</param>
		internal InsightScriptResult(string output, string warnings, string error, string traceback)
		{
			// These values are stored as given and may be null, so the Has* checks treat null and
			// empty the same way.
			this.output = output;
			this.warnings = warnings;
			this.error = error;
			this.traceback = traceback;
		}

		/// <summary>
		/// Gets a boolean that indicates whether the script was successful.
		/// </summary>
		public bool IsSuccessful { get { return !this.canceled && String.IsNullOrEmpty(this.error); } }

		/// <summary>
		/// Gets a boolean that indicates whether the script execution was canceled.
		/// </summary>
		public bool WasCanceled { get { return this.canceled; } }

		/// <summary>
		/// Gets a boolean that indicates whether the script provided output.
		/// </summary>
		public bool HasOutput { get { return !String.IsNullOrEmpty(this.output); } }

		/// <summary>
		/// Gets the output that resulted from the script execution.
		/// </summary>
		public string Output { get { return this.output; } }

		/// <summary>
		/// Gets a boolean that indicates whether the script provided warnings.
		/// </summary>
		public bool HasWarnings { get { return !String.IsNullOrEmpty(this.warnings); } }

		/// <summary>
		/// Gets the warnings that resulted from the script execution.
		/// </summary>
		public string Warnings { get { return this.warnings; } }

		/// <summary>
		/// Gets a boolean that indicates whether the script provided an error.
		/// </summary>
		public bool HasError { get { return !String.IsNullOrEmpty(this.error); } }

		/// <summary>
		/// Gets the error that resulted from the script execution.
		/// </summary>
		public string Error { get { return this.error; } }

		/// <summary>
		/// Gets a boolean that indicates whether the script provided a traceback.
		/// </summary>
		public bool HasTraceback { get { return !String.IsNullOrEmpty(this.traceback); } }

		/// <summary>
		/// Gets the traceback that resulted from the script execution.
		/// </summary>
		public string Traceback { get { return this.traceback; } }
	}
}
