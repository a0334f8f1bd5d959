using System;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;


namespace Elteno.Dxp.Data.AsyncImport
{
	/// <summary>
	/// A snapshot for data property registries (any implementation of <see cref="IDataPropertyRegistry"/>).
	/// </summary>
	internal abstract class DataPropertyRegistrySnapshot : IDisposable
	{
		protected DataPropertyRegistrySnapshot()
		{
		}

		/// <summary>
		/// Returns an independent copy of this snapshot. The copy can be accessed from any thread after it is created.
		/// The caller must dispose this object and the returned object independently of each other.
		/// </summary>
		/// <returns>An independent copy of this object. The caller must dispose both this object and the returned object.</returns>
		public abstract DataPropertyRegistrySnapshot Clone();

		/// <summary>
		/// Uses a read delegate to access the snapshot. The read delegate is invoked with an argument, which is a
		/// <see cref="IDataPropertyRegistry"/>, which should not be held on to after the delegate returns.
		/// </summary>
		public abstract void Read(Action<IDataPropertyRegistry> reader);

		/// <summary>
		/// Releases all resources or clears references held by this snapshot before the garbage collector frees it.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Creates a new snapshot for the specified data property registry.
		/// </summary>
		public static DataPropertyRegistrySnapshot Create(IDataPropertyRegistry liveRegistry)
		{
			// Only a DataPropertyRegistry is a document node that can be snapshotted; any other
			// registry is held as given.
			var dataPropertyRegistry = liveRegistry as DataPropertyRegistry;
			if (dataPropertyRegistry != null)
			{
				return new DocumentDataPropertyRegistrySnapshot<DataPropertyRegistry>(Snapshot<DataPropertyRegistry>.Create(dataPropertyRegistry));
			}
			return new NonDocumentDataPropertyRegistrySnapshot(liveRegistry);
		}

		public static DataPropertyRegistrySnapshot CreateFromSnapshotClone(Snapshot<DataManager> dataManagerSnapshot)
		{
			// The clone gives this snapshot its own lifetime; the caller still owns and disposes
			// the data manager snapshot passed in.
			return new DocumentDataPropertyRegistrySnapshot<DataManager>(dataManagerSnapshot.Clone());
		}

		private sealed class DocumentDataPropertyRegistrySnapshot<T> : DataPropertyRegistrySnapshot
			where T : DocumentNode
		{
			private readonly Snapshot<T> snapshot;

			public DocumentDataPropertyRegistrySnapshot(Snapshot<T> snapshot)
			{
				this.snapshot = snapshot;
			}

			public override DataPropertyRegistrySnapshot Clone()
			{
				return new DocumentDataPropertyRegistrySnapshot<T>(snapshot.Clone());
			}

			public override void Read(Action<IDataPropertyRegistry> reader)
			{
				snapshot.Read((node) =>
				{
					// The node may be the registry itself, as with DataPropertyRegistry; otherwise
					// the registry comes from the node's context services.
					var documentRegistry = (node as IDataPropertyRegistry) ?? node.Context.GetService<IDataPropertyRegistry>();
					reader(documentRegistry);
				});
			}

			public override void Dispose()
			{
				snapshot.Dispose();
			}
		}

		private sealed class NonDocumentDataPropertyRegistrySnapshot : DataPropertyRegistrySnapshot
		{
			private readonly IDataPropertyRegistry registry;

			public NonDocumentDataPropertyRegistrySnapshot(IDataPropertyRegistry registry)
			{
				this.registry = registry;
			}

			public override DataPropertyRegistrySnapshot Clone()
			{
				// Returns the same instance; it holds no snapshot, so its Dispose does nothing and
				// disposing both copies is harmless.
				return this;
			}

			public override void Read(Action<IDataPropertyRegistry> reader)
			{
				reader(registry);
			}

			public override void Dispose()
			{
				// Nothing to dispose, the read callback is always invoked with the same object.
			}
		}
	}
}
