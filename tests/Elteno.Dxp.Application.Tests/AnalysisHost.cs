using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Cache;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The application as the program starts it (Elteno.Dxp.Main's Program and the profiler's test
	/// runner): the framework's, data layer's and visuals' service factories chained as
	/// <see cref="CoreServiceFactory"/> chains them, the global, user and analysis services, a
	/// <see cref="RichAnalysisApplication"/> and an analysis view, on a headless application thread.
	/// The licence answer is the one of a server that granted nothing; without a connectivity of its
	/// own the application runs serverless.
	/// </summary>
	internal static class AnalysisHost
	{
		/// <summary>The tests that start the application run one at a time (shared engine session).</summary>
		public const string Collection = "Analysis application";

		/// <summary>A small sales table, tab separated, with a byte order mark.</summary>
		public static DataSource TextSource(string text)
		{
			byte[] bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text)).ToArray();
			return new TextFileDataSource(new MemoryStream(bytes));
		}

		/// <summary>
		/// Answers the application's prompts as a user answers their dialogs: <see cref="Answer"/>
		/// sets the prompt model as the dialog's OK does and gives its result.
		/// </summary>
		public sealed class Prompts : IPromptUserService
		{
			public Func<object, PromptResult> Answer = model => PromptResult.Cancel;

			public PromptResult Prompt(object promptModel, Type modelType) => Answer(promptModel);

			public bool IsPromptSupported() => true;

			public bool CanPrompt(Type modelType) => true;

			public void ExecuteCustomScript(Action action) => action();
		}

		/// <summary>
		/// An application thread takes the signed-in user from the calling thread. Elteno.Dxp.Services
		/// keeps its principal internal, so an offline user is signed in through reflection.
		/// </summary>
		private static void SignInOfflineUser()
		{
			var services = Assembly.Load("Elteno.Dxp.Services");
			Type identityType = services.GetType("Elteno.Dxp.Services.EltenoIdentity", true);
			Type schemeType = services.GetType("Elteno.Dxp.Services.AuthenticationScheme", true);
			Type principalType = services.GetType("Elteno.Dxp.Services.EltenoPrincipal", true);
			object identity = Activator.CreateInstance(identityType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { "tester", "Tester", Enum.ToObject(schemeType, 0) }, null);
			Thread.CurrentPrincipal = (System.Security.Principal.IPrincipal)Activator.CreateInstance(principalType,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { identity, CultureInfo.InvariantCulture, CultureInfo.InvariantCulture, null }, null);
		}

		/// <summary>
		/// The framework's service factory with the licence answer of a server that granted nothing:
		/// every licensed function stays disabled.
		/// </summary>
		private sealed class OfflineFrameworkServiceFactory : FrameworkServiceFactory
		{
			public OfflineFrameworkServiceFactory() : base(ClientType.Client) { }

			protected override void RegisterLicenseManager(ServiceRegistry serviceRegistry)
			{
				serviceRegistry.Register(new LicenseManager(new LicenseCache(), ClientType.Client));
			}
		}

		/// <summary>
		/// <see cref="CoreServiceFactory"/>'s chain and registrations around the offline framework
		/// factory (CoreServiceFactory builds its own framework factory, which asks the server).
		/// </summary>
		private sealed class TestServiceFactory : ServiceFactory
		{
			private readonly ModulesService modules;

			public TestServiceFactory(ModulesService modules)
				: base(new VisualsServiceFactory(new DataServiceFactory(new OfflineFrameworkServiceFactory(), ClientType.Client), ClientType.Client))
			{
				this.modules = modules;
			}

			public override void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
			{
				base.RegisterGlobalServices(serviceRegistry);
				serviceRegistry.Register(new LocalizationService(new ClientModuleCollection()));
				serviceRegistry.Register((InsightEngineManager)new InsightEngineManagerImpl(this.modules));
				serviceRegistry.Register(new InsightModuleRegistry(ClientType.Client));
			}
		}

		/// <summary>
		/// Runs <paramref name="test"/> on a headless application thread with a started application,
		/// whose add-in manager holds <paramref name="addIns"/> (none by default), connected as
		/// <paramref name="connectivity"/> says (for the user signed in on the calling thread), or
		/// serverless for an offline user. <paramref name="prompts"/>, where given, answers the
		/// application's prompts as the user interface's prompt service does (registered as the
		/// program registers that one); without it nothing prompts.
		/// </summary>
		public static void Run(Action<AnalysisApplication> test, IAddIn[] addIns = null, ConnectivityService connectivity = null, IPromptUserService prompts = null)
		{
			if (connectivity == null)
				SignInOfflineUser();
			// The web server serves the web views from the WebView folder the installer puts beside
			// the application's assembly; the views' web pages are not part of this build.
			string folder = Path.GetDirectoryName(typeof(AnalysisApplication).Assembly.Location);
			Directory.CreateDirectory(Path.Combine(folder, "WebView"));
			// The embedded browser runtime starts once a process and cannot restart after a shutdown;
			// these tests show no web views and start the application once a test.
			Cef.CefRuntimeOptions.DisableRuntime = true;
			var thread = new HeadlessApplicationThread();
			thread.AssociateAndImpersonate(() =>
			{
				// The modules beside the application, read as the loader reads them: their resources
				// (the map chart's projection list) are found through the modules service.
				ClientModuleCollection.ReadClientModules(new[] { folder }, null, out ClientModuleCollection clientModules);
				var modules = new ModulesService(clientModules, new[] { folder });
				var factory = new TestServiceFactory(modules);
				var addInManager = new AddInManager(addIns ?? new IAddIn[0], modules);
				var global = new GlobalServiceRegistry(connectivity ?? ConnectivityService.CreateServerlessService(), factory, addInManager, modules);
				global.GlobalServicesCreated(factory, addInManager);
				// As StartMain does once the global services are set up (the clustering of a
				// dendrogram reads them from here).
				GlobalServicesAccess.GlobalServiceProvider = global;
				var user = new UserServiceRegistry(global, factory, addInManager);
				var application = new RichAnalysisApplication(user, factory, addInManager, false, false);
				AnalysisServiceRegistry host = application.GetService<AnalysisServiceRegistry>();
				host.RegisterService(typeof(ProgressService), new HeadlessProgressService(false));
				if (prompts != null)
					host.RegisterService(typeof(IPromptUserService), prompts);
				host.AnalysisServicesCreated(factory, addInManager);
				AnalysisView view = application.AddUnattachedAnalysisView();
				using (DocumentView.BeginUse(view.DocumentView))
				{
					view.CreateServiceRegistry(host, factory, addInManager);
				}
				try
				{
					using (AnalysisView.BeginUse(view))
					{
						test(application);
					}
				}
				finally
				{
					application.Close();
					((IDisposable)application).Dispose();
					user.Dispose();
					GlobalServicesAccess.GlobalServiceProvider = null;
					global.Dispose();
				}
			});
		}
	}
}
