/*
 * Groups shared LDM connections by sharing key, with each group holding connections that are each
 * handed out to fewer than 100 callers at once. GetConnection finds or creates the group under the
 * pool lock, then asks the group for a connection under the group's own lock. Releasing a
 * connection decrements its count; at zero it is removed and closed, and a group left with no
 * connections removes itself from the pool through OnCollectionEmpty. Dispose empties the pool and
 * force-closes every group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal sealed class DraraNorLdmConnectionPool : IDisposableService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DraraNorLdmConnectionPool));
		/// <summary>
		/// A connection is reused only while its reference count is below this; with every
		/// connection at 100 the next caller opens another.
		/// </summary>
		private const int ConnectionSharingLimit = 100;

		private readonly IDictionary<SharedConnectionKey, SharedLdmConnectionCollection> connections;
		private readonly StreamingQueryRegistry registry;

		public DraraNorLdmConnectionPool(StreamingQueryRegistry registry)
		{
			connections = new Dictionary<SharedConnectionKey, SharedLdmConnectionCollection>();
			this.registry = registry;
		}

		public IDraraNorLdmConnection GetConnection(DraraNorLdmConnectionConfig connectionConfig)
		{
			SharedLdmConnectionCollection collection;

			// The pool lock is released before the group's lock is taken, because the release path
			// takes the group lock and then the pool lock; nesting them the other way round could
			// deadlock.
			lock (this)
			{
				var key = connectionConfig.SharingKey;
				Logger.DebugFormat("Opening shared LDM connection '{0}'.", key);

				if (!connections.TryGetValue(key, out collection))
				{
					Logger.Debug("No existing collection, creating a new one.");
					connections[key] = collection = new SharedLdmConnectionCollection(registry, connectionConfig, OnCollectionEmpty);
				}
			}

			// lock to SharedLdmConnectionCollection can be done outside of DraraNorLdmConnectionPool lock
			return collection.GetConnection();
		}

		/// <summary>
		/// Runs while the calling group holds its own lock, and removes the entry by that group's
		/// key.
		/// </summary>
		private void OnCollectionEmpty(SharedLdmConnectionCollection collection)
		{
			lock (this)
			{
				connections.Remove(collection.ConnectionConfig.SharingKey);
			}
		}

		public void Dispose()
		{
			List<SharedLdmConnectionCollection> connectionsToClose;
			// The snapshot and clear happen under the lock, while closing runs outside it so slow
			// closes do not block other pool calls.
			lock (this)
			{
				connectionsToClose = connections.Values.ToList();
				connections.Clear();
			}

			if (connectionsToClose.Any())
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Found {0} lingering LDM connection collections that will be forcibly closed.", connectionsToClose.Count);
				connectionsToClose.ForEach(c => c.CloseConnections());
			}
		}

		private sealed class SharedLdmConnectionCollection
		{
			private readonly StreamingQueryRegistry registry;
			private readonly Action<SharedLdmConnectionCollection> onEmpty;
			private readonly List<SharedLdmConnection> connections;

			public SharedLdmConnectionCollection(StreamingQueryRegistry registry, DraraNorLdmConnectionConfig connectionConfig, Action<SharedLdmConnectionCollection> onEmpty)
			{
				this.registry = registry;
				ConnectionConfig = connectionConfig;
				this.onEmpty = onEmpty;
				connections = new List<SharedLdmConnection>();
			}

			public DraraNorLdmConnectionConfig ConnectionConfig { get; }

			/// <summary>
			/// First-fit scan: with reference counts [100, 37], position 1 is chosen and goes to
			/// 38. IncRef happens inside the lock so concurrent callers see the updated count.
			/// </summary>
			public SharedLdmConnection GetConnection()
			{
				SharedLdmConnection connection = null;

				lock (this)
				{
					for (var i = 0; i < connections.Count; i++)
					{
						SharedLdmConnection c = connections[i];
						int refCount = c.RefCount();
						if (refCount < ConnectionSharingLimit)
						{
							Logger.DebugFormat(CultureInfo.InvariantCulture, "Connection at position {0} (with ref count {1}) will be used.", i, refCount);
							connection = c;
							break;
						}
					}

					if (connection == null)
					{
						Logger.DebugFormat("No available connection, opening a new one. (Searched among {0} connection(s).)", connections.Count);
						connection = CreateConnection();
						connections.Add(connection);
					}

					connection.IncRef();
				}
				return connection;
			}

			/// <summary>
			/// Connections closed here are no longer in the list, so their later releases find
			/// index -1 and skip a second Close.
			/// </summary>
			public void CloseConnections()
			{
				List<SharedLdmConnection> toClose;
				lock (this)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Forcibly closing {0} connection(s) (key: '{1}').", connections.Count, ConnectionConfig.SharingKey);
					toClose = connections.ToList();
					connections.Clear();
				}
				foreach (SharedLdmConnection connection in toClose)
				{
					connection.Close();
				}
			}

			private SharedLdmConnection CreateConnection()
			{
				return new SharedLdmConnection(ConnectionConfig, registry, OnConnectionReleased);
			}

			/// <summary>
			/// Invoked when a holder releases a connection; the count is decremented under the
			/// lock, and the Close call itself happens after the lock is released.
			/// </summary>
			private void OnConnectionReleased(SharedLdmConnection connection)
			{
				int reference;
				var connectionAlreadyRemoved = false;

				lock (this)
				{
					if ((reference = connection.DecRef()) == 0)
					{
						int index = connections.IndexOf(connection);
						if (index == -1)
						{
							Logger.DebugFormat("Connection has already been removed (key: '{0}').", ConnectionConfig.SharingKey);
							connectionAlreadyRemoved = true;
						}
						else
						{
							Logger.DebugFormat("Removing connection at position {0} (key: '{1}').", index, ConnectionConfig.SharingKey);
							connections.RemoveAt(index);
						}
					}

					// Checked after every release, not only when a connection was removed, so an
					// already emptied group still notifies the pool.
					if (!connections.Any())
					{
						Logger.DebugFormat("No more connections left for '{0}'.", ConnectionConfig.SharingKey);
						onEmpty(this);
					}
				}

				// A connection is closed here only if it was still in the list, since otherwise
				// CloseConnections has already closed it.
				if (reference == 0 && !connectionAlreadyRemoved)
				{
					connection.Close();
				}
			}
		}
	}
}
