/*
 * Stores per-transaction values keyed first by an object and then by a string, in a dictionary
 * held on the current session overrides. Create installs a fresh empty store and Clear removes it.
 * Between those calls, values can be set, read and removed; outside them, reads report absence and
 * writes are dropped.
 */
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal static class TransactionContext
	{
		private static Dictionary<object, Dictionary<string, object>> State
		{
			get { return SessionOverrides.CurrentOverrides.TransactionContextState; }
            set { SessionOverrides.CurrentOverrides.TransactionContextState = value; }
		}

		public static bool Exists
		{
			get { return State != null; }
		}

		public static bool TryGetInfo<T>(object node, string key, out T value)
		{
			if (State == null)
			{
				value = default(T);
				return false;
			}

			System.Collections.Generic.Dictionary<string, object> dictionary;

			if (!State.TryGetValue(node, out dictionary))
			{
				value = default(T);
				return false;
			}

			object obj;
			if (!dictionary.TryGetValue(key, out obj))
			{
				value = default(T);
				return false;
			}

			// The cast throws InvalidCastException when a stored value is not a T.
			value = (T)obj;
			return true;
		}

		public static void SetInfo<T>(object node, string key, T value)
		{
			if (State == null)
			{
				return;
			}

			Dictionary<string, object> dictionary;

			if (!State.TryGetValue(node, out dictionary))
			{
				dictionary = new Dictionary<string, object>();
				// A node's inner dictionary is created on its first write; writing an existing key
				// overwrites its value.
				State.Add(node, dictionary);
			}

			dictionary[key] = value;
		}

		public static void RemoveInfo(object node, string key)
		{
			if (State == null)
			{
				return;
			}

			Dictionary<string, object> dictionary;

			if (!State.TryGetValue(node, out dictionary))
			{
				return;
			}

			// The node's inner dictionary stays in place even after its last key is removed.
			dictionary.Remove(key);
		}
        
        internal static Set<DocumentNode> GetReferringNodes(DocumentNode targetNode)
        {
            return targetNode.DocumentNodeInternals.GetReferringNodes();
        }

        internal static void Create()
		{
			// Replaces any existing store, discarding its values.
			State = new Dictionary<object, Dictionary<string, object>>();
		}

		internal static void Clear()
		{
			State = null;
		}
	}
}
