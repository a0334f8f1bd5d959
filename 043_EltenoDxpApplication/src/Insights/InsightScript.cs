using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Insights
{
	/// <summary>
	/// Script that is executed against the Insight Tool.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class InsightScript
	{
		private readonly string scriptText;
		/// <summary>
		/// This flag can still change after construction, while the script text cannot.
		/// </summary>
		private bool canceled;

		/// <summary>
		/// Creates a new instance of <see cref="InsightScript"/>.
		/// </summary>
		/// <param name="scriptText">The script to execute.</param>
		public InsightScript(string scriptText)
		{
			// Null is normalized to empty, so ScriptText is never null.
			this.scriptText = string.IsNullOrEmpty(scriptText) ? string.Empty : scriptText;
		}

		/// <summary>
		/// Gets the script text that should be executed.
		/// </summary>
		public string ScriptText
		{ get { return this.scriptText; } }

		/// <summary>
		/// Gets or sets a value indicating whether the script has been canceled.
		/// </summary>
		internal bool Canceled
		{
			get { return this.canceled; }
			set { this.canceled = value; }
		}
	}
}
