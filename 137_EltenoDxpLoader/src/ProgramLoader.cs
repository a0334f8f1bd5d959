using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.AddIn.Registry;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.WinForms;
using Elteno.Dxp.Loader.Properties;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Runs the start of the client for the starter: shows the splash, reads the command line,
	/// finds the modules, logs in to the server (or starts offline or serverless), creates the
	/// services and hands them to <c>Elteno.Dxp.Main.Program.StartMain</c>, which shows the main
	/// window. The main assembly sits above the loader, so it is reached by name.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static partial class ProgramLoader
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ProgramLoader));

		private const string MainAssemblyName = "Elteno.Dxp.Main";
		private const string MainProgramTypeName = "Elteno.Dxp.Main.Program";
		private const string ApplicationControllerTypeName = "Elteno.Dxp.Application.Interop.AnalysisApplicationController, Elteno.Dxp.Application";

		/// <summary>
		/// Runs the whole start. <paramref name="splash"/> is the loader's own splash when the
		/// caller has one; otherwise a <see cref="LoaderSplashForm"/> is shown and the starter's
		/// splash (<paramref name="starterSplash"/>) is closed.
		/// </summary>
		public static void InternalExecute(ISplash splash, string[] args, object starterSplash, Version starterVersion, IList<string> moduleFolderList, string upgradePath, bool showSplash)
		{
			if (splash == null)
			{
				splash = new SplashWrapper(new LoaderSplashForm());
				if (showSplash)
					splash.ShowSplash();
				if (starterSplash != null)
					new StarterSplash(starterSplash).CloseFirstSplash();
			}

			Log.InfoFormat("Starting with starter version {0}.", starterVersion);
			SettingsMigrator.MigrateSettingsIfNecessary();

			splash.SetProgressMessage(Resources.Progress_ParsingArguments);
			CommandLineManager commandLine = new CommandLineManager(args, splash.GetForm());

			List<string> folders = new List<string>(moduleFolderList ?? new string[0]);
			commandLine.AddSpecifiedModuleFolders(folders);
			if (folders.Count == 0)
				folders.Add(Path.GetDirectoryName(typeof(ProgramLoader).Assembly.Location));
			ClientModuleCollection modules;
			ClientModuleCollection.ReadClientModules(folders, null, out modules);
			ModulesService modulesService = new ModulesService(modules, folders);

			CreateHttpClients();
			ConnectivityService connectivity = Connect(commandLine, splash);
			if (connectivity == null)
			{
				splash.CloseSplash(new Semaphore(0, 1));
				return;
			}

			if (UpdateFromServer(connectivity.LoginInfo, modulesService, folders, upgradePath, args, splash))
			{
				splash.CloseSplash(new Semaphore(0, 1));
				return;
			}

			splash.SetProgressMessage(Resources.Progress_StartingApplication);
			StartMain(connectivity, commandLine, splash, modulesService, modules);
		}

		/// <summary>
		/// Logs in as the command line or the saved server list says, or goes offline or
		/// serverless when asked to. Null when the login failed and the user was told why.
		/// </summary>
		private static ConnectivityService Connect(CommandLineManager commandLine, ISplash splash)
		{
			if (commandLine.IsServerlessSpecified)
			{
				splash.SetServerless();
				return ConnectivityService.CreateOfflineService();
			}

			LoginInfoCollection logins = LoginInfoCollection.Load(ProductConstants.GetLocalApplicationSettingsDirectory()) ?? new LoginInfoCollection();
			if (commandLine.IsWorkOfflineSpecified)
			{
				splash.SetProgressMessage(Resources.Progress_OfflineMode);
				return ConnectivityService.CreateOfflineService(logins.ChosenLogin?.Server.Uri.Host);
			}

			LoginInfo loginInfo;
			if (!commandLine.TryCreateLoginInfoFromSpecifiedArguments(splash.GetForm(), logins, out loginInfo))
				loginInfo = logins.ChosenLogin == null ? null : LoginInfo.CloneWithoutDownloadingManifest(logins.ChosenLogin);

			if (loginInfo == null)
			{
				// No server known yet: the user adds one.
				using (EditServerForm addServer = new EditServerForm(null, false))
				{
					if (addServer.ShowDialog(splash.GetForm()) != DialogResult.OK)
						return null;
					loginInfo = addServer.LoginInfo;
				}
			}

			splash.SetServerMessage(loginInfo.DisplayName);
			splash.SetProgressMessage(Resources.Progress_StartingLogin);
			EltenoPrincipal principal;
			LoginError error;
			if (Login(loginInfo, out principal, out error) != LoginResult.Login)
			{
				if (error != null)
					ErrorDialog.ShowDialog(error.Caption ?? Resources.ErrorCaption_UnknownError, error.LocalizedMessage, error.Exception, MessageBoxIcon.Error, splash.GetForm());
				return null;
			}

			splash.SetProgressMessage(Resources.Progress_LoginSuccessful);
			// The client's UI thread acts as the signed-in user from here on.
			Thread.CurrentPrincipal = principal;
			return ConnectivityService.CreateMonitoredService(loginInfo.Server, principal, loginInfo);
		}

		/// <summary>
		/// Registers the login's server as the one the client talks to and logs in to it with the
		/// login's identity. <see cref="LoginResult.Login"/> with
		/// the principal on success; <see cref="LoginResult.Cancel"/> with the error (null when
		/// the user cancelled) otherwise.
		/// </summary>
		internal static LoginResult Login(LoginInfo loginInfo, out EltenoPrincipal principal, out LoginError error)
		{
			try
			{
				// Requests go to the registered servers, so the login's server is the one registered.
				Servers.AddServer(loginInfo.Server, true);
				principal = loginInfo.Login();
				error = null;
				return LoginResult.Login;
			}
			catch (Exception ex)
			{
				Log.Info("Login failed: " + loginInfo.GetLoggingString(), ex);
				principal = null;
				error = LoginError.CreateFromException(ex);
				return LoginResult.Cancel;
			}
		}

		/// <summary>
		/// Creates the process's HTTP clients: the one of the server calls and the one of the
		/// library's uploads and downloads, on one settings object, so that the certificates, proxy
		/// and prompts set on the first hold for both.
		/// </summary>
		internal static void CreateHttpClients()
		{
			EltenoHttpClient.Create(new HttpSettings(EltenoHttpClient.ClientType.Professional));
			HttpClient.Create(EltenoHttpClient.Instance.Settings);
		}

		/// <summary>
		/// Creates the remaining services and calls <c>Elteno.Dxp.Main.Program.StartMain</c>.
		/// </summary>
		private static void StartMain(ConnectivityService connectivity, CommandLineManager commandLine, ISplash splash, ModulesService modulesService, ClientModuleCollection modules)
		{
			LocalizationService localizationService = new LocalizationService(modules);
			AddInRegistry addIns = AddInsHelper.CreateAddInsDocument(modules, null);
			CobrandingService cobrandingService = CobrandingService.Create(modulesService);

			Type controllerType = Type.GetType(ApplicationControllerTypeName, true);
			object applicationController = controllerType.GetMethod("CreateOrGetCurrentController", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);

			// Working offline or serverless nobody signed in: the UI thread acts as the local user,
			// not authenticated.
			if (EltenoPrincipal.Current == null)
				Thread.CurrentPrincipal = new EltenoPrincipal(new EltenoIdentity(Environment.UserName, null, AuthenticationScheme.Basic), null, null, null);

			Type program = Assembly.Load(MainAssemblyName).GetType(MainProgramTypeName, true);
			MethodInfo startMain = program.GetMethod("StartMain", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			string pathToDxpExe = Assembly.GetEntryAssembly()?.Location;
			startMain.Invoke(null, new object[]
			{
				connectivity, commandLine.StartupFile, null, commandLine.QualificationExportPath, commandLine.ApplicationProfilerConfigPath,
				commandLine.StartupUri, splash, applicationController, modulesService, localizationService, addIns,
				cobrandingService, false, pathToDxpExe, true, commandLine.IsEnableDebugLogSpecified ? log4net.Core.Level.Debug : null
			});
		}
	}
}
