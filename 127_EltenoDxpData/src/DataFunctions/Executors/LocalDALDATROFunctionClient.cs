/*
 * Runs a data function on a local DALDATRO engine by exchanging temp files with it. Each input
 * table is written to an SBDF file, and each output gets an empty SBDF file; the prepare methods
 * return lists that name these files. OnExecuting then writes an XML file describing the call and,
 * on a worker thread, runs a short script that passes that XML to the engine. CreateOutputReader
 * later reads each output file back by parameter name. Every temp file goes into one shared list,
 * which a FileCleanup registered in OnInit deletes when the invocation disposes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using log4net;
using log4net.Core;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using TIBCO.DALDATRO;
using Tibco.SplusServer.Api.Domain;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	/// <summary>
	/// Executes artifacts and data on the client using a DALDATRO engine.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LocalDALDATROFunctionClient : AbstractFunctionClient
	{
		#region " Fields & Constructors "

		/// <summary>
		/// Every temp file created by this client: inputs, outputs and the control XML. The same
		/// list instance is handed to FileCleanup, so it must not be replaced.
		/// </summary>
		private readonly List<string> fileNames;
		/// <summary>
		/// Maps output parameter name to its SBDF file so CreateOutputReader can find what the
		/// engine wrote.
		/// </summary>
		private readonly Dictionary<string, string> outputFileNames;

		/// <summary>
		/// Deletes the DALDATRO temp files; it shares the client's list, so files added after
		/// registration are still removed.
		/// </summary>
		internal class FileCleanup : IDisposable
		{
			/// <summary>
			/// Retries run while retryNo is 0 to 4, so a locked file gets five delete attempts with
			/// 300 ms pauses before giving up.
			/// </summary>
			private const int RetryCount = 4;
			private readonly List<string> fileNames;

			/// <summary>
			/// Deletes the given files when the operation is disposed.
			/// </summary>
			/// <param name="fileNames">The files to delete.</param>
			internal FileCleanup(List<string> fileNames)
			{
				this.fileNames = fileNames;
			}

			void IDisposable.Dispose()
			{
				foreach (string fileName in fileNames)
				{
					// Each file starts at retry 0. A failure is logged rather than thrown, so one
					// locked file does not stop the rest from being deleted.
					DeleteFile(fileName, 0, string.Empty);
				}

				// Clearing the shared list makes a second Dispose a no-op, because it stops the
				// loop above from touching the same paths again.
				fileNames.Clear();
			}

			private void DeleteFile(string fileName, int retryNo, string message)
			{
				// Reached only on the sixth call for a file, after five IOExceptions. The message
				// is the last exception's text, logged at Info level under the LocalFunctionClient
				// logger name.
				if (retryNo > RetryCount)
				{
					var loggingEvent = new LoggingEvent(
						AbstractFunctionClient.Logger.GetType(),
						LogManager.GetRepository(),
						"Elteno.Dxp.Data.DataFunctions.Executors.LocalFunctionClient",
						Level.Info,
						message,
						null);
					((ILoggerWrapper)AbstractFunctionClient.Logger).Logger.Log(loggingEvent);
					return;
				}

				try
				{
					// File.Delete does not throw for a missing file, so already-removed paths pass
					// silently. Only IOException is retried; other exceptions propagate out of
					// Dispose.
					File.Delete(fileName);
				}
				catch (IOException ioe)
				{
					Thread.Sleep(300);
					// The pre-increment passes the next attempt number. For example, a failure at
					// retry 4 calls with 5, which only logs.
					DeleteFile(fileName, ++retryNo, ioe.Message);
				}
			}
		}

		public LocalDALDATROFunctionClient(bool useRestrictedExecutionMode) : base(useRestrictedExecutionMode)
		{
			this.fileNames = new List<string>();
			this.outputFileNames = new Dictionary<string, string>();
		}

		#endregion // Fields

		#region " Properties "

		/// <inheritdoc/>
		protected override string UploadDataProgressMessage
		{
			get { return Resources.DALDATROEngineUploadingData; }
		}

		#endregion // Properties

		#region " Methods "
		
		/// <inheritdoc/>
		protected override IEnumerable<PromptRequest> OnInit(DataFunctionInvocation invocation)
		{
			// Registers cleanup before any temp file exists. Because the list is shared, files
			// added later by the prepare methods and OnExecuting are still deleted when the
			// invocation disposes it.
			this.DataFunctionInvocation.AddDisposableLater(new FileCleanup(fileNames));
			yield break;
		}


		/// <inheritdoc/>
		protected override Tibco.SplusServer.Api.Domain.List PrepareInputArtifact(InputParameter argument, DataRowReader value, string argTypeStr)
		{
			// Backslashes become forward slashes, so the path placed in the engine's argument list
			// carries no backslashes.
			string fileName = PathUtilities.GetTempPath().ReplaceOrdinal("\\", "/");
			
			fileName = fileName + System.Guid.NewGuid().ToString() + ".sbdf";
			fileNames.Add(fileName);

			using (var fileStream = new FileStream(fileName, FileMode.Create))
			{
				// Whether the SBDF is written run-length encoded comes from the
				// DataFunctionSettings service.
				var writer = new SbdfDataWriter(DataFunctionInvocation.ImportContext.GetService<DataFunctionSettings>().DaldatroUseRleSbdf);
				writer.Write(fileStream, value);
			}

			return new Tibco.SplusServer.Api.Domain.List(new SplusObject[]
			{
				CreateScalar("name", argument.Name),	// name of argument for the correct order of parameters
                CreateScalar("type", argTypeStr),		// type of data
                CreateScalar("isFile", true),			// indicate that the data is given via a file
                CreateScalar("value", fileName),		// a file name
            });
		}

		/// <inheritdoc/>
		protected override Tibco.SplusServer.Api.Domain.List PrepareOutputArtifact(OutputParameter result)
		{
			string fileName = PathUtilities.GetTempPath().ReplaceOrdinal("\\", "/");
			fileName = fileName + System.Guid.NewGuid().ToString() + ".sbdf";
			fileNames.Add(fileName);
			
			// Creates an empty output file up front. The engine is expected to fill it, and its
			// path is recorded below.
			using (new FileStream(fileName, FileMode.Create))
			{
			}

			// Dictionary.Add throws if two outputs share a name, so output names must be unique
			// per invocation.
			outputFileNames.Add(result.Name, fileName);

			return new Tibco.SplusServer.Api.Domain.List(new SplusObject[]
			{
				CreateScalar("name", result.Name),	// name of argument to get item in list
                CreateScalar("isFile", true),		// indicate that the data is given via a file
                CreateScalar("value", fileName),	// a file name
		    });
		}

		/// <inheritdoc/>
		protected override void OnExecuting()
		{
			var progress = ProgressService.CurrentProgress;

			progress.CheckCancel();
			var container = new SPlusContainer();

			var list = new Tibco.SplusServer.Api.Domain.List();
			list.Components.Add(new Component(CreateScalar("analyticType", AnalyticType)));
			list.Components.Add(new Component(CreateScalar("scriptOrFunctionName", ScriptOrFunctionStr)));
			list.Components.Add(new Component(CreateScalar("debug", Debug)));

			// Restricted execution is on if either the feature toggle or the constructor flag asks
			// for it. The same value is later passed into any execution error.
			var restrictedExecution = FeatureToggles.ForceDaldatroRestrictedExecution || UseRestrictedExecutionMode;
			if (restrictedExecution)
				list.Components.Add(new Component(CreateScalar("evalREX", true)));

			list.Components.Add(new Component(CreateList(SplusInputParameters, "inputs")));
			list.Components.Add(new Component(CreateList(SplusOutputParameters, "outputs")));
			// The packages vector is only added when there is at least one package.
			if (TrimmedPackageList.Count > 0)
			{
				var packages = new Component(CreateVector("packages", TrimmedPackageList));
				list.Components.Add(packages);
			}

			container.List = list;

			var xmlFile = PathUtilities.GetTempFileName("tmp_func");
			fileNames.Add(xmlFile);
			using (var fileStream = new FileStream(xmlFile, FileMode.Create))
			using (var outputStream = new StreamWriter(fileStream, new UTF8Encoding(false)))
			{
				var xmlSerializer = new XmlSerializer(container.GetType());
				xmlSerializer.Serialize(outputStream, container);
			}

			var daldatroCode = new StringBuilder();

			daldatroCode.Append("library(EltenoUtils);");
			daldatroCode.Append("library(EltenoData);");
			daldatroCode.Append("library(EltenoConnector);");
			daldatroCode.Append(
				Localization.FormatInvariant(
					"EltenoConnector::execEltenoAnalytic(SPXML.file=\"{0}\")", xmlFile.ReplaceOrdinal("\\", "\\\\")));

			DALDATROScriptResult result = null;
			var executeMonitor = new object();
			var executeCompleted = false;
			var daldatroManager = this.DataFunctionInvocation.ImportContext.GetService<DALDATROManager>();
			var daldatroScript = new DALDATROScript(daldatroCode.ToString(), string.Empty);
			Exception scriptException = null;
			// The script runs on its own thread so this thread can keep polling for cancellation
			// while the engine works.
			var tr = new Thread(() =>
			{
				try
				{
					result = daldatroManager.ExecuteScript(daldatroScript);
				}
				catch (Exception e)
				{
					scriptException = e;
				}
				finally
				{
					// Set in finally so the waiting loop is released whether the script returns or
					// throws.
					lock (executeMonitor)
					{
						executeCompleted = true;
						Monitor.PulseAll(executeMonitor);
					}
				}
			});

			progress.CheckCancel();
			tr.Start();

			lock (executeMonitor)
			{
				while (true)
				{
					try
					{
						// Cancellation is checked before completion in each pass, so a cancel seen
						// at that point still cancels the script and throws even if the script has
						// just finished.
						progress.CheckCancel();
					}
					catch(ProgressCanceledException)
					{
						daldatroManager.CancelScript(daldatroScript);
						throw;
					}

					if (executeCompleted) break;
					// The one-second timeout bounds how long a cancel request waits to be noticed
					// if no pulse arrives.
					Monitor.Wait(executeMonitor, 1000);
				}
			}

			if (scriptException != null)
				throw new InvalidOperationException("Failed to execute script", scriptException);

			// Debug output goes to the load report as a notice when one exists, otherwise to a
			// notification truncated to MaxScriptOutputLength with Windows line endings.
			if (Debug && result.HasOutput)
			{
				Logger.Debug("Local DALDATRO script output: \n" + result.Output);

				if (this.DataFunctionInvocation.LoadReport != null)
				{
					this.DataFunctionInvocation.LoadReport.AddNotice(result.Output);
				}
				else
				{
					var notificationService = this.DataFunctionInvocation.ImportContext.GetService<NotificationService>();
					notificationService.AddInformationNotification(
						string.Format(
							CultureInfo.CurrentCulture,
							Properties.Resources.DataFunctionDebugOutput,
							this.DataFunctionInvocation.DataFunctionDefinition.DisplayName), 
							null, 
							Elteno.Dxp.Internal.Utilities.Strings.EnforceMaxLength(result.Output.ReplaceOrdinal("\n", "\r\n"), MaxScriptOutputLength));
				}
			}

			// Warnings
			if (result.HasWarnings)
			{
				if (this.DataFunctionInvocation.LoadReport != null)
				{
					this.DataFunctionInvocation.LoadReport.AddWarning(result.Warnings);
				}
				else
				{
					this.DataFunctionInvocation.ImportContext.GetService<NotificationService>().AddWarningNotification(
						Resources.DALDATROEngineWarning, null, result.Warnings.ReplaceOrdinal("\n", "\r\n"));
				}
			}
			
			if (result.HasError)
			{
				// Engine errors become an InvalidOperationException carrying a
				// DataFunctionExecutionError as contextual data; the restricted flag computed
				// above is passed in along with the error text.
				InvalidOperationException exception = ExceptionHelper.InvalidOperation(Resources.DALDATROEngineError);
				DataFunctionExecutionError error = DataFunctionExecutionError.Create(DataFunctionInvocation, result.Error.ReplaceOrdinal("\n", "\r\n"), restrictedExecution, false, false);
				ExceptionHelper.SetContextualData(exception, error);
				throw exception;
			}
		}

		/// <inheritdoc/>
		protected override DataRowReader CreateOutputReader(DataFunctionInvocation invocation, OutputParameter result,
			ColumnOrigin inputColumnsOrigin)
		{
			// The indexer throws if PrepareOutputArtifact was never called for this name. A
			// missing file yields null instead of a reader.
			string outputFile = outputFileNames[result.Name];
			if (!File.Exists(outputFile))
				return null;

			return new SbdfDataRowReader(
					FileDataSource.OpenFileStream(outputFile, true),
					new PartialDataLoadReport(),
					DataOrigin.DataFunction(invocation.DataFunctionDefinition, result),
					columnOrigin => ColumnOrigin.Combine(columnOrigin, inputColumnsOrigin));
		}

		#endregion // Methods
	}
}
