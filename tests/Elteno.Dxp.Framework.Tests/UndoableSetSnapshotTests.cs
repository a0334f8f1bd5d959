/*
 * NumberSetDocument wraps one UndoableSet<long> as a persisted property. WithDocument signs in,
 * builds the services and attaches such a document as AttachedDocument.Run does, but passes the
 * document itself to the test. ReadSnapshot takes a Snapshot of the document, copies the set
 * inside the Read callback and sorts it, so comparisons do not depend on enumeration order. The
 * test adds two numbers with colliding hash codes in separate transactions and checks that a later
 * snapshot lists both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A document holding one undoable set of numbers.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	public sealed class NumberSetDocument : DocumentNode
	{
		/// <summary>
		/// Created in the public constructor and restored in the serialization constructor under
		/// the same PropertyName, so saved and loaded documents hold the set in the same property.
		/// </summary>
		private readonly UndoableSet<long> numbers;

		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() : base() { }

			public static readonly PropertyName Numbers = CreatePropertyName("Numbers");
		}

		public NumberSetDocument()
		{
			CreateProperty(PropertyNames.Numbers, out this.numbers);
		}

		private NumberSetDocument(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Numbers, out this.numbers);
		}

		/// <summary>
		/// Changes go through document transactions; reads also come through a snapshot's node.
		/// </summary>
		public UndoableSet<long> Numbers
		{
			get { return this.numbers; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.numbers);
		}
	}

	/// <summary>
	/// Snapshots of an undoable set in an attached document.
	/// </summary>
	public class UndoableSetSnapshotTests
	{
		/// <summary>
		/// Sets Thread.CurrentPrincipal before the headless application thread is created, so that
		/// thread takes the user from the calling thread.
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
		/// The test receives manager.Document rather than the manager, so it works with the
		/// document node and its transactions.
		/// </summary>
		private static void WithDocument(Action<NumberSetDocument> test)
		{
			SignInOfflineUser();
			var thread = new HeadlessApplicationThread();
			thread.AssociateAndImpersonate(() =>
			{
				var factory = new ServiceFactory(null);
				var addIns = new AddInManager(new IAddIn[0], new ModulesService(new ClientModule[0]));
				var global = new GlobalServiceRegistry(ConnectivityService.CreateServerlessService(), factory, addIns);
				global.Register(new PersistenceManager());
				global.GlobalServicesCreated(factory, addIns);
				var user = new UserServiceRegistry(global, factory, addIns);
				var host = new AnalysisServiceRegistry(user, factory, addIns);
				host.Register<ProgressService>(new HeadlessProgressService(false));
				host.AnalysisServicesCreated(factory, addIns);
				var views = DocumentViewManager.Create(false);
				var view = new AnalysisView();
				views.AddUnattachedView(view, thread);
				views.DefaultDocumentView = view.DocumentView;
				var manager = DocumentManager<NumberSetDocument>.Create(new NumberSetDocument(), host, null,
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
						test(manager.Document);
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

		private static List<long> ReadSnapshot(NumberSetDocument document)
		{
			List<long> numbers = null;
			// ToList copies the contents inside Read, so the result does not depend on the
			// snapshot after it is disposed.
			using (var snapshot = Snapshot<NumberSetDocument>.Create(document))
			{
				snapshot.Read(node => numbers = node.Numbers.ToList());
			}
			// If Read never calls back, numbers stays null and Sort throws. Sorting makes the
			// order fixed, turning {4294967296, 1} into [1, 4294967296].
			numbers.Sort();
			return numbers;
		}

		[Fact]
		public void ASnapshotShowsANumberAddedUnderAHashCodeAlreadyInTheSet()
		{
			WithDocument(document =>
			{
				// 1 and 2^32 have the same hash code, so the set keeps them in one tree node.
				document.Transactions.ExecuteTransaction(() => document.Numbers.Add(1L));
				// The first snapshot is read before the second add, so the later snapshot must
				// show a change made after an earlier snapshot of the same set.
				Assert.Equal(new List<long> { 1L }, ReadSnapshot(document));

				// long.GetHashCode combines the low and high 32 bits by XOR. For 4294967296 that
				// is 0 ^ 1 = 1, the same as the hash of 1.
				document.Transactions.ExecuteTransaction(() => document.Numbers.Add(4294967296L));

				Assert.Equal(new List<long> { 1L, 4294967296L }, ReadSnapshot(document));
			});
		}
	}
}
