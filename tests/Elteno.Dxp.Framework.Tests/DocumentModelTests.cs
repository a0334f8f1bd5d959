using System;
using System.IO;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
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
		/// <summary>The services a document manager asks its owner for.</summary>
		private sealed class Host : IServiceProvider
		{
			private readonly ApplicationThread thread;
			private readonly ProgressService progress = new HeadlessProgressService(false);
			internal readonly PersistenceManager Persistence = new PersistenceManager();

			internal Host(ApplicationThread thread)
			{
				this.thread = thread;
			}

			public object GetService(Type serviceType)
			{
				if (serviceType == typeof(ApplicationThread)) return this.thread;
				if (serviceType == typeof(ProgressService)) return this.progress;
				if (serviceType == typeof(PersistenceManager)) return this.Persistence;
				return null;
			}
		}

		private sealed class SaveAs : IDocumentSaveSettings
		{
			public string ConfigurationBlockText => null;
			public SaveMode SaveMode => SaveMode.SaveAs;
			public DocumentLocationType SaveTarget => DocumentLocationType.File;
			public bool DeleteExistingBookmarks => false;
			public bool SaveCompatibilityVersion => false;
		}

		/// <summary>Runs <paramref name="test"/> on an application thread with an attached document.</summary>
		private static void WithDocument(string text, Action<DocumentManager<NoteDocument>, Host> test)
		{
			var thread = new HeadlessApplicationThread();
			thread.AssociateAndImpersonate(() =>
			{
				var host = new Host(thread);
				var document = new NoteDocument(text);
				var manager = DocumentManager<NoteDocument>.Create(document, host, null,
					new DocumentLocation(DocumentLocationType.Other, string.Empty), null, false, DocumentViewManager.Create(false));
				using (manager.AttachDocument(true))
				{
				}
				try
				{
					test(manager, host);
				}
				finally
				{
					manager.Dispose();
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
						var loaded = (NoteDocument)DxpDocumentFileReader.LoadDocument(stream, null, host.Persistence, host).Document;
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
	}
}
