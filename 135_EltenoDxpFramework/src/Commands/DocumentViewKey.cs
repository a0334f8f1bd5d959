using System;
using System.Collections.Generic;

using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
	/// <summary>
	/// A key that can uniquely identify a <see cref="Elteno.Dxp.Framework.DocumentModel.DocumentView"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DocumentViewKey
	{
		internal const int RootDocumentViewKeyId = 0;
		
		private readonly List<DocumentViewKey> children; 
		private readonly int id;
		private readonly DocumentViewKey parent;

		/// <summary>
		/// Initializes a new instance of the DocumentViewKey class.
		/// </summary>
		/// <param name="id">An id for this document view key.</param>
		/// <param name="parent">The parent of this document view key.</param> 
		public DocumentViewKey(int id, DocumentViewKey parent)
		{
			this.id = id;
			this.parent = parent;
			this.children = new List<DocumentViewKey>();
		}

		/// <summary>
		/// Gets a collection of all children document view keys of this document view key.
		/// </summary>
		public List<DocumentViewKey> Children
		{
			get
			{
				return this.children;
			}
		}

		/// <summary>
		/// Gets the id of this document view key.
		/// </summary>
		public int Id
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// Gets the parent document view key.
		/// </summary>
		public DocumentViewKey Parent
		{
			get
			{
				return this.parent;
			}
		}

		/// <summary>
		/// Converts this DocumentViewKey to a PersistedDocumentViewKey.
		/// </summary>
		/// <returns>The converted PersistedDocumentViewKey.</returns>
		public PersistedDocumentViewKey CreatePersistedDocumentViewKey()
		{
			// A key with no parent is persisted with parent id -1, which cannot clash with the
			// root id 0.
			int parentId = this.parent != null ? this.parent.Id : -1;
			return new PersistedDocumentViewKey(this.id, parentId);
		}

		/// <summary>
		/// Add a child to this document view key.
		/// </summary>
		/// <param name="documentViewKey">A document view key.</param>
		public void AddChild(DocumentViewKey documentViewKey)
		{
			// Duplicates are not checked, and the child's own Parent is not set here, so callers
			// must keep both sides consistent.
			this.children.Add(documentViewKey);
		}

		/// <summary>
		/// Tests if this document view key is a descendant of another document view key.
		/// </summary>
		/// <param name="documentViewKey">A document view key.</param>
		/// <returns>True if this document view key is a descendant of the supplied document view key, otherwise false.</returns>
		public bool IsDescendantOf(DocumentViewKey documentViewKey)
		{
			// A key counts as a descendant of itself, so passing the same instance returns true.
			if (ReferenceEquals(this, documentViewKey))
			{
				return true;
			}

			// Reaching a key without a parent ends the walk up the tree; ancestry is decided by
			// reference, not by id.
			if (this.parent == null)
			{
				return false;
			}

			return this.parent.IsDescendantOf(documentViewKey);
		}

		/// <summary>
		/// Gets the multiplexor entry for the root DocumentViewKey.
		/// </summary>
		/// <typeparam name="T">Type of value in the multiplexor.</typeparam>
		/// <param name="viewKeyMultiplexor">The multiplexor to query.</param>
		/// <returns>The entry for the root key.</returns>
		internal static T GetSingleRootDocumentViewKeyEntry<T>(ImmutableDictionary<int, T> viewKeyMultiplexor)
		{
			// Succeeds only when the root id 0 is the sole key; an empty dictionary, or one
			// holding other keys alongside the root, throws.
			if (viewKeyMultiplexor.TryGetValue(RootDocumentViewKeyId, out var rootEntry))
			{
				// A root entry accompanied by any other entry counts as an error, not something to
				// ignore.
				if (viewKeyMultiplexor.Count != 1)
				{
					throw new InvalidOperationException("There are entries for other document view keys than the root document view key.");
				}

				return rootEntry;
			}

			throw new InvalidOperationException("There is no entry for the root document view key");
		}
	}
}
