using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A list that supports undo and redo for its elements.
	/// </summary>
	/// <typeparam name="T">One of the following: bool, byte, char, double, float, int, long, object, sbyte, short, string, uint, ulong, ushort, DateTime, DateTimeOffset or any DocumentNode type.</typeparam>
	[Serializable]
	[ApiVersion("2.0")]
	[ActionModsApi("2.0", ActionModsApproval.Unsafe,
		ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
	public sealed class UndoableList<T> : UndoableCollectionNode, IList<T>
	{
		private int avlCount;

		/// <summary>
		/// Reads and writes go through the session override first. The field is written only when
		/// the override does not take the value.
		/// </summary>
		int AvlCount
		{
			get => GetAvlCountSessionOverride(avlCount);
			set
			{
				if (!SetAvlCountSessionOverride(value))
				{
					avlCount = value;
				}
			}
		}

		private UndoableListAvlBase<T> avlRoot;

		UndoableListAvlBase<T> AvlRoot
		{
			get => GetAvlRootSessionOverride(avlRoot);
			// Every new root is given this list as owner. For an attached or shared list, the
			// current validity span is closed and its snapshots are dropped.
			set
			{
				if (!SetAvlRootSessionOverride(value))
				{
					avlRoot = value;
				}
				if (value != null)
				{
					value.SetOwnerOfAvlNode(this);
				}

				if (InternalNodeState == InternalNodeState.Attached || InternalNodeState == InternalNodeState.Shared)
				{
					UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
				}
			}
		}

		/// <summary>
		/// Only the root is passed on, because the tree nodes reach the elements themselves.
		/// </summary>
		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
			if (this.AvlRoot != null)
			{
				action(this.AvlRoot);
			}
		}
		#region Avl functions
		void AvlAdd(T element)
		{
			this.AvlInsert(this.AvlCount, element);
		}

		void AvlInsert(int index, T element)
		{
			if (index < 0 || index > this.AvlCount)
			{
				throw new ArgumentOutOfRangeException();
			}

			// The first element becomes a lone leaf. Later inserts return a possibly new root from
			// the tree.
			if (this.AvlCount == 0)
			{
				this.AvlRoot = new UndoableListAvlLeaf<T>(this, element);
			}
			else
			{
				this.AvlRoot = this.AvlRoot.Insert(this, index, element);
			}
			this.AvlCount++;
		}

		void AvlRemoveAt(int index, UndoableNode owner)
		{
			if (index < 0 || index > this.AvlCount)
			{
				throw new ArgumentOutOfRangeException();
			}

			this.AvlRoot = this.AvlRoot.Remove(index, owner);
			this.AvlCount--;
		}

		T AvlSet(int index, T element)
		{
			if (index < 0 || index > this.AvlCount)
			{
				throw new ArgumentOutOfRangeException();
			}

			// Replacing an element in place keeps the same root, so the validity span has to be
			// closed here instead of in the AvlRoot setter.
			T current = this.AvlRoot.Set(index, element, this);
			if (InternalNodeState == InternalNodeState.Attached || InternalNodeState == InternalNodeState.Shared)
			{
				UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
			}
			return current;
		}

		T AvlGetItem(int index)
		{
			if (index < 0 || index >= this.AvlCount)
			{
				throw new ArgumentOutOfRangeException();
			}

			return this.AvlRoot.Get(index);
		}

		List<T> AvlToList()
		{
			List<T> list = new List<T>(this.AvlCount);
			if (this.AvlCount > 0)
			{
				this.AvlRoot.AddToList(list);
			}
			return list;
		}

		/// <summary>
		/// An empty list is left alone, so the root setter does not run and no validity span is
		/// closed.
		/// </summary>
		void AvlClear(UndoableNode owner)
		{
			if (this.AvlCount > 0)
			{
				this.AvlRoot.Clear(owner);
				this.AvlCount = 0;
				this.AvlRoot = null;
			}
		}

		#endregion

		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="propertyName">Name of property on Owner.</param>
		internal UndoableList(PropertyName propertyName)
			: base(propertyName)
		{
			((IUndoableNodeBase)UndoableNodeInternals).ValidateElementType<T>();
			this.avlCount = 0;
			this.avlRoot = null;
		}

		[DoNotUseOutsideAssembly]
		internal void PerformPostDeserializationInitialization(T[] deserializedElements)
		{
			// Owner registration comes before the add, matching the attach-before-insert order
			// used by the public edits.
			foreach (T element in deserializedElements)
			{
				UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(element);
				this.AvlAdd(element);
			}
		}

		#region IList<T> Members

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The item to add.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void Add(T item)
		{
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			NodeInternals.InternalTransaction(
				delegate
				{
					// The item is attached to this list before the insert command runs. Removal
					// paths detach only after their command has run, so an element is always owned
					// while it is in the tree.
					UndoableNodeInternals.AttachItemToUndoableNode(item);
					NodeInternals.ExecuteCommand(new InsertCommand(this, this.Count, item));
				});
		}

		/// <summary>
		/// Removes all elements from the collection.
		/// </summary>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void Clear()
		{
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			if (this.Count > 0)
			{
				NodeInternals.InternalTransaction(
					delegate
					{
						// The current items are captured before the command empties the tree. They
						// are then needed for undo and for detaching each one.
						T[] oldItems = this.ToArray();
						NodeInternals.ExecuteCommand(new ReplaceAllCommand(this, oldItems, new T[0]));

						foreach (T item in oldItems)
						{
							UndoableNodeInternals.DetachItemFromUndoableNode(item);
						}
					});
			}
		}

		/// <summary>
		/// Determines whether the collection contains a specific element.
		/// </summary>
		/// <param name="item">The value to locate.</param>
		/// <returns>true if item is found; otherwise, false.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public bool Contains(T item)
		{
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return this.AvlToList().Contains(item);
		}

		/// <summary>
		/// Copies the entire collection to a one-dimensional array, starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">Array to copy into.</param>
		/// <param name="arrayIndex">Index of array where copied items will start.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void CopyTo(T[] array, int arrayIndex)
		{
			Robustness.ValidateArgumentNotNull("array", array);
			// The upper bound leaves room for all elements. Example: an array of length 5 and
			// Count 3 accept arrayIndex 0 to 2.
			Robustness.ValidateArgumentIndex("arrayIndex", array.Length - this.Count + 1, arrayIndex);

			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			this.AvlToList().CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// The number of elements in the collection.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.Unsafe,
				ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
			get
			{
				UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
				return this.AvlCount;
			}
		}

		/// <summary>
		/// Gets a value that determines if the collection is read only.
		/// </summary>
		[ApiVersion("2.0")]
		bool ICollection<T>.IsReadOnly
		{
			[ApiVersion("2.0")]
			get { return false; }
		}

		/// <summary>
		/// Removes the first occurrence of a specific element form the collection.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		/// <returns>True if the item was found, otherwise false.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public bool Remove(T item)
		{
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			int index = this.AvlToList().IndexOf(item);

			if (index < 0)
			{
				return false;
			}

			NodeInternals.InternalTransaction(
				delegate
				{
					NodeInternals.ExecuteCommand(new RemoveCommand(this, index));
					UndoableNodeInternals.DetachItemFromUndoableNode(item);
				});

			return true;
		}

		/// <summary>
		/// Searches for the specified element and returns the zero-based index of the first occurrence within the entire list.
		/// </summary>
		/// <param name="item">The element to search for.</param>
		/// <returns>The zero-based index of the first occurrence of item within the entire list, if found; otherwise, -1.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public int IndexOf(T item)
		{
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			if (this.AvlCount == 0)
			{
				return -1;
			}

			// Efficient lookup for DocumentNode items.
			if (item is DocumentNode documentNode)
			{
				// A DocumentNode that is not in a leaf is not stored in any UndoableList of T, so
				// it is reported as absent without a scan.
				if (!(documentNode.NodeInternals.Owner is UndoableListAvlLeaf<T> leafNode))
				{
					return -1;
				}

				// A root that is a leaf means the list has exactly one element, so the index is 0.
				if (object.ReferenceEquals(leafNode, this.AvlRoot))
				{
					return 0;
				}

				// The path is walked from the element's leaf up to the root. Each time the path
				// comes up from a right child, that parent's Index is added. Only leaves owned
				// through a chain of tree nodes ending at this list count. A node held by a
				// different list returns -1.
				int index = 0;
				Node childNode = leafNode;

				IDocumentNodeOwner owner = leafNode.NodeInternals.Owner;
				UndoableListAvlNode<T> ownerNode = owner as UndoableListAvlNode<T>;
				while (ownerNode != null)
				{
					if (object.ReferenceEquals(childNode, ownerNode.Right))
					{
						index += ownerNode.Index;
					}

					childNode = ownerNode;
					owner = ownerNode.NodeInternals.Owner;
					ownerNode = owner as UndoableListAvlNode<T>;
				}

				if (object.ReferenceEquals(owner, this))
				{
					return index;
				}
				return -1;
			}

			// Values that are not DocumentNode fall back to a linear scan of a copied list.
			// Equality follows List.IndexOf.
			return this.AvlToList().IndexOf(item);
		}

		/// <summary>
		/// Inserts the specified item at the specified index of the collection.
		/// </summary>
		/// <param name="index">The index in the list to insert into.</param>
		/// <param name="item">The element to insert.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void Insert(int index, T item)
		{
			Robustness.ValidateArgumentIndex("index", this.Count + 1, index);
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			NodeInternals.InternalTransaction(
				delegate
				{
					UndoableNodeInternals.AttachItemToUndoableNode(item);
					NodeInternals.ExecuteCommand(new InsertCommand(this, index, item));
				});
		}

		/// <summary>
		/// Removes the item at the specified index of the collection.
		/// </summary>
		/// <param name="index">The index of the item to remove.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void RemoveAt(int index)
		{
			Robustness.ValidateArgumentIndex("index", this.Count, index);
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			NodeInternals.InternalTransaction(
				delegate
				{
					// The item is read before the command runs, because after removal the index
					// refers to a different element or none.
					T item = AvlGetItem(index);
					NodeInternals.ExecuteCommand(new RemoveCommand(this, index));
					UndoableNodeInternals.DetachItemFromUndoableNode(item);
				});
		}

		/// <summary>
		/// Gets or sets the item at the specified index.
		/// </summary>
		/// <param name="index">The index of the element.</param>
		/// <returns>The element at the specified positon.</returns>
		[ApiVersion("2.0")]
		public T this[int index]
		{
			[ApiVersion("2.0")]
			get
			{
				Robustness.ValidateArgumentIndex("index", this.Count, index);
				UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

				return AvlGetItem(index);
			}
			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentIndex("index", this.Count, index);
				FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

				NodeInternals.InternalTransaction(
					delegate
					{
						// The old value is read first. The new value is attached before the swap
						// and the old one detached after it.
						T oldValue = AvlGetItem(index);
						UndoableNodeInternals.AttachItemToUndoableNode(value);
						NodeInternals.ExecuteCommand(new SetCommand(this, index, value));
						UndoableNodeInternals.DetachItemFromUndoableNode(oldValue);
					});
			}
		}
		#region IEnumerable<T> Members

		/// <summary>
		/// Returns an enumerator for the list.
		/// </summary>
		/// <returns>An enumerator for the list.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public IEnumerator<T> GetEnumerator()
		{
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return this.AvlToList().GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator for the list.
		/// </summary>
		/// <returns>An enumerator for the list.</returns>
		[ApiVersion("2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#endregion

		/// <summary>
		/// Copies the elements of the collection to a new array.
		/// </summary>
		/// <returns>An array containing copies of the elements of the collection.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public T[] ToArray()
		{
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return this.AvlToList().ToArray();
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of the list.
		/// </summary>
		/// <param name="collection">An IEnumerable whose elements should be added to the end of the list.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void AddRange(IEnumerable<T> collection)
		{
			Robustness.ValidateArgumentNotNull("collection", collection);

			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			NodeInternals.InternalTransaction(
				delegate
				{
					InsertRange(this.AvlCount, collection);
				});
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of the list.
		/// </summary>
		/// <param name="index">The index in the list to insert the collection at.</param>
		/// <param name="collection">An IEnumerable whose elements should be added to the end of the list.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void InsertRange(int index, IEnumerable<T> collection)
		{
			Robustness.ValidateArgumentNotNull("collection", collection);
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);
			if (index < 0 || index > this.AvlCount)
			{
				throw new ArgumentOutOfRangeException();
			}

			NodeInternals.InternalTransaction(
				delegate
				{
					// The collection is enumerated twice, once here and once by the command. It
					// must yield the same elements both times.
					foreach (T n in collection)
					{
						UndoableNodeInternals.AttachItemToUndoableNode(n);
					}

					NodeInternals.ExecuteCommand(new InsertRangeCommand(this, index, collection));
				});
		}

		/// <summary>
		/// Removes a range of elements from the list.
		/// </summary>
		/// <param name="index">The zero-based starting index of the range of elements to remove.</param>
		/// <param name="count">The number of elements to remove.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void RemoveRange(int index, int count)
		{
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);
			if (index < 0 || index >= this.AvlCount)
			{
				throw new ArgumentOutOfRangeException();
			}

			// A zero count removes nothing and records no command, but the index must still refer
			// to an existing element.
			if (count != 0)
			{
				// Mapping exception types to preserve the old behavior.
				try
				{
					NodeInternals.InternalTransaction(
						delegate
						{
							T[] itemsToRemove = new T[count];
							// A count that runs past the end throws here, before any command
							// executes, so the list is unchanged. The catch clauses below turn
							// such failures into ArgumentException.
							this.AvlToList().CopyTo(index, itemsToRemove, 0, count);

							NodeInternals.ExecuteCommand(new RemoveRangeCommand(this, index, itemsToRemove));

							foreach (T n in itemsToRemove)
							{
								UndoableNodeInternals.DetachItemFromUndoableNode(n);
							}
						});
				}
				catch (OverflowException exception)
				{
					throw new ArgumentException(exception.Message);
				}
				catch (ArgumentOutOfRangeException exception)
				{
					throw new ArgumentException(exception.Message);
				}
				catch (ArgumentNullException exception)
				{
					throw new ArgumentException(exception.Message);
				}
			}
		}

		/// <summary>
		/// Replaces all the elements of the list with the elements of the specified collection.
		/// </summary>
		/// <param name="collection">An IEnumerable whose elements should become the elements of the list.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void ReplaceAll(IEnumerable<T> collection)
		{
			Robustness.ValidateArgumentNotNull("collection", collection);
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			T[] allOldItems = this.AvlToList().ToArray();
			T[] newItems = ReplaceAllCommand.ToArray(collection);

			// An unchanged sequence returns without opening a transaction, so no command is
			// recorded.
			if (Arrays.AllElementsAreEqual(allOldItems, newItems))
			{
				return;
			}

			NodeInternals.InternalTransaction(
				delegate
				{
					// The same DocumentNode may not appear twice in the new contents. Repeated
					// plain values are allowed.
					Set<T> addedItems = new Set<T>();
					foreach (T n in collection)
					{
						if (n is DocumentNode && addedItems.Contains(n))
						{
							throw new ArgumentException(Localization.Format("Duplicate document node elements '{0}' in the specified collection.", new object[] { n }));
						}

						addedItems.Add(n);
					}

					addedItems.AddRange(collection);

					// Elements of the current list with no match in addedItems are no longer in
					// the list. They are detached only after the command has run.
					List<T> removedItems = new List<T>();
					foreach (T n in this)
					{
						if (!addedItems.Remove(n))
						{
							removedItems.Add(n);
						}
					}

					foreach (T n in addedItems)
					{
						UndoableNodeInternals.AttachItemToUndoableNode(n);
					}

					// Old and new arrays are both kept, so undo and redo each rebuild the whole
					// tree with one clear and a series of appends.
					NodeInternals.ExecuteCommand(new ReplaceAllCommand(this, allOldItems, newItems));

					foreach (T n in removedItems)
					{
						UndoableNodeInternals.DetachItemFromUndoableNode(n);
					}
				});
		}

		/// <summary>
		/// Removes all the elements that match the conditions defined by the specified predicate.
		/// </summary>
		/// <param name="match">The Predicate delegate that defines the conditions of the elements to remove.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void RemoveAll(Predicate<T> match)
		{
			Robustness.ValidateArgumentNotNull("match", match);
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			List<T> newList = this.AvlToList();

			newList.RemoveAll(match);

			// Filtering happens on a copy. The result is applied through ReplaceAll, so it is one
			// undoable change and does nothing if no element matched.
			this.ReplaceAll(newList);
		}

		/// <summary>
		/// Returns a read-only IList wrapper for the current collection.
		/// </summary>
		/// <returns>A read-only wrapper around the current instance.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public IList<T> AsReadOnly()
		{
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return this.AvlToList().AsReadOnly();
		}

		internal List<T> ToList()
		{
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return this.AvlToList();
		}

		/// <summary>
		/// Copies the elements of the UndoableList to a new Collection.
		/// </summary>
		/// <returns>A Collection containing copies of the elements of the UndoableList.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public Collection<T> ToCollection()
		{
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return new Collection<T>(this.AvlToList());
		}

		/// <summary>
		/// Searches for an element that matches the conditions defined by the specified predicate, and returns the first occurrence within the entire UndoableList.
		/// </summary>
		/// <param name="match">The Predicate delegate that defines the conditions of the element to search for.</param>
		/// <returns>The first element that matches the conditions defined by the specified predicate, if found; otherwise, the default value for type T.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public T Find(Predicate<T> match)
		{
			return this.ToList().Find(match);
		}

		/// <summary>
		/// Determines whether the UndoableList contains elements that match the conditions defined by the specified predicate.
		/// </summary>
		/// <param name="match">The Predicate delegate that defines the conditions of the element to search for.</param>
		/// <returns>true if the UndoableList contains one or more elements that match the conditions defined by the specified predicate; otherwise, false.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public bool Exists(Predicate<T> match)
		{
			return this.ToList().Exists(match);
		}

		/// <summary>
		/// Sorts the UndoableList using the default comparer.
		/// </summary>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void Sort()
		{
			// Every Sort overload sorts a copy and applies it with ReplaceAll. An order that does
			// not change records nothing.
			List<T> newList = this.AvlToList();

			newList.Sort();

			this.ReplaceAll(newList);
		}

		/// <summary>
		/// Sorts the UndoableList using the specified comparison.
		/// </summary>
		/// <param name="comparison">The Comparison to use when comparing elements.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void Sort(Comparison<T> comparison)
		{
			List<T> newList = this.AvlToList();

			newList.Sort(comparison);

			this.ReplaceAll(newList);
		}

		/// <summary>
		/// Sorts the UndoableList using the specified comparer.
		/// </summary>
		/// <param name="comparer">The IComparer to use when comparing elements, or null to use the comparer defined for type T.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void Sort(IComparer<T> comparer)
		{
			List<T> newList = this.AvlToList();

			newList.Sort(comparer);

			this.ReplaceAll(newList);
		}

		/// <summary>
		/// Sorts the UndoableList using the specified range and comparer.
		/// </summary>
		/// <param name="index">The zero-based starting index of the range to sort.</param>
		/// <param name="count">The length of the range to sort.</param>
		/// <param name="comparer">The IComparer to use when comparing elements.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public void Sort(int index, int count, IComparer<T> comparer)
		{
			List<T> newList = this.AvlToList();

			newList.Sort(index, count, comparer);

			this.ReplaceAll(newList);
		}

		/// <summary>
		/// Move list item from fromIndex to toIndex.
		/// </summary>
		/// <param name="fromIndex">Move from this index in list.</param>
		/// <param name="toIndex">Move to this index in list.</param>
		internal void Move(int fromIndex, int toIndex)
		{
			Robustness.ValidateArgumentIndex("fromIndex", this.Count, fromIndex);
			Robustness.ValidateArgumentIndex("toIndex", this.Count, toIndex);

			if (fromIndex == toIndex)
			{
				return;
			}

			NodeInternals.InternalTransaction(
				delegate
				{
					// The move is recorded as a single ReplaceAll. toIndex is the position after
					// the removal. Example: Move(0, 2) on [a, b, c] gives [b, c, a].
					List<T> list = this.AvlToList();
					T n = list[fromIndex];
					list.RemoveAt(fromIndex);
					list.Insert(toIndex, n);
					this.ReplaceAll(list);
				});
		}

		/// <summary>
		/// Retrieves all the elements that match the conditions defined by the specified predicate.
		/// </summary>
		/// <param name="match">The Predicate delegate that defines the conditions of the elements to search for.</param>
		/// <returns>A Collection containing all the elements that match the conditions defined by the specified predicate, if found; otherwise, an empty Collection.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unsafe,
			ActionModCapability.None, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.OnlyWithWrappingTransaction, null)]
		public Collection<T> FindAll(Predicate<T> match)
		{
			return new Collection<T>(this.ToList().FindAll(match));
		}

		#region ISerializable Members

		UndoableList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			if (context.IsCloneOrSnapshotSerialization())
			{
				avlCount = info.GetInt32("Count");
				avlRoot = (UndoableListAvlBase<T>)info.GetValue("Root", typeof(UndoableListAvlBase<T>));
				if (avlRoot != null)
				{
					avlRoot.NodeInternals.AddOwner(this);
				}
			}
			else
			{
				// The list stays empty until the post-deserialization callback runs. That callback
				// re-adds each element and registers this list as its owner.
				T[] elements = (T[])info.GetValue("Elements", typeof(T[]));
				DeserializationContext.AddPostDeserializationCallback(
					context,
					delegate
					{
						this.PerformPostDeserializationInitialization(elements);
					});
				avlCount = 0;
				avlRoot = null;
			}
		}

		/// <summary>
		/// Called when object is serialized.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			if (context.IsCloneOrSnapshotSerialization())
			{
				// Count and root are written as a pair. The constructor reads the same two keys
				// back, so both sides must agree on the names and types.
				info.AddValue("Count", this.AvlCount);
				info.AddValue("Root", this.AvlRoot, typeof(UndoableListAvlBase<T>));
			}
			else
			{
				// The flat array holds the elements in list order.
				// PerformPostDeserializationInitialization appends them in that order, so order
				// survives the round trip.
				T[] elements = new T[this.AvlCount];
				this.AvlToList().CopyTo(elements, 0);
				info.AddValue("Elements", elements, typeof(T[]));
			}
		}

		#endregion

		#region UndoableCollectionNode Members

		[DoNotUseOutsideAssembly]
		internal override object GetPropertyStateCore()
		{
			return this.AvlToList();
		}

		[DoNotUseOutsideAssembly]
		internal override void SetPropertyStateCore(object state)
		{
			this.ReplaceAll((List<T>)state);
		}

		[DoNotUseOutsideAssembly]
		internal override IList<DocumentNode> GetRemovedDocumentNodesCore(object state)
		{
			// The result holds the DocumentNodes in the current list that the given state does not
			// contain. Each element of state can match one current element. Example: with state
			// [a] and the list [a, b], b is returned.
			Set<T> removedNodes = new Set<T>((List<T>)state);
			List<DocumentNode> removedDocumentNodes = new List<DocumentNode>();
			foreach (T n in this)
			{
				if (!removedNodes.Remove(n))
				{
					if (n is DocumentNode dn)
					{
						removedDocumentNodes.Add(dn);
					}
				}
			}
			return removedDocumentNodes;
		}

		#endregion

		#region Undo/Redo Stuff

		[Serializable]
		abstract class CommandBase : UndoableCommandBase
		{
			UndoableList<T> target;

			protected UndoableList<T> Target
			{
				get { return this.target; }
			}

			protected CommandBase(UndoableList<T> target)
			{
				this.target = target;
			}

			/// <see cref="Elteno.Dxp.Framework.Commands.UndoableCommandBase.DisplayName"/>
			public override string DisplayName { get { return string.Empty; } }

			/// <see cref="Elteno.Dxp.Framework.Commands.UndoableCommandBase.Reexecute"/>
			public override void Reexecute()
			{
				this.Execute();
			}

			/// <see cref="Elteno.Dxp.Framework.Commands.UndoableCommandBase.Unexecute"/>
			public override void Unexecute()
			{
				base.Unexecute();
			}

			/// <summary>Gets the document node property which was changed by the command.</summary>
			/// <returns>The <see cref="Elteno.Dxp.Framework.Commands.ChangedProperty"/>.</returns>
			public override ChangedProperty GetChangedProperty()
			{
				return new ChangedProperty((DocumentNode)this.target.NodeInternals.Owner, this.target.UndoableNodeInternals.PropertyName);
			}
		}

		[Serializable]
		class InsertCommand : CommandBase
		{
			int index;
			T element;

			public InsertCommand(UndoableList<T> target, int index, T element)
				: base(target)
			{
				this.index = index;
				this.element = element;
			}

			public override void Execute()
			{
				this.Target.AvlInsert(this.index, this.element);
			}

			public override void Unexecute()
			{
				this.Target.AvlRemoveAt(this.index, this.Target);
			}
		}

		[Serializable]
		class InsertRangeCommand : CommandBase
		{
			int index;
			T[] elements;

			/// <summary>
			/// The elements are copied into an array so later changes to the caller's collection do
			/// not affect redo or undo.
			/// </summary>
			public InsertRangeCommand(UndoableList<T> target, int index, IEnumerable<T> elements)
				: base(target)
			{
				this.index = index;
				if (elements is ICollection<T> collection)
				{
					this.elements = new T[collection.Count];
					collection.CopyTo(this.elements, 0);
				}
				else
				{
					List<T> list = new List<T>(elements);
					this.elements = list.ToArray();
				}
			}

			public override void Execute()
			{
				for (int i = 0; i < this.elements.Length; i++)
				{
					this.Target.AvlInsert(this.index + i, this.elements[i]);
				}
			}

			/// <summary>
			/// Removing at the same index once per inserted element takes out the whole block,
			/// because later elements shift down. Example: index 2 with 3 elements removes position
			/// 2 three times.
			/// </summary>
			public override void Unexecute()
			{
				for (int i = 0; i < this.elements.Length; i++)
				{
					this.Target.AvlRemoveAt(this.index, this.Target);
				}
			}
		}

		[Serializable]
		class RemoveRangeCommand : CommandBase
		{
			int index;
			T[] elements;

			public RemoveRangeCommand(UndoableList<T> target, int index, T[] elements)
				: base(target)
			{
				this.index = index;
				this.elements = elements;
			}

			/// <summary>
			/// Each removal at the same index pulls the next element of the range into that slot.
			/// Undo re-inserts them at index, index+1 and so on, which restores the original order.
			/// </summary>
			public override void Execute()
			{
				for (int i = 0; i < this.elements.Length; i++)
				{
					this.Target.AvlRemoveAt(this.index, this.Target);
				}
			}

			public override void Unexecute()
			{
				for (int i = 0; i < this.elements.Length; i++)
				{
					this.Target.AvlInsert(this.index + i, this.elements[i]);
				}
			}
		}

		[Serializable]
		class SetCommand : CommandBase
		{
			int index;
			T element;

			public SetCommand(UndoableList<T> target, int index, T element)
				: base(target)
			{
				this.index = index;
				this.element = element;
			}

			/// <summary>
			/// Set swaps the stored element with the current one. Redo and undo therefore both call
			/// Execute. Example: the list holds a at index 0 and b is set. After Execute the
			/// command holds a. Unexecute puts a back and holds b again.
			/// </summary>
			public override void Execute()
			{
				this.element = this.Target.AvlSet(this.index, this.element);
			}

			public override void Unexecute()
			{
				this.Execute();
			}
		}

		[Serializable]
		class RemoveCommand : CommandBase
		{
			int index;
			T element;

			/// <summary>
			/// The removed element is read when the command is built. It must be constructed before
			/// the element leaves the tree, so undo can re-insert it.
			/// </summary>
			public RemoveCommand(UndoableList<T> target, int index)
				: base(target)
			{
				this.index = index;
				this.element = Target.AvlGetItem(index);
			}

			public override void Execute()
			{
				Target.AvlRemoveAt(index, Target);
			}

			public override void Unexecute()
			{
				Target.AvlInsert(index, element);
			}
		}

		[Serializable]
		class ReplaceAllCommand : CommandBase
		{
			T[] oldElements;
			T[] newElements;

			public static T[] ToArray(IEnumerable<T> inElements)
			{
				T[] elements = null;
				if (inElements is ICollection<T> collection)
				{
					elements = new T[collection.Count];
					collection.CopyTo(elements, 0);
				}
				else
				{
					List<T> list = new List<T>(inElements);
					elements = list.ToArray();
				}

				return elements;
			}

			public ReplaceAllCommand(UndoableList<T> target, T[] oldElements, T[] newElements)
				: base(target)
			{
				this.oldElements = oldElements;
				this.newElements = newElements;
			}

			public override void Execute()
			{
				Target.AvlClear(Target);
				foreach (T n in newElements)
				{
					Target.AvlAdd(n);
				}
			}

			public override void Unexecute()
			{
				Target.AvlClear(Target);
				foreach (T n in oldElements)
				{
					Target.AvlAdd(n);
				}
			}
		}
		#endregion
	}
}
