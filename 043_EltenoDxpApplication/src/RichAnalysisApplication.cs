/*
 * Extends the analysis application with exit handling, file opening and a reaction to server
 * availability changes. The constructor subscribes to the connectivity service's availability
 * event and synchronizes the embedded browser runtime options with the stored preferences; Dispose
 * removes that subscription again. Exit does anything only after SetExitHandler has supplied a
 * delegate, and then it closes the document and raises the exiting notification before invoking
 * it. Opening a file path goes through the persistence manager, runs OpenCore as a prompting
 * operation, and then sets the file name and title for analysis documents.
 */
using System.IO;
using Elteno.Dxp.Application.Cef;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Cef;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a elteno application. This class contain properties and methods that works on and with the application
	/// as a whole.
	/// </summary>
	internal sealed class RichAnalysisApplication : AnalysisApplication
	{
		#region Private fields

		/// <summary>
		/// Stays null until SetExitHandler is called, and while it is null Exit returns without
		/// closing anything.
		/// </summary>
		private ExitHandler exitHandler;

		private ConnectivityService connectivityService;
		#endregion
		#region Construction time
		internal override bool InsightServiceEnabled { get; set; } = true;
		/// <summary>Creates an instance of this class.</summary>
		internal RichAnalysisApplication(UserServiceRegistry parentProvider, ServiceFactory serviceFactory, AddInManager addInManager, bool disableMultipleViews, bool enablePreferenceManager)
			: base(parentProvider, enablePreferenceManager, serviceFactory, addInManager, disableMultipleViews)
		{
			this.exitHandler = null;
			this.connectivityService = this.GetService<ConnectivityService>();
			// This subscription is undone in Dispose, which also clears the field.
			connectivityService.ServerAvailabilityChanged += ConnectivityServiceServerAvailabilityChanged;
			Cef.CefRuntimeOptions.SynchronizeWithPreferences(this.GetService<PreferenceManager>().GetPreference<CefPreferences>(), this.GetService<NotificationService>());
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Clearing the field after unsubscribing makes a second Dispose call skip this block,
			// so the handler is removed only once.
			if (connectivityService!=null)
			{
				connectivityService.ServerAvailabilityChanged -= ConnectivityServiceServerAvailabilityChanged;
				connectivityService = null;
			}
		}
		#endregion
		#region Public methods

		/// <summary>
		/// Exits the <see cref="RichAnalysisApplication"/>.
		/// </summary>
		public override void Exit()
		{
			ValidateCurrentThreadMayAccessApplication();
			// Reading the field into a local means the delegate that passed the null check is the
			// same one invoked at the end.
			ExitHandler exitHandler = this.exitHandler;
			if (exitHandler != null)
			{
				// The current document has to be closed down before we exit the application.
				if (this.DocumentManager != null)
				{
					this.CloseDocument();
				}
				// The order matters: the document is closed first, then listeners are told about
				// the exit, and only then does the handler run.
				this.OnExiting();
				exitHandler();
			}
		}

		#endregion
		#region Internal methods

		/// <summary>
		/// Sets the exit handler that is to be used when <see cref="RichAnalysisApplication.Exit" /> is called.
		/// </summary>
		/// <param name="handler">A delegate.</param>
		internal void SetExitHandler(ExitHandler handler)
		{
			this.exitHandler = handler;
		}

		#endregion
		#region Public methods

		/// <summary>
		/// Opens the specified file.
		/// </summary>
		/// <param name="filePath">The path to the file that should be opened.</param>
		/// <param name="documentOpenSettings">The options that should be used when opening the document.</param>
		/// <returns>True if a document is open after the operation; otherwise false.</returns>
		public override bool Open(string filePath, DocumentOpenSettings documentOpenSettings)
		{
			ValidateCurrentThreadMayAccessApplication();
			UserLevelPersistenceManager persistenceService = this.RequireService<UserLevelPersistenceManager>();
			var fileInfo = new FileInfo(filePath);
			using (this.RequireService<ProgressService>().WithoutProgressDelay())
			{
				using (IDocumentFile documentFile = persistenceService.Open(filePath))
				{
					using (Timing.BeginBlock("Open(string filePath, DocumentOpenSettings documentOpenSettings)"))
					{
						// Names longer than 50 characters are cut in the progress description, so
						// a 60-character name shows its first 50 characters followed by "...".
						ApplicationThread.ApplicationThreadOfCurrentThread.ExecutePromptingOperation(
							  Resources.ProgressTitleOpenFile, Localization.Format(Resources.ProgressDescriptionOpeningFile, fileInfo.Name.Length > 50 ? fileInfo.Name.Substring(0, 50) + "..." : fileInfo.Name),
							  () => OpenCore(filePath, documentFile, documentOpenSettings));

						// Success is judged only by whether a document manager exists once the
						// prompting operation has finished.
						bool result = this.DocumentManager != null;

						if (result && documentFile.DocumentType == DocumentTypes.Analysis)
						{
							// Without ShowInMru, only the bare name is stored, so
							// "C:\docs\report.dat" becomes "report"; the title keeps the extension
							// as "report.dat".
							this.DocumentManager.CurrentFileName = documentOpenSettings.ShowInMru ? filePath : System.IO.Path.GetFileNameWithoutExtension(filePath);
							this.DocumentManager.Title = System.IO.Path.GetFileName(filePath);
						}

						return result;
					}
				}
			}
		}

		internal override IEnumerable<PromptRequest> Open(PartiallyOpenedDocument partiallyOpenedDocument, DocumentOpenSettings documentOpenSettings)
		{
			return OpenPartiallyOpenedDocument(partiallyOpenedDocument, documentOpenSettings);
		}
		#endregion

		#region Private methods
		private IEnumerable<PromptRequest> OpenCore(string filePath, IDocumentFile documentFile, DocumentOpenSettings documentOpenSettings)
		  {
				try
				{
					DocumentLocation location;
					if (documentFile.DocumentType == DocumentTypes.Analysis)
					{
						// Analysis files kept out of the recent list get a file-name location with
						// an empty name, so their path is not recorded; any other document type is
						// located as data at the given path.
						location = documentOpenSettings.ShowInMru ? new DocumentLocation(DocumentLocationType.FilePath, filePath) : new DocumentLocation(DocumentLocationType.FileName, string.Empty);
					}
					else
					{
						location = new DocumentLocation(DocumentLocationType.Data, filePath);
					}

					return OpenDocumentFile(documentFile, location, documentOpenSettings);
				}
				catch (CanceledException)
				{
					// A cancellation becomes an empty prompt list instead of propagating out of
					// the prompting operation.
					return new PromptRequest[0];
				}
		  }
		internal delegate void ExitHandler();
		private void ConnectivityServiceServerAvailabilityChanged(object sender, EventArgs e)
		{
			Log.Info("Server availability changed");

			// The checks run in this order, and only the unauthorized state, reached when the
			// service is neither serverless nor online, leads to a user notification.
			if (connectivityService == null)
			{
				Log.Debug("Server availability changed, connectivityService is null.");
			}
			else if (connectivityService.Serverless)
			{
				Log.Debug("Server availability changed, is serverless.");
			}
			else if (connectivityService.IsOnline)
			{
				Log.Debug("Server availability changed, is online.");
			}
			else if (connectivityService.IsUnauthorized)
			{
				Log.Debug("Server availability changed, Is Unauthorized.");
				var notificationService = this.GetService<NotificationService>();
				// The null-conditional call skips the warning when no notification service is
				// registered.
				notificationService?.AddWarningNotification(Resources.Reconnect_Notification_Title, Resources.Reconnect_Notification_Summary, null);
			}
		}
		#endregion
	}
}
