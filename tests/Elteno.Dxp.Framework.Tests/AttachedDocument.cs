/*
 * Builds the services an open document needs, creates a DocumentManager with one AnalysisView as
 * its default view, attaches the document and its views, starts undo/redo and runs the test with
 * that view in use. The global, user and analysis registries sit over a serverless connectivity
 * service. All of it runs on a headless application thread, and everything is disposed afterwards
 * even when the test throws.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Attaches a document to a DocumentManager with one analysis view, as the application does,
	/// and runs a test on an application thread with that view current.
	/// </summary>
	internal static class AttachedDocument
	{
		public static void Run<T>(T document, Action<DocumentManager<T>> test) where T : DocumentNode
		{
			// An application thread takes the signed-in user from the calling thread.
			var services = Assembly.Load("Elteno.Dxp.Services");
			// Types are resolved by name with throwOnError true, so a missing type fails here with
			// a TypeLoadException instead of returning null. Non-public constructors are allowed.
			// The identity gets "tester", "Tester" and the scheme whose underlying value is 0. The
			// principal gets that identity, two invariant cultures and null.
			Type identityType = services.GetType("Elteno.Dxp.Services.EltenoIdentity", true);
			Type schemeType = services.GetType("Elteno.Dxp.Services.AuthenticationScheme", true);
			Type principalType = services.GetType("Elteno.Dxp.Services.EltenoPrincipal", true);
			object identity = Activator.CreateInstance(identityType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { "tester", "Tester", Enum.ToObject(schemeType, 0) }, null);
			Thread.CurrentPrincipal = (System.Security.Principal.IPrincipal)Activator.CreateInstance(principalType,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { identity, CultureInfo.InvariantCulture, CultureInfo.InvariantCulture, null }, null);

			var thread = new HeadlessApplicationThread();
			thread.AssociateAndImpersonate(() =>
			{
				var factory = new ServiceFactory(null);
				var addIns = new AddInManager(new IAddIn[0], new ModulesService(new ClientModule[0]));
				var global = new GlobalServiceRegistry(ConnectivityService.CreateServerlessService(), factory, addIns);
				global.Register(new PersistenceManager());
				// Each registry is completed by its ...Created call only after its extra service
				// is registered. The user and analysis registries are then layered on in that
				// order, each over the previous one.
				global.GlobalServicesCreated(factory, addIns);
				var user = new UserServiceRegistry(global, factory, addIns);
				var host = new AnalysisServiceRegistry(user, factory, addIns);
				host.Register<ProgressService>(new HeadlessProgressService(false));
				host.AnalysisServicesCreated(factory, addIns);
				var views = DocumentViewManager.Create(false);
				var view = new AnalysisView();
				// The view is added unattached, bound to the application thread, and made the
				// default view before the manager exists, so AttachUnattachedDocumentViews later
				// picks it up.
				views.AddUnattachedView(view, thread);
				views.DefaultDocumentView = view.DocumentView;
				var manager = DocumentManager<T>.Create(document, host, null,
					new DocumentLocation(DocumentLocationType.Other, string.Empty), null, false, views);
				// The attach scope is closed straight away. Only the attach is needed, not an open
				// scope around the test.
				using (manager.AttachDocument(true))
				{
				}
				manager.AttachUnattachedDocumentViews();
				manager.StartUndoRedoManager();
				// Disposal runs in reverse order of creation: manager, then the analysis, user and
				// global registries.
				try
				{
					using (AnalysisView.BeginUse(view))
					{
						test(manager);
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
