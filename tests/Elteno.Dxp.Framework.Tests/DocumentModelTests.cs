using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A small document: one undoable text property, persisted like the program's own nodes.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	public sealed class NoteDocument : DocumentNode
	{
		private readonly UndoableProperty<string> text;

		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() : base() { }

			public static readonly PropertyName Text = CreatePropertyName("Text");
		}

		public NoteDocument(string text)
		{
			CreateProperty(PropertyNames.Text, out this.text, text);
		}

		private NoteDocument(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Text, out this.text);
		}

		public string Text
		{
			get { return this.text.Value; }
			set { this.text.Value = value; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.text);
		}
	}

	/// <summary>
	/// The document model as the program joins it: a document attached to a DocumentManager,
	/// changed in transactions, undone and redone through its CommandHistory, saved and read back.
	/// </summary>
	public class DocumentModelTests
	{
		private sealed class SaveAs : IDocumentSaveSettings
		{
			public string ConfigurationBlockText => null;
			public SaveMode SaveMode => SaveMode.SaveAs;
			public DocumentLocationType SaveTarget => DocumentLocationType.File;
			public bool DeleteExistingBookmarks => false;
			public bool SaveCompatibilityVersion => false;
		}

		/// <summary>
		/// An application thread takes the signed-in user from the calling thread. Elteno.Dxp.Services
		/// keeps its principal internal, so the test signs in an offline user through reflection.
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

		/// <summary>Runs <paramref name="test"/> on an application thread with an attached document.</summary>
		private static void WithDocument(string text, Action<DocumentManager<NoteDocument>, IServiceProvider> test)
		{
			SignInOfflineUser();
			var thread = new HeadlessApplicationThread();
			thread.AssociateAndImpersonate(() =>
			{
				// The service registries as the application builds them, with only the framework's
				// own services: persistence (global) and a headless progress service (analysis).
				var factory = new ServiceFactory(null);
				var addIns = new AddInManager(new IAddIn[0], new ModulesService(new ClientModule[0]));
				var global = new GlobalServiceRegistry(ConnectivityService.CreateServerlessService(), factory, addIns);
				global.Register(new PersistenceManager());
				global.GlobalServicesCreated(factory, addIns);
				var user = new UserServiceRegistry(global, factory, addIns);
				var host = new AnalysisServiceRegistry(user, factory, addIns);
				host.Register<ProgressService>(new HeadlessProgressService(false));
				host.AnalysisServicesCreated(factory, addIns);
				var document = new NoteDocument(text);
				// One analysis view, as the application adds before it creates a document.
				var views = DocumentViewManager.Create(false);
				var view = new AnalysisView();
				views.AddUnattachedView(view, thread);
				views.DefaultDocumentView = view.DocumentView;
				var manager = DocumentManager<NoteDocument>.Create(document, host, null,
					new DocumentLocation(DocumentLocationType.Other, string.Empty), null, false, views);
				using (manager.AttachDocument(true))
				{
				}
				manager.AttachUnattachedDocumentViews();
				manager.StartUndoRedoManager();
				try
				{
					using (AnalysisView.BeginUse(view))
					{
						test(manager, host);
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

		[Fact]
		public void PropertyChangeInATransactionIsKeptAndRecorded()
		{
			WithDocument("draft", (manager, host) =>
			{
				var document = manager.Document;
				Assert.True(document.IsAttached);

				document.Transactions.ExecuteTransaction(() => document.Text = "final");

				Assert.Equal("final", document.Text);
				Assert.True(manager.CommandHistory.CanUndo());
				Assert.True(manager.IsDirty);
			});
		}

		[Fact]
		public void AFailedTransactionIsRolledBack()
		{
			WithDocument("kept", (manager, host) =>
			{
				var document = manager.Document;

				Assert.ThrowsAny<Exception>(() => document.Transactions.ExecuteTransaction(() =>
				{
					document.Text = "half done";
					throw new InvalidOperationException("fails");
				}));

				Assert.Equal("kept", document.Text);
				Assert.False(manager.CommandHistory.CanUndo());
			});
		}

		[Fact]
		public void UndoAndRedoThroughTheCommandHistory()
		{
			WithDocument("one", (manager, host) =>
			{
				var document = manager.Document;
				var history = manager.CommandHistory;
				document.Transactions.ExecuteTransaction(() => document.Text = "two");
				document.Transactions.ExecuteTransaction(() => document.Text = "three");

				history.UndoCommand();
				Assert.Equal("two", document.Text);
				history.UndoCommand();
				Assert.Equal("one", document.Text);
				Assert.True(history.CanRedo());

				history.RedoCommand();
				Assert.Equal("two", document.Text);

				// A new change drops what could still be redone.
				document.Transactions.ExecuteTransaction(() => document.Text = "other");
				Assert.False(history.CanRedo());
				history.UndoCommand();
				Assert.Equal("two", document.Text);
			});
		}

		[Fact]
		public void SavedDocumentLoadsBackWithItsValues()
		{
			string file = Path.Combine(Path.GetTempPath(), "DocumentModelTests-" + Guid.NewGuid().ToString("N") + ".dxp");
			// Saving writes through a temp file in the product's temp folder, which
			// ProductConstants creates only on Windows (see the report); make it here.
			Directory.CreateDirectory(ProductConstants.GetPidBasedDirectoryName(Path.Combine(ProductConstants.TempDirectory, "Misc")));
			try
			{
				WithDocument("draft", (manager, host) =>
				{
					var document = manager.Document;
					document.Transactions.ExecuteTransaction(() => document.Text = "saved text");

					manager.Save(file, new SaveAs());
					Assert.False(manager.IsDirty);

					using (var stream = File.OpenRead(file))
					{
						var loaded = (NoteDocument)DxpDocumentFileReader.LoadDocument(stream, null, host.GetService<PersistenceManager>(), host).Document;
						Assert.NotSame(document, loaded);
						Assert.Equal("saved text", loaded.Text);
					}
				});
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Workers queued through ExecuteOnWorkerThread run on pool threads, which the pool reuses:
		/// more workers than the pool has threads all run (a pool thread named by an earlier worker
		/// takes the next one).
		/// </summary>
		[Fact]
		public void MoreWorkersThanThePoolHasThreads_AllRun()
		{
			SignInOfflineUser();
			var thread = new HeadlessApplicationThread();
			ThreadPool.GetMinThreads(out int minimum, out int minimumPorts);
			ThreadPool.GetMaxThreads(out int maximum, out int maximumPorts);
			Assert.True(ThreadPool.SetMaxThreads(minimum, maximumPorts));
			try
			{
				int count = minimum * 4;
				using (var finished = new CountdownEvent(count))
				{
					for (int i = 0; i < count; i++)
					{
						thread.ExecuteOnWorkerThread("Worker " + i, () => finished.Signal());
					}
					Assert.True(finished.Wait(60000), finished.CurrentCount + " of " + count + " workers did not run");
				}
			}
			finally
			{
				ThreadPool.SetMaxThreads(maximum, maximumPorts);
			}
		}
}
}
