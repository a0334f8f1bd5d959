using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Notifications
{
	/// <summary>
	/// Context that makes available functionality that is needed by notification views in the web client.
	/// </summary>
	internal sealed class NotificationViewContext
	{
		private readonly Action<string> executeScript;

		/// <summary>
		/// Constructs a new instance for the specified analysis.
		/// </summary>
		/// <param name="analysisApplication">Analysis that the notification belongs to.</param>
		/// <param name="executeScript">The action that will execute the script.</param>
		public NotificationViewContext(AnalysisApplication analysisApplication, Action<string> executeScript)
		{
			// The analysis is required, while the script action is not checked here.
			AnalysisApplication = analysisApplication.ValidateNotNull();
			this.executeScript = executeScript;
		}

		/// <summary>
		/// Gets the analysis that the notification belongs to.
		/// </summary>
		public AnalysisApplication AnalysisApplication { get; }

		/// <summary>
		/// Executes the provided script.
		/// </summary>
		/// <param name="scriptCode">The script to execute on the client.</param>
		public void ExecuteScript(string scriptCode)
		{
			// Forwards the script to the owning web view, which sends it to the client through an
			// update.
			executeScript(scriptCode);
		}
	}
}
