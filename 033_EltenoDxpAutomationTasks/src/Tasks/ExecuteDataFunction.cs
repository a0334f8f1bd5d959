using log4net;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
	/// <summary>
	/// Represents a task for executing a specific data function.
	/// </summary>
	[EltenoInternal, XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
	public class ExecuteDataFunction : TaskBase
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExecuteDataFunction));

		/// <summary>
		/// Creates a new <see cref="ExecuteDataFunction"/> instance.
		/// </summary>
		public ExecuteDataFunction()
			: base(Resources.ExecuteDataFunctionTitle,
					Resources.ExecuteDataFunctionDescription,
					false)
		{
		}

		/// <summary>
		/// Gets or sets the unique name of the data function to execute.
		/// </summary>
		[Description("The unique name of the Data Fuction to execute.")]
		public string DataFunctionName { get; set; }

		/// <summary>
		/// Executes the task.
		/// </summary>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			try
			{
				// Checked before the document, so a task with no name fails even when no analysis
				// is loaded.
				if (string.IsNullOrEmpty(DataFunctionName))
				{
					return new TaskExecutionStatus(false, Localization.FormatInvariant(Resources.ExecuteDataFunctionErrorNoneSelected, Title));
				}

				if (context.Application.Document == null)
				{
					Log.Error("Job " + context.Id + ", could not execute data function '" + DataFunctionName + "'. No analysis loaded.");
					return new TaskExecutionStatus(false, Localization.FormatInvariant(Resources.ExecuteDataFunctionError, DataFunctionName, Resources.NoAnalysisLoaded));
				}

				// The name match ignores case, and with duplicates that differ only in case the
				// first one wins.
				DataFunction dataFunction = context.Application.Document.Data.DataFunctions
					.FirstOrDefault(df => df.Name.Equals(DataFunctionName, StringComparison.OrdinalIgnoreCase));

				if (dataFunction == null)
				{
					string analysisPath = Common.GetPathOfCurrentDocument(context.Application);
					Log.Error("Job " + context.Id + ", could not execute data function '" + DataFunctionName + "'. Data function not found in analysis '" + analysisPath + "'.");
					return new TaskExecutionStatus(false, Localization.Format(Resources.ExecuteDataFunctionError, DataFunctionName, Localization.Format(Resources.ExecuteDataFunctionErrorFunctionNotFound, analysisPath)));
				}

				// A cached, up-to-date result counts as success without running, so the job may
				// finish without any new calculation.
				if (dataFunction.DataFunctionDefinition.AllowCaching && !dataFunction.NeedsRefresh)
				{
					Log.Info("Job " + context.Id + ", data function '" + DataFunctionName + "' allows caching and is up to date, no need to execute again. The old result is used.");
					return new TaskExecutionStatus(true);
				}

				if (Log.IsDebugEnabled)
				{
					Log.Debug("Job " + context.Id + ", executing data function: " + DataFunctionName + "...");
				}

				//When running as an automated job no setting for synchronous execution exists, so set it to always be on for now...
				if (!dataFunction.ImplementationFunction.ExecuteSynchronously(true))
				{
					//Error occurs if something fails in the script that prevents display of the modal dialog, but does not provide a proper error response.
					Log.Error("Job " + context.Id + ", failed to executed data function " + DataFunctionName + ". See above logging for more information.");
					return new TaskExecutionStatus(false, Localization.FormatInvariant(Resources.ExecuteDataFunctionError, DataFunctionName, Resources.ExecuteDataFunctionErrorSeeLogFile));
				}

				if (Log.IsDebugEnabled)
				{
					Log.Debug("Job " + context.Id + ", executed data function " + DataFunctionName + ".");
				}

				return new TaskExecutionStatus(true);
			}
			catch (Exception ex)
			{
				Log.Error("Job " + context.Id + ", could not execute data function '" + DataFunctionName + "' in analysis '" + Common.GetPathOfCurrentDocument(context.Application) + "'.", ex);
				return new TaskExecutionStatus(false, Localization.Format(Resources.ExecuteDataFunctionError, DataFunctionName, ex.Message));
			}
		}
	}
}
