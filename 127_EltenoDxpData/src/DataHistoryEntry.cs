/*
 * Holds one immutable node of a built data history tree, linked to its first detail child and its
 * next sibling. The constructor records whether the whole subtree consists of value lists. That
 * check reads the children's own stored flags, so child entries must be created before their
 * parent.
 */
namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Framework.ImmutableCollections;

	/// <summary>
	/// Representation of a single node in a data history tree.
	/// </summary>
	internal sealed class DataHistoryEntry
	{
		private readonly string information;

		private readonly ImmutableList<string> values;

		private readonly bool isMenuPath;
		private readonly bool isUnnamedItem;

		private readonly DataHistoryEntry detailNode;
		private readonly DataHistoryEntry nextNode;
		private readonly bool isEntirelyValueBasedSubtree;

		private readonly bool valuesArePreformatted;

		internal DataHistoryEntry(string information, ImmutableList<string> value, DataHistoryEntry detailEntry, DataHistoryEntry nextEntry, bool isMenuPath, bool isUnnamedItem, bool valuesArePreformatted)
		{
			this.information = information;
			this.values = value;
			this.detailNode = detailEntry;
			this.nextNode = nextEntry;
			this.isMenuPath = isMenuPath;
			this.isUnnamedItem = isUnnamedItem;
			this.valuesArePreformatted = valuesArePreformatted;
			// Must run after the fields above are set, because it reads DetailEntry and Values. It
			// walks only the direct detail chain, since each detail entry already stores the flag
			// for its own subtree.
			this.isEntirelyValueBasedSubtree = ComputeIsEntirelyValueBasedSubTree();
		}

		/// <summary>
		/// Gets whether the entire subtree (value node and detail nodes) are all value based.
		/// </summary>
		public bool IsEntirelyValueBasedSubtree
		{
			get
			{
				return this.isEntirelyValueBasedSubtree;
			}
		}

		public bool IsUnnamedItem
		{
			get
			{
				return this.isUnnamedItem;
			}
		}

		public bool ValuesArePreformatted => this.valuesArePreformatted;

		internal bool IsMenuPath
		{
			get
			{
				return this.isMenuPath;
			}
		}

		internal string MainInformation
		{
			get
			{
				return this.information;
			}
		}

		internal ImmutableList<string> Values
		{
			get
			{
				return this.values;
			}
		}

		internal DataHistoryEntry DetailEntry
		{
			get
			{
				return this.detailNode;
			}
		}

		internal DataHistoryEntry NextEntry
		{
			get
			{
				return this.nextNode;
			}
		}

		private bool ComputeIsEntirelyValueBasedSubTree()
		{
			if (DetailEntry == null)
			{
				// A leaf counts as value based only when it has at least one value; null Values
				// yields a null comparison, which is false.
				return Values?.Count > 0;
			}

			bool lastNodeWasUnnamed = false;

			var nextDetailEntry = DetailEntry;
			while (nextDetailEntry != null)
			{
				// Unnamed items, and the entry right after an unnamed item, are exempt. A chain of
				// an unnamed item followed by a text-only entry gives true, while a text-only
				// entry at the head of the chain gives false.
				if (!nextDetailEntry.IsEntirelyValueBasedSubtree && !lastNodeWasUnnamed && !nextDetailEntry.IsUnnamedItem)
				{
					return false;
				}

				lastNodeWasUnnamed = nextDetailEntry.IsUnnamedItem;
				nextDetailEntry = nextDetailEntry.NextEntry;
			}

			return true;
		}
	}
}
