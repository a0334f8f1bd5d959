using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Cache;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A document that holds a <see cref="DataManager"/>, as the application's document does.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	public sealed class DataDocument : DocumentNode, IDataPropertyContainerOwner
	{
		/// <summary>
		/// The tests that start the application's services run one at a time: the services share
		/// files and process-wide state (the data engine's session among them).
		/// </summary>
		public const string Collection = "Data document";

		private static readonly Guid propertyContainerId = new Guid("5B0E4A1C-2F0D-4C56-9A4B-6C1D2E3F4A5B");

		private readonly DataManager dataManager;
		private readonly DataPropertyContainer dataPropertyContainer;
		private readonly UndoableDictionary<string, DocumentNode> nodes;

		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() : base() { }

			public static readonly PropertyName DataManager = CreatePropertyName("DataManager");
			public static readonly PropertyName DataPropertyContainer = CreatePropertyName("DataPropertyContainer");
			public static readonly PropertyName Nodes = CreatePropertyName("Nodes");
		}

		public DataDocument()
		{
			CreateReadOnlyProperty(PropertyNames.DataManager, new DataManager(), out this.dataManager);
			CreateReadOnlyProperty(PropertyNames.DataPropertyContainer,
				new SingleInstanceDataPropertyContainer<DataDocument>(this), out this.dataPropertyContainer);
			CreateProperty(PropertyNames.Nodes, out this.nodes);
		}

		private DataDocument(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PropertyNames.DataManager, out this.dataManager);
			DeserializeReadOnlyProperty(info, context, PropertyNames.DataPropertyContainer, out this.dataPropertyContainer);
			DeserializeProperty(info, context, PropertyNames.Nodes, out this.nodes);
		}

		public DataManager Data => this.dataManager;

		/// <summary>
		/// The nodes of the document's visuals and filters by name: data views, as a visual's plot
		/// data model holds them, and filters' selection providers, as the filtering scheme holds
		/// them. A view computes its data, and a filtering reads a provider, once it is attached to
		/// the document.
		/// </summary>
		internal UndoableDictionary<string, DocumentNode> Nodes => this.nodes;

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PropertyNames.DataManager, this.dataManager);
			SerializeReadOnlyProperty(info, context, PropertyNames.DataPropertyContainer, this.dataPropertyContainer);
			SerializeProperty(info, context, this.nodes);
		}

		DataPropertyClass IDataPropertyContainerOwner.DataPropertyClass => DataPropertyClass.Document;
		Guid IDataPropertyContainerOwner.OwnerIdentifier => propertyContainerId;
		DataPropertyContainerOverrides IDataPropertyContainerOwner.Overrides => DataPropertyContainerOverrides.None;

		/// <summary>
		/// The services the application's document gives its data: the data manager, the data
		/// property registry and the document's own properties.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(DataManager))
				return this.dataManager;
			if (serviceType == typeof(IDataPropertyRegistry))
				return this.dataManager.Properties;
			if (serviceType == typeof(IDocumentPropertiesProvider))
				return new PropertiesProvider(this.dataPropertyContainer);
			return base.GetService(serviceType);
		}

		private sealed class PropertiesProvider : IDocumentPropertiesProvider
		{
			public PropertiesProvider(DataPropertyContainer container) { DataPropertyContainer = container; }

			public DataPropertyContainer DataPropertyContainer { get; }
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
		/// The framework's service factory with the licence answer of a server that granted nothing
		/// (no server runs here): every licensed function stays disabled.
		/// </summary>
		private sealed class OfflineFrameworkServiceFactory : FrameworkServiceFactory
		{
			public OfflineFrameworkServiceFactory() : base(ClientType.DesktopClient) { }

			protected override void RegisterLicenseManager(ServiceRegistry serviceRegistry)
			{
				serviceRegistry.Register(new LicenseManager(new LicenseCache(), ClientType.DesktopClient));
			}
		}

		/// <summary>
		/// The data layer's service factory around the framework's, as the application chains them,
		/// with the data preference that the application's outer factory registers.
		/// </summary>
		private sealed class DataTestServiceFactory : ServiceFactory
		{
			public DataTestServiceFactory()
				: base(new DataServiceFactory(new OfflineFrameworkServiceFactory(), ClientType.DesktopClient))
			{
			}

			public override void UseGlobalServices(GlobalServiceRegistry serviceProvider)
			{
				base.UseGlobalServices(serviceProvider);
				serviceProvider.GetService<PreferenceRegistrationService>().RegisterPreference(
					PreferenceFactory.CreateSimpleFactory<Elteno.Dxp.Data.DataFunctions.DataFunctionPreferences>());
			}
		}

		/// <summary>
		/// Runs <paramref name="test"/> on an application thread with an attached data document, its
		/// services registered by the framework's and the data layer's service factories as the
		/// application chains them.
		/// </summary>
		public static void Run(Action<DataDocument> test)
		{
			SignInOfflineUser();
			var thread = new HeadlessApplicationThread();
			thread.AssociateAndImpersonate(() =>
			{
				var factory = new DataTestServiceFactory();
				var modules = new ModulesService(new ClientModule[0]);
				var addIns = new AddInManager(new IAddIn[0], modules);
				var global = new GlobalServiceRegistry(ConnectivityService.CreateServerlessService(), factory, addIns, modules);
				global.GlobalServicesCreated(factory, addIns);
				var user = new UserServiceRegistry(global, factory, addIns);
				var host = new AnalysisServiceRegistry(user, factory, addIns);
				host.Register<ProgressService>(new HeadlessProgressService(false));
				host.AnalysisServicesCreated(factory, addIns);
				var document = new DataDocument();
				var views = DocumentViewManager.Create(false);
				var view = new AnalysisView();
				views.AddUnattachedView(view, thread);
				views.DefaultDocumentView = view.DocumentView;
				var manager = DocumentManager<DataDocument>.Create(document, host, null,
					new DocumentLocation(DocumentLocationType.Other, string.Empty), null, false, views);
				// As the application opens a new document: a load report and the data pool's sections.
				manager.LoadReport = new DataLoadReport();
				DataPool dataPool = host.GetService<DataPool>();
				manager.SetDataSectionKeys(dataPool.CreateEmbeddedSectionKey(), dataPool.CreateLinkedSectionKey());
				using (manager.AttachDocument(true))
				{
				}
				manager.AttachUnattachedDocumentViews();
				manager.StartUndoRedoManager();
				try
				{
					using (AnalysisView.BeginUse(view))
					{
						test(document);
					}
				}
				finally
				{
					manager.Dispose();
					host.Dispose();
					user.Dispose();
					global.Dispose();
				}
			});
		}
	}
}
