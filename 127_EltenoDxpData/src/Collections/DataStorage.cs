using System;
using System.Threading;
using log4net;
using Timer=System.Threading.Timer;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Collections
{
	#region Internal classes for interaction

	[DoNotUseOutsideAssembly]
	internal class DataStorageLink : IDisposable
	{
		#region static content
		private static class StaticContentWrapper
		{
            /// <summary>
            /// Fixed bookkeeping estimate per link, added to ByteSize.
            /// </summary>
            public static int OverheadSize { get { return 24; } }
        }
        #endregion

		#region Member variables
		private DataStorageLink previousItem;
        private DataStorageLink nextItem;
		private DisposableWeakReference owningObject;
		private PagingInfo pagingInfo;
		private int byteSize;
		private DataStorageList list;
        #endregion

		#region Constructor(s)

		internal DataStorageLink(object owningObject, PagingInfo pagingInfo, int byteSize)
        {
			// Only a weak reference to the owner is kept, so caching never keeps the owner alive.
			if (owningObject != null)
                this.owningObject = new DisposableWeakReference(owningObject);
			this.byteSize = byteSize;
            this.pagingInfo = pagingInfo;
        }

        #endregion

		#region Member properties

		internal DataStorageLink PreviousItem 
		{
			get 
			{
				return previousItem;
			}
			set
			{
				previousItem = value;
			}
		}

		internal DataStorageLink NextItem
		{
			get 
			{
				return nextItem;
			}
			set
			{
				nextItem = value;
			}
		}

		internal object OwningObject 
		{
			get 
			{
				if (owningObject != null && owningObject.IsAlive)
					return owningObject.Target;
				return null;
			}
			set
			{
				if (value == null)
					owningObject = null;
				else
					owningObject = new DisposableWeakReference(value);
				// Setting a new owner clears the recorded byte size, so ByteSize falls back to the
				// overhead alone; a list holding this link keeps its old total.
				byteSize = 0;
			}
		}

		public void Dispose()
		{
			if (owningObject != null) owningObject.Dispose();
		}

		internal PagingInfo PagingInfo
		{
			get
			{
				return this.pagingInfo;
			}
			set
			{
				this.pagingInfo = value;
			}
		}

        /// <summary>
        /// Gets the byte size of the datablock
        /// </summary>
		internal int ByteSize
		{
			get
			{
				return this.byteSize + OverheadSize;
            }
			set
			{
				this.byteSize = value;
			}
		}

		internal DataStorageList List
		{
			get
			{
				return this.list;
			}
			set
			{
				this.list = value;
			}
		}

		// Returns the recorded size of the class itself, without the object it references.
		internal virtual int OverheadSize
		{
			get
			{
				return StaticContentWrapper.OverheadSize;
			}
		}

		#endregion
    }

    /// <summary>
    /// A list of data storage links. This class is also used as an endmarker in the whole data block list
    /// itself to eliminate checking for the end of the list
    /// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataStorageList : DataStorageLink
	{
		#region Member variables

		private long totalByteSize;
		private int count;
		private string name;

		#endregion

		#region Constructor(s)

		internal DataStorageList(string name) : base(null, null, 0)
		{
			// An empty list points at itself both ways; traversals stop on reaching the list
			// again, so no null checks are needed.
			NextItem = this;
			PreviousItem = this;
			this.name = name;
		}

		#endregion

		#region Member properties

		internal long TotalByteSize
		{
			get
			{
				return totalByteSize;
			}
		}

		internal int Count
		{
			get
			{
				return count;
			}
		}

		internal string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		#endregion

		#region Utility methods

		internal void AddToList(DataStorageLink node)
		{
			// Inserting right after the head puts new nodes at the front, the most recent end.
			InsertAfter(node, this);
			node.List = this;
			totalByteSize += node.ByteSize;
			count++;
		}

		internal void AddLastToList(DataStorageLink node)
		{
			InsertAfter(node, this.PreviousItem);
			node.List = this;
			totalByteSize += node.ByteSize;
			count++;
		}

		internal void UpdateSize(long deltaSize)
		{
			totalByteSize += deltaSize;
		}

		internal void MoveFirst(DataStorageLink node)
		{
			if (node == null)
				return;

			// The node's own links are left stale; InsertAfter overwrites them at once.
			UnlikNode(node);
			InsertAfter(node, this);
		}

		internal void MoveLast(DataStorageLink node)
		{
			if (node == null)
				return;
			
			UnlikNode(node);
			InsertAfter(node, this.PreviousItem);
		}

        internal void Remove(DataStorageLink node)
        {
            if (node == null)
                return;

            UnlikNode(node);
            node.List = null;
            count--;
			// The size is subtracted as ByteSize is now, so any change to it that skipped
			// UpdateSize leaves the total off.
			totalByteSize -= node.ByteSize;
        }

		/// <summary>
		/// Moves this element to a position behind indicated element. Both elements must belong to this list.
		/// </summary>
        /// <param name="nodeToMove">the element to be moved</param>
		/// <param name="after">the element to be moved behind</param>
		internal void MoveAfter(DataStorageLink nodeToMove, DataStorageLink after)
		{
			if (nodeToMove == null || after == null)
				return;
			if (nodeToMove.List != this || after.List != this)
				return; //one or both not in this list
			if (nodeToMove == after)
				return; //nothing to move
			UnlikNode(nodeToMove);
			InsertAfter(nodeToMove, after);
		}

		private static void InsertAfter(DataStorageLink nodeToInsert, DataStorageLink after)
		{
			if (nodeToInsert == null || after == null)
				return;
			nodeToInsert.NextItem = after.NextItem;
			nodeToInsert.PreviousItem = after;
			if (after.NextItem != null)
				after.NextItem.PreviousItem = nodeToInsert;
			after.NextItem = nodeToInsert;
		}

        /// <summary>
        /// Removes this node from the storage chain.
        /// </summary>
		private static  void UnlikNode(DataStorageLink node)
		{
			if (node.PreviousItem != null)
				node.PreviousItem.NextItem = node.NextItem;
			if (node.NextItem != null)
				node.NextItem.PreviousItem = node.PreviousItem;
        }
        #endregion
    }
	#endregion
}
