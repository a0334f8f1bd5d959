/*
 * Starts and runs the desktop client from start to shutdown. StartMain sets the client type, log
 * settings, working directory and protocol handler, then, inside the delegate passed to a forms
 * application thread, builds the add-in manager, a layered service factory, the global and user
 * service registries, the application and its analysis services. It then creates the main form,
 * closes the splash, records a start audit entry and opens a startup file or library link if one
 * was given. Next it runs a qualification export, an application profiler or the main message
 * loop. On the way out it disposes the application, records a close audit entry, logs out and
 * disposes the registries and add-in manager, also when startup fails.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using log4net;
using log4net.Core;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Interop;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.AddIn.Registry;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.Import;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Controls;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using CoreServiceFactory = Elteno.Dxp.Application.CoreServiceFactory;

namespace Elteno.Dxp.Main
{
	/// <summary>
	/// Static entry logic for the client; Logger is its only field.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Does all its work inside the delegate given to AssociateToCurrentThread. It returns
		/// early after showing an error dialog if service or application setup fails. It rethrows
		/// any other exception after logging it as fatal.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
		public static void StartMain(ConnectivityService connectivityService, string filePath, IDisposable startupFileLock,
			string qualificationExportPath, string applicationProfilerConfigPath, string startUri, ISplash splash, AnalysisApplicationController applicationController,
			ModulesService modulesService, LocalizationService localizationService, AddInRegistry addIns,
			CobrandingService cobrandingService, bool disableMultipleViews, string pathToDxpExeWithConfig, bool enablePreferenceManager, Level logLevel)
		{
			ProductConstants.ClientType = ClientType.Client;

			// With no level given, Warn is persisted but not forced; a level passed by the caller
			// is persisted with force set.
			bool forceSetLogLevel = true;
			if (logLevel == null)
			{
				logLevel = Level.Warn;
				forceSetLogLevel = false;
			}

			if (logLevel != null)
				DiagnosticsDialog.PersistLogSettings(logLevel, forceSetLogLevel);

			// The current directory becomes the folder of the executing assembly, so relative
			// paths used later resolve against the install folder rather than wherever the process
			// was launched.
			string directoryToSetAsCurrent = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;
			Directory.SetCurrentDirectory(directoryToSetAsCurrent);

			// The helper is given the executable path before RegisterProtocolHandler calls
			// SetIfNonExisting on it.
			ProtocolHandlerRegistryHelper.Init(pathToDxpExeWithConfig);

			RegisterProtocolHandler();

			// The installed context is disposed by the using around mainFormManager.Run, so that
			// happens only on the interactive path.
			var syncContext = NoWMPaintSynchronizationContext.Install();

			DocumentNode.ValidatePropertyNames = true;

			var formsApplicationThread = new FormsApplicationThread();

			// Declared outside the delegate so the finally block inside it can dispose whatever
			// was created.
			AddInManager addInManager = null;

			ApplicationThread createdApplicationThread = formsApplicationThread;
			createdApplicationThread.AssociateToCurrentThread(delegate
			{
				System.Windows.Forms.Application.EnableVisualStyles();

				splash.SetProgressMessage(Properties.Resources.Progress_LoadingExtensions);

				// These start as null so the finally block can tell how far setup got and dispose
				// only what exists.
				RichAnalysisApplication application = null;
				GlobalServiceRegistry globalServices = null;
				UserServiceRegistry userServices = null;
				ServiceFactory serviceFactory = null;
				try
				{
					try
					{
						addInManager = new AddInManager(addIns, modulesService);

						// Needs to be done before any services are created
						serviceFactory = new FormsServiceFactory(new WebControlsServiceFactory(new CoreServiceFactory(modulesService, localizationService, Elteno.Dxp.Internal.Utilities.ClientType.Client)));
						// The cobranding service is registered before GlobalServicesCreated is
						// raised, so it is available when that notification runs.
						globalServices = new GlobalServiceRegistry(connectivityService, serviceFactory, addInManager);
						globalServices.Register<CobrandingService>(cobrandingService);
						globalServices.GlobalServicesCreated(serviceFactory, addInManager);

						// Publishes the registry for static access by code that has no service
						// provider passed in.
						GlobalServicesAccess.GlobalServiceProvider = globalServices;

						DxpHelpProvider.Initialize(globalServices.GetService<ModulesService>());

						// User services are layered on the global registry and share the same
						// factory and add-in manager.
						userServices = new UserServiceRegistry(globalServices, serviceFactory, addInManager, null);

						splash.SetProgressMessage(Properties.Resources.Progress_CreatingApplication);
						application = new RichAnalysisApplication(userServices, serviceFactory, addInManager, disableMultipleViews, enablePreferenceManager);
						AnalysisApplication.SetProductCaption(userServices.GetService<LicenseManager>(), cobrandingService);

					}
					catch (ApplicationSetupException ex)
					{
						if (Logger != null)
							Logger.Fatal("Application Setup Error.", ex);
						ShowStartupError(splash, ex, Properties.Resources.ApplicationSetupError);
						return;
					}
					catch (Exception ex)
					{
						if (Logger != null)
							Logger.Fatal("Setup of global and user services failed.", ex);
						ShowStartupError(splash, ex, Properties.Resources.ApplicationSetupGlobalAndUserServicesError);
						return;
					}

					// HTTP re-authentication prompts resolve their services through the
					// application.
					EltenoHttpClient.Instance.Settings.ServiceProviderForPromptingReAuthentication = application;

					AnalysisServiceRegistry analysisServices = application.GetService<AnalysisServiceRegistry>();

					var viewRegistry = analysisServices.GetService<ViewRegistry>();
					var preferenceManager = analysisServices.GetService<PreferenceManager>();
					// One progress service instance is registered under both ProgressService and
					// IPromptUserService. Both registrations happen before AnalysisServicesCreated
					// is raised.
					var progressService = formsApplicationThread.CreateProgressService(viewRegistry, preferenceManager, analysisServices);
					analysisServices.RegisterService(typeof(ProgressService), progressService);
					analysisServices.RegisterService(typeof(IPromptUserService), progressService);
					analysisServices.AnalysisServicesCreated(serviceFactory, addInManager);

					// The message filter stays installed for the main form's whole lifetime,
					// including the run loop.
					using (new DocumentViewMessageFilter())
					{
						var mainFormManager = MainFormManager.CreateSingleton(application);
						// When the form manager's thread exits, the forms thread is told its last
						// main form closed.
						mainFormManager.ThreadExiting += (sender, args) => formsApplicationThread.OnLastMainFormClosed();

						splash.SetProgressMessage(Properties.Resources.Progress_CreatingMainForm);
						var analysisMainForm = MainFormManager.CreateInitialMainForm(application, analysisServices, serviceFactory, addInManager);
						// HTTP client prompts are parented to the main form created just above.
						HttpClientPrompt.SetPrompts(EltenoHttpClient.Instance.Settings, analysisMainForm, ProductConstants.ProductCaption, analysisServices.GetService<ApplicationThread>(), analysisMainForm);

						// Loading views, opening the startup document and the started
						// notifications all happen within this use scope of the main form's view.
						using (AnalysisView.BeginUse(analysisMainForm.AnalysisView))
						{
							// Application exit requests are routed to the form manager.
							application.SetExitHandler(mainFormManager.Exit);
							applicationController.SetAnalysisApplication(application);
							applicationController.InvokeLoadViews();

							try
							{
								if (splash != null)
								{
									// The semaphore starts at count 0 and is handed only to
									// CloseSplash, so WaitOne blocks until it is released. An
									// InvalidOperationException from closing the splash is ignored
									// and startup continues.
									var closeCompleted = new Semaphore(0, 1);
									splash.CloseSplash(closeCompleted);
									closeCompleted.WaitOne();
								}
							}
							catch (InvalidOperationException)
							{}

							// Log that Elteno has successfully been started.
							userServices.GetService<ServerLoggerManager>().AuditLog(ServerLoggerManager.AuditAction.Started, connectivityService.IsOnline, EltenoPrincipal.CurrentEltenoPrincipalName, null, null, true, false);

							// A file path takes precedence: when both a file path and a start URI
							// are given, only the file is opened.
							if (!string.IsNullOrEmpty(filePath))
							{
								OpenFile(application, filePath, startupFileLock);
							}
							else if (!string.IsNullOrEmpty(startUri))
							{
								OpenFromLibrary(application, startUri, connectivityService);
							}

							// Application-created handlers and the controller's Started
							// notification run after any startup document has been opened.
							globalServices.GetService<ApplicationEventHandlerRegistry>().OnApplicationInstanceCreated(application);
							applicationController.InvokeStarted();
						}
						// Qualification export wins over the profiler. Both end by calling
						// mainApp.Exit and never enter the interactive run loop.
						if (!string.IsNullOrEmpty(qualificationExportPath))
						{
							using (AnalysisView.BeginUse(analysisMainForm.AnalysisView))
							{
								RunQualificationExport(application, qualificationExportPath);
							}
						}
						else if (!string.IsNullOrEmpty(applicationProfilerConfigPath))
						{
							using (AnalysisView.BeginUse(analysisMainForm.AnalysisView))
							{
								RunApplicationProfiler(application, applicationProfilerConfigPath);
							}
						}
						else
						{
							// Interactive path: the form is activated and the message loop blocks
							// here until the application exits.
							analysisMainForm.Activate();
							using (syncContext)
							{
								mainFormManager.Run();
							}
						}
					}

					((IDisposable)application).Dispose();
					// Cleared so the finally block treats this as a normal shutdown and does not
					// dispose or log out a second time.
					application = null;

					// Log that Elteno has closed successfully.
					userServices.GetService<ServerLoggerManager>().AuditLog(ServerLoggerManager.AuditAction.Closed, connectivityService.IsOnline, EltenoPrincipal.CurrentEltenoPrincipalName, null, null, false, true);
					// Logout is attempted only when online with a known server; LoginInfo may be
					// null.
					if (connectivityService.IsOnline && connectivityService.Server != null)
						connectivityService.LoginInfo?.TryLogout();
				}
				catch (Exception ex)
				{
					// The crash is logged and rethrown, and the finally block below still disposes
					// the services.
					Logger.Fatal("Application crashed during setup or execution.", ex);
					throw;
				}
				finally
				{
					// A non-null application here means the normal shutdown path was not reached.
					if (application != null)
					{
						// Something went wrong at startup, make sure to clean up the started application
						try
						{
							((IDisposable)application).Dispose();
						}
						catch (InvalidOperationException) {}

						// Logout has its own try so a failure is only logged and does not stop the
						// registries from being disposed.
						try
						{
							if (connectivityService != null && connectivityService.IsOnline &&
								connectivityService.Server != null)
								connectivityService.LoginInfo?.TryLogout();
						}
						catch (Exception ex)
						{
							Logger?.Error("Failed to logout user (after error).", ex);
						}
					}

					// Disposal runs in reverse creation order: user services, then global
					// services, then the add-in manager.
					if (userServices != null)
						userServices.Dispose();

					if (globalServices != null)
						globalServices.Dispose();
					if (addInManager != null)
						addInManager.Dispose();

					HashValueBuilder.DisposeRemainingHashValueBuilders();
				}
			});
		}
		
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

		/// <summary>
		/// Shows the error modally over the splash form when it exists. Invoke is used when the
		/// caller is not on that form's thread. Without a form the dialog has no owner.
		/// </summary>
		private static void ShowStartupError(ISplash splash, Exception ex, string message)
		{
			ErrorDialogPromptModel promptModel = new ErrorDialogPromptModel(
				Localization.Format(Properties.Resources.ErrorTitle, ProductConstants.ProductCaption, Properties.Resources.ApplicationSetupErrorTitle), message, ex);

			using (var dlg = new ErrorDialog(promptModel))
			{
				Form form = splash.GetForm();
				if (form != null)
				{
					if (form.InvokeRequired)
					{
						form.Invoke(() => dlg.ShowDialog(form));
					}
					else
					{
						dlg.ShowDialog(form);
					}
				}
				else
				{
					dlg.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Parses startUri and acts only if the link is valid and the client is online. Otherwise
		/// it just logs why nothing was opened. Information links and analyses prefer the id over
		/// the path. A path is resolved with PathToId, where Guid.Empty means no match and leads to
		/// an error dialog. Search links open a library prompt if that action is available.
		/// </summary>
		private static void OpenFromLibrary(RichAnalysisApplication mainApp, String startUri, ConnectivityService connectivityService)
		{
			Logger.DebugFormat("Start uri: {0}", startUri);
			MelbeNoLink protocolLink = new MelbeNoLink(startUri);

			if (protocolLink.IsValid && connectivityService != null && connectivityService.IsOnline)
			{
				try
				{
					if (protocolLink.Type == MelbeNoLink.LinkType.InformationLink)
					{
						mainApp.GetService<ProgressService>().ExecuteWithProgress(Forms.Properties.Resources.ProgressTitle_OpenInformationLink, Forms.Properties.Resources.ProgressDescription_OpeningInformationLink, delegate
						{
							var settings = new DocumentOpenSettings(protocolLink);
							if (protocolLink.HasId)
							{
								if (Logger.IsDebugEnabled)
									Logger.DebugFormat("Opening information link: {0}", protocolLink.Id);
								DataSourceFactoryService.OpenDataSource(new InformationLinkDataSource(protocolLink.Id), settings, mainApp);
								return;
							}

							if (protocolLink.HasPath)
							{
								if (Logger.IsDebugEnabled)
									Logger.DebugFormat("Opening information link: {0}", protocolLink.Path);

								var id = mainApp.GetService<InternalLibraryManager>().PathToId(protocolLink.Path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.InformationLink));
								if (id != Guid.Empty)
								{
									DataSourceFactoryService.OpenDataSource(new InformationLinkDataSource(id), settings, mainApp);
									return;
								}

								ErrorDialog.ShowDialog(ProductConstants.ProductCaption, Data.Properties.Resources.MissingInformationLinkDialog_Message + protocolLink.Path, null);
							}
						});
					}
					else if (protocolLink.Type == MelbeNoLink.LinkType.Analysis)
					{
						mainApp.GetService<ProgressService>().ExecuteWithProgress(Forms.Properties.Resources.ProgressTitle_OpenLibrary, Forms.Properties.Resources.ProgressDescription_OpeningDocumentFromLibrary, delegate
						{
							var settings = new DocumentOpenSettings(protocolLink);
							if (protocolLink.HasId)
							{
								if (Logger.IsDebugEnabled)
									Logger.DebugFormat("Opening analysis : {0}", protocolLink.Id);
								mainApp.OpenFromLibraryCore(protocolLink.Id, settings);
							}
							else if (protocolLink.HasPath)
							{
								if (Logger.IsDebugEnabled)
									Logger.DebugFormat("Opening analysis : {0}", protocolLink.Path);
								var id = mainApp.GetService<InternalLibraryManager>().PathToId(protocolLink.Path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Analysis));
								if (id != Guid.Empty)
								{
									mainApp.OpenFromLibraryCore(id, settings);
								}
								else
								{
									ErrorDialog.ShowDialog(ProductConstants.ProductCaption, FrameworkExceptionHelper.LibraryFailedLoad(protocolLink.Path), null);
								}
							}
						});
					}
					else if (protocolLink.Type == MelbeNoLink.LinkType.Search)
					{
						var userActions = new FileUserActions(mainApp);
						if (userActions.IsOpenFromLibraryAvailable())
						{
							Logger.Debug("Performing library search");
							userActions.OpenFromLibraryWithPrompt(protocolLink.Search, "Application started with commandline library search link");
						}
						else
						{
							ErrorDialog.ShowDialog(ProductConstants.ProductCaption, Forms.Properties.Resources.Library_Search_NotLicensed, null);
						}
					}
				}
				catch (CanceledException)
				{}
				catch (Exception ex)
				{
					// The text given to the exception handler is the path if present, else the id
					// string, else empty. For example, an id-only link reports its IdAsString.
					string path = protocolLink.HasPath ? protocolLink.Path : (protocolLink.HasId ? protocolLink.IdAsString : String.Empty);
					// The exception is rethrown only if IsOfType does not report a
					// CanceledException and TryHandleFileOpenException does not handle it.
					if (!ExceptionHelper.IsOfType(typeof(CanceledException), ex, true) && !LoadFileHelper.TryHandleFileOpenException(ex, path, null))
						throw;
				}
			}
			else
			{
				// An invalid link is logged and ignored; the offline case below is logged only
				// when the link itself was valid.
				if (!protocolLink.IsValid)
				{
					Logger.InfoFormat(Localization.InvariantCulture, "Invalid formatted link '{0}'", startUri);

					return;
				}

				if (connectivityService == null || !connectivityService.IsOnline)
				{
					Logger.Info("Unable to open link when client is offline.");
				}
			}
		}

		/// <summary>
		/// Loads the file through LoadFileHelper with a callback that opens it with AutoConfigure
		/// on. A FileLoadException sets Success to false and shows an error dialog.
		/// </summary>
		private static void OpenFile(RichAnalysisApplication mainApp, string filePath, IDisposable startupFileLock)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Opening file {0}", filePath);
			}

			LoadFileHelper.LoadFile(filePath,
				(parameters) =>
					{
						var options = new DocumentOpenSettings {AutoConfigure = true};
						try
						{
							parameters.Success = mainApp.Open(parameters.Filename, options);
						}
						catch (FileLoadException ex)
						{
							parameters.Success = false;
							var errorDetails = FrameworkExceptionHelper.LoadFileUnknownError(ex.FileName);
							ErrorDialog.ShowDialog(Forms.Properties.Resources.LoadFileMessageTitle, errorDetails, ex);
						}
						finally
						{
							// The startup file lock is released in the callback's finally, whether
							// opening succeeded or threw.
							if (startupFileLock != null)
								startupFileLock.Dispose();
						}
					}
				);
		}

		/// <summary>
		/// Looks up the export tool by its full name. If the tool is missing or no document is
		/// loaded, it shows an error dialog. Otherwise it calls the tool type's static
		/// ExportCurrentAnalysis by reflection, with a null target, passing the analysis and the
		/// export path.
		/// </summary>
		private static void RunQualificationExport(RichAnalysisApplication mainApp, string qualificationExportPath)
		{

			Tool tool;
			if (!mainApp.Toolbox.TryGetTool("Elteno.Dxp.Qualification.ExportTool", out tool))
			{
				Logger?.Error(Properties.Resources.QualificationToolNotLoaded);
				ErrorDialog.ShowDialog(Properties.Resources.QualificationToolError, Properties.Resources.QualificationToolNotLoaded, new ArgumentException(Properties.Resources.QualificationToolNotLoaded));
			}
			else
			{
				AnalysisApplication analysis = mainApp.GetService<AnalysisApplication>();
				if (analysis.Document == null)
				{
					Logger?.Error(Properties.Resources.FailedToLoadQualificationAnalysis);
					ErrorDialog.ShowDialog(Properties.Resources.QualificationToolError, Properties.Resources.FailedToLoadQualificationAnalysis, null);
				}
				else
				{
					try
					{
						tool.GetType()
							.InvokeMember("ExportCurrentAnalysis",
								BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
								null,
								null,
								new object[] {analysis, qualificationExportPath},
								CultureInfo.InvariantCulture);
					}
					catch (Exception e)
					{
						// Reflection wraps errors from the invoked method in a
						// TargetInvocationException, so the exception is unwrapped before it is
						// logged and shown.
						Exception exception = ExceptionHelper.Unwrap(e);
						Logger?.Fatal(Properties.Resources.QualificationExportFailed, exception);
						ErrorDialog.ShowDialog(Properties.Resources.QualificationToolError, Properties.Resources.QualificationExportFailed, exception);
					}
				}
			}

			// In every outcome above, queued invocations are drained and the application exits, so
			// a qualification run never shows the interactive UI.
			var applicationThread = (FormsApplicationThread)mainApp.GetService<ApplicationThread>();
			applicationThread.DrainInvocationQueue();

			mainApp.Exit();
		}

		/// <summary>
		/// Works like RunQualificationExport with the profiler tool's static AutomatedStart. It
		/// does not check for a loaded document, and it switches the insight service off before
		/// starting.
		/// </summary>
		private static void RunApplicationProfiler(RichAnalysisApplication mainApp, string applicationProfilerConfigPath)
		{
			Tool tool;
			if (!mainApp.Toolbox.TryGetTool("Elteno.Dxp.ApplicationProfiler.ApplicationProfilerTool", out tool))
			{
				Logger?.Error(Properties.Resources.ApplicationProfiler_APnotLoaded);
				ErrorDialog.ShowDialog(Properties.Resources.ApplicationProfiler_ErrorDialogTitle, Properties.Resources.ApplicationProfiler_APnotLoaded, new ArgumentException(Properties.Resources.ApplicationProfiler_APnotLoaded));
			}
			else
			{
				//When ApplicationProfiler is started, make sure that the insight service is disabled.
				mainApp.InsightServiceEnabled = false;

				AnalysisApplication analysis = mainApp.GetService<AnalysisApplication>();
				try
				{
					tool.GetType()
						.InvokeMember("AutomatedStart",
							BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
							null,
							null,
							new object[] {analysis, applicationProfilerConfigPath},
							CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					Exception exception = ExceptionHelper.Unwrap(e);
					Logger?.Fatal(Properties.Resources.ApplicationProfiler_Exception);
					ErrorDialog.ShowDialog(Properties.Resources.ApplicationProfiler_ErrorDialogTitle, Properties.Resources.ApplicationProfiler_Exception, exception);
				}
			}

			// As with the export, the queue is drained and the application exits whether or not
			// the profiler ran.
			var applicationThread = (FormsApplicationThread)mainApp.GetService<ApplicationThread>();
			applicationThread.DrainInvocationQueue();

			mainApp.Exit();
		}
		
		private static void RegisterProtocolHandler()
		{
			ProtocolHandlerRegistryHelper.SetIfNonExisting();
		}
	}
}
