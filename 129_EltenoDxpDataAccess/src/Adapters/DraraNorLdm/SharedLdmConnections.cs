using System;
using System.Collections.Generic;
using System.Globalization;
using log4net;
using Elteno.Dxp.Internal;
using DraraNor.LiveView.API;
using DraraNor.SB.Client;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// Identifies a shared LDM connection.
	/// </summary>
	internal sealed class SharedConnectionKey
	{
		/// <summary>
		/// Equality and hashing use only this key, with ordinal comparison; the display string is
		/// ignored, so two keys with different display text still name the same shared connection.
		/// </summary>
		private readonly string key;

		/// <summary>
		/// Creates a new instance of the <see cref="SharedConnectionKey"/> class.
		/// </summary>
		/// <param name="key">The key</param>
		/// <param name="displayString">The display string</param>
		public SharedConnectionKey(string key, string displayString)
		{
			this.key = key;
			DisplayString = displayString;
		}

		/// <summary>
		/// The display string.
		/// </summary>
		public string DisplayString { get; private set; }

		/// <summary>
		/// Gets a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return DisplayString;
		}

		/// <summary> Determines whether the specified <see cref="T:System.Object"/> is equal to the current
		/// <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			var other = obj as SharedConnectionKey;
			return other != null && other.key == key;
		}

		/// <summary> Serves as a hash function for a particular type.</summary>
		/// <returns> A hash code for the current <see cref="T:System.Object"/>.</returns>
		public override int GetHashCode()
		{
			// Must stay consistent with Equals, which compares the key ordinally; a culture-aware
			// hash could put equal keys in different buckets.
			return key.GetHashCodeOrdinal();
		}
	}

	/// <summary>
	/// Wrapper class that shares a connection.
	/// </summary>
	internal sealed class SharedLdmConnection : IDraraNorLdmConnection
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SharedLdmConnection));

		private readonly Action<SharedLdmConnection> onRelease;
		private readonly IDraraNorLdmConnection connection;
		/// <summary>
		/// Guarded by locking on this instance. The count is never checked against zero here, so
		/// keeping increments and decrements balanced is up to the owner passed as onRelease.
		/// </summary>
		private int refCount;

		public SharedLdmConnection(
			DraraNorLdmConnectionConfig config,
			StreamingQueryRegistry registry,
			Action<SharedLdmConnection> onRelease)
		{
			Key = config.SharingKey;
			connection = new AutoReconnectingLdmConnection(config, registry);
			this.onRelease = onRelease;
		}

		public SharedConnectionKey Key { get; private set; }

		public void Dispose()
		{
			// Dispose does not close the underlying connection. It hands this wrapper back to the
			// owner, which decides from the ref count whether to call Close.
			onRelease(this);
		}

		public int RefCount()
		{
			lock (this)
			{
				return refCount;
			}
		}

		public int DecRef()
		{
			lock (this)
			{
				// The decrement happens inside the format arguments, so the log line and the
				// returned value both show the new count, e.g. 2 becomes 1.
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Decremented ref count for shared LDM connection '{0}'. New ref count: {1}.", Key, --refCount);
				return refCount;
			}
		}

		public void IncRef()
		{
			lock (this)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Incremented ref count for shared LDM connection '{0}'. New ref count: {1}.", Key, ++refCount);
			}
		}

		public void TestConnection()
		{
			connection.TestConnection();
		}

		public void Close()
		{
			// Disposes the inner connection for every user of this wrapper. Call it only once the
			// ref count shows no users remain.
			connection.Dispose();
		}

		public IDraraNorLdmQuery ExecuteQuery(QueryConfig queryConfig, EventBasedQueryResult result, Action<DataAdapterMethodError> onTemporaryConnectError)
		{
			return connection.ExecuteQuery(queryConfig, result, onTemporaryConnectError);
		}

		public IEnumerable<ITable> ListTables(bool includeSysTables)
		{
			return connection.ListTables(includeSysTables);
		}
	}
}
