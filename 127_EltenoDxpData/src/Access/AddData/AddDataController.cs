/*
 * Base for add-data controllers, where subclasses supply dialogs, file browsing, prompting and
 * document opening. The base routes opened file handles to an add-data flow and turns failures
 * into error dialogs. OpenFileHandles sorts handles by extension and takes one path in priority
 * order: ordinary data files, then a data function (.sfd), then a document (.dxp), then a mod
 * (.mod). In the data-file and .sfd paths the handles go to StartFlow, and in the .mod path to the
 * mod call. Error handling builds a prompt model that is null for cancellations, so no dialog
 * appears for them.
 */
using log4net;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.DataFunctions;
using static Elteno.Dxp.Data.DataRecommendations.AddDataInput;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using StfPath = System.IO.Path;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal abstract class AddDataController
	{
		/// <summary>
		/// Shared by all subclasses; the error helpers log through it at debug level.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(AddDataController));

		protected AddDataController(ImmutableSet<ImportMode> supportedImportModes) =>
			SupportedImportModes = supportedImportModes;

		public ImmutableSet<ImportMode> SupportedImportModes { get; }

		public abstract IEnumerable<InternalLibraryItemType.KnownType> SupportedLibraryTypes { get; }

		/// <summary>
		/// The base refuses by throwing; subclasses that can open documents override it.
		/// </summary>
		public virtual bool ConfirmCloseCurrentDocument()
		{
			throw ExceptionHelper.InvalidOperation("File open is currently only supported in Analyst");
		}

		/// <summary>
		/// Nothing is shown when the exception is a cancellation, including one wrapped in
		/// AggregateException, because the prompt model is then null.
		/// </summary>
		public void HandleAddDataException(
			Exception ex,
			string errorDialogTitle,
			string defaultErrorDialogMessage = null,
			bool logError = true)
		{
			ErrorDialogPromptModel model = GetAddDataErrorPromptModel(ex, errorDialogTitle, defaultErrorDialogMessage, logError);
			if (model != null)
				ShowErrorDialog(model);
		}

		/// <summary>
		/// Like HandleAddDataException, but the message is derived for the named file and logging
		/// always happens unless the exception is a cancellation.
		/// </summary>
		public void HandleLoadFileException(Exception ex, string fileName)
		{
			ErrorDialogPromptModel model = GetLoadFileErrorPromptModel(ex, fileName);
			if (model != null)
				ShowErrorDialog(model);
		}

		public abstract void AddDataFromUploadedFiles(AddDataEngine addDataEngine, IReadOnlyCollection<string> fileUploadIds);

		public abstract void BrowseLocalFiles(AddDataEngine addDataEngine);

		public abstract bool EditOnDemandSettings(
			DataOnDemand dataOnDemand, DataManager dataManager,
			DataTableRefreshMode refreshMode, Action<DataTableRefreshMode> setRefreshMode,
			IDataOnDemandDistinctValuesLoader distinctValuesLoader,
			DataOnDemandMetadata metadata,
			out Action rollback);

		public abstract DataSourcePromptMode GetDataSourcePromptMode(DataSource dataSource);

		public abstract IReadOnlyCollection<IFileHandle> GetFileHandlesFromFilePaths(IReadOnlyCollection<string> filePaths);

		public abstract FileOpenSettings GetFileOpenSettings(AddDataEngine addDataEngine);

		public void OpenFileHandles(AddDataEngine addDataEngine, IReadOnlyCollection<IFileHandle> fileHandles)
		{
			// Only the first .dxp, .sfd and .mod handle is kept; later ones of the same kind are
			// ignored. Every other extension counts as a data file.
			List<IFileHandle> dataFiles = new List<IFileHandle>();
			IFileHandle dxpFile = null;
			IFileHandle sfdFile = null;
			IFileHandle modFile = null;

			DisposableCollection disposablesToTransfer = new DisposableCollection();

			foreach (IFileHandle handle in fileHandles)
			{
				// Every handle is added, including ignored duplicates, so all of them share the
				// fate of whichever path is taken.
				disposablesToTransfer.Add(handle);

				if (".dxp".Equals(StfPath.GetExtension(handle.FileName), StringComparison.OrdinalIgnoreCase))
				{
					if (dxpFile == null)
						dxpFile = handle;
				}
				else if (".sfd".Equals(StfPath.GetExtension(handle.FileName), StringComparison.OrdinalIgnoreCase))
				{
					if (sfdFile == null)
						sfdFile = handle;
				}
				else if (".mod".Equals(StfPath.GetExtension(handle.FilePath), StringComparison.OrdinalIgnoreCase))
				{
					if (modFile == null)
						modFile = handle;
				}
				else
				{
					dataFiles.Add(handle);
				}
			}

			// Either add data from DataSource files or an SFD or MOD.
			if (dataFiles.Any())
			{
				// Data files win even when .sfd, .dxp or .mod handles came with them. For example,
				// [a.csv, b.sfd] gives a flow over a.csv alone, with b.sfd only carried along in
				// the collection.
				DataSourceAddDataFlow flow;
				try
				{
					// An ImportException from the count check or flow creation shows a dialog and
					// returns without starting a flow; other exception types propagate.
					ValidateNumberOfInputs(dataFiles.Count);
					flow = DataSourceAddDataFlow.FromFileHandles(addDataEngine.ServiceProvider, dataFiles);
				}
				catch (ImportException ex)
				{
					HandleAddDataException(ex, Resources.AddData_ErrorDialogTitle);
					return;
				}

				addDataEngine.StartFlow(flow, disposablesToTransfer);
			}
			else if (sfdFile != null)
			{
				AddDataFlow flow;
				try
				{
					DataFunctionDefinition dataFunction;
					// The stream is closed before the flow is built, and the flow gets the file
					// path rather than the stream. If the engine rejects the definition, the
					// method returns without a dialog.
					using (Stream stream = sfdFile.OpenRead())
					{
						dataFunction = DataFunctionDefinition.LoadScriptFile(stream);
						if (!addDataEngine.IsValid(dataFunction))
							return;
					}

					// The log context records the session and analysis instance ids of the
					// application thread.
					ApplicationThread applicationThread = addDataEngine.ServiceProvider.RequireService<ApplicationThread>();
					var dataFunctionActionLogContext = new DataFunctionActionLogContext(
						addDataEngine.ServiceProvider.RequireService<ServerLoggerManager>(),
						"Add data from file (plus)",
						applicationThread.SessionId,
						applicationThread.AnalysisInstanceId);
					flow = new DataFunctionAddDataFlow(dataFunction, sfdFile.FilePath, dataFunctionActionLogContext);
				}
				catch (Exception ex)
				{
					// Any exception here, including a load failure, shows a dialog with the
					// data-function fallback message.
					HandleAddDataException(ex, Resources.AddData_ErrorDialogTitle, Resources.AddData_CouldNotLoadDataFunctionDefinition);
					return;
				}

				addDataEngine.StartFlow(flow, disposablesToTransfer);
			}
			else if (dxpFile != null)
			{
				// Every handle except the .dxp one is added to disposablesToDispose, and both
				// collections are disposed once OpenNewDocumentFromFile returns or throws.
				DisposableCollection disposablesToDispose = new DisposableCollection();
				disposablesToDispose.AddRange(
					disposablesToTransfer.TakeOwnership().Where(o => (object)o != dxpFile));
				using (disposablesToDispose)
				using (disposablesToTransfer)
				{
					OpenNewDocumentFromFile(dxpFile);
				}
			}
			else if (modFile != null)
			{
				// A mod file needs existing tables; without them a warning lists the file name
				// with the reason.
				if (!addDataEngine.TablesExist)
				{
					string details = modFile.FileName + ": " + Resources.OpenModFile_ModFileRequiresDocument;
					ShowErrorDialog(Resources.AddData_ErrorDialogTitle, Resources.OpenModFile_CouldNotOpenOneOrMoreFiles, details, ErrorDialogPromptModel.Severity.Warning);
				}
				else
				{
					addDataEngine.AddModVisualizationToActivePageUsingModFile(modFile.FilePath, "OpenFileHandles", disposablesToTransfer);
				}
			}
		}

		public abstract void InvokePromptingOperation(string title, string description, AddDataPromptingOperation operation, Action<Exception> onFinished);

		/// <summary>
		/// The default throws NotSupportedException; clients that can paste override it.
		/// </summary>
		public virtual void PasteData(AddDataEngine addDataEngine) =>
			throw new NotSupportedException("Pasting data is not supported in the current client.");

		/// <summary>
		/// Occurs after a <see cref="LibraryEntry"/> has been selected
		/// </summary>
		public abstract void OpenNewDocumentFromLibraryEntry(LibraryEntry libraryEntry);

		public abstract bool SupportsAuthoring(DataSourceFactory factory);

		public abstract bool CanShowErrorDetails();

		public abstract void ShowErrorDialog(string title, string message, string details,
			ErrorDialogPromptModel.Severity severity);

		protected abstract void OpenNewDocumentFromFile(IFileHandle fileHandle);

		protected abstract void ShowErrorDialog(ErrorDialogPromptModel promptModel);

		public abstract void ValidateNumberOfInputs(int inputCount);

		private static ErrorDialogPromptModel GetAddDataErrorPromptModel(
			Exception ex,
			string errorDialogTitle,
			string defaultErrorDialogMessage,
			bool logError)
		{
			// Checked first, so cancellations are neither logged nor shown.
			if (IsCancellation(ex))
				return null;

			if (logError)
				Logger.Debug("An error occurred when adding data.", ex);

			// When the caller gives no message, the generic add-data failure message is the
			// fallback.
			return AddDataExceptionHelper.CreateErrorPromptModel(ex, defaultErrorDialogMessage ?? Resources.AddDataDefaultFailMessage, errorDialogTitle);
		}

		protected static ErrorDialogPromptModel GetLoadFileErrorPromptModel(
			 Exception ex, string fileName)
		{
			if (IsCancellation(ex))
				return null;

			// Logged before unwrapping, so the log keeps the full exception chain.
			Logger.Debug("Exception while loading file.", ex);
			ex = ExceptionHelper.Unwrap(ex);

			int startIndex;
			string message = FrameworkExceptionHelper.GetMessage(ex, fileName, out startIndex);

			// If the framework helper finds no specific message, a generic file-open failure
			// naming the file is used.
			return string.IsNullOrEmpty(message)
				? AddDataExceptionHelper.CreateErrorPromptModel(ex, Localization.Format(Resources.FileOpenFailed, fileName), Resources.LoadFileErrorTitle)
				: new ErrorDialogPromptModel(Resources.LoadFileErrorTitle, message, ex);
		}

		private static bool IsCancellation(Exception ex)
		{
			// Each AggregateException layer is peeled by InnerException, so only its first inner
			// exception is checked. An aggregate without an inner exception leaves null.
			while (ex is AggregateException)
				ex = ex.InnerException;

			// A null exception counts as a cancellation, so HandleAddDataException with null shows
			// nothing.
			return ex == null ||
				ExceptionHelper.IsOfType(typeof(CanceledException), ex, true) ||
				ExceptionHelper.IsOfType(typeof(OperationCanceledException), ex, true);
		}
	}
}
