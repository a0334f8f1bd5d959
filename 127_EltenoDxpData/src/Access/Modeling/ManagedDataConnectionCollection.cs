/*
 * Keeps a document's managed data connections as a serializable node list, looks one up by Guid
 * id, and builds an immutable list of plain DataConnection objects from all of them.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

// ReSharper disable ArrangeAccessorOwnerBody
namespace Elteno.Dxp.Data.Access.Modeling
{
	[Serializable]
	[PersistenceVersion(12, 0)]
	internal sealed class ManagedDataConnectionCollection
		: DocumentNodeList<ManagedDataConnection>
	{
		public ManagedDataConnectionCollection()
		{
		}

		/// <summary>
		/// Deserialization constructor; the base list restores the stored entries.
		/// </summary>
		public ManagedDataConnectionCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public bool TryGetConnection(Guid connectionId, out ManagedDataConnection connection)
		{
			// Linear scan, so with duplicate ids the earliest entry wins; connection is null when
			// nothing matches.
			connection = this.FirstOrDefault(v => v.Id == connectionId);
			return connection != null;
		}

		public ManagedDataConnection GetConnection(Guid connectionId)
		{
			ManagedDataConnection dataConnection;
			if (!TryGetConnection(connectionId, out dataConnection))
			{
				// Unlike TryGetConnection, an unknown id throws instead of yielding null.
				throw ExceptionHelper.InvalidOperation("Missing data connection: '{0}'.", connectionId);
			}

			return dataConnection;
		}

		public ImmutableList<DataConnection> CreateImmutableDataConnectionList()
		{
			// Calls CreateDataConnection on each entry, in list order.
			return new ImmutableList<DataConnection>(this.Select(dc => dc.CreateDataConnection()));
		}

		public new abstract class PropertyNames : DocumentNodeListBase<ManagedDataConnection>.PropertyNames
		{
			protected PropertyNames()
			{
			}
		}
	}
}
