/*
 * Keeps work items in a linked list where each item stores its own list node in QueueNode, so an
 * item can be removed directly without searching the list. Both add methods set that node and then
 * notify the group's thread monitor, if there is one; removals clear the node and notify nothing.
 * The list operations take no lock of their own, while the reference count is changed atomically.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Threading
{
	[DoNotUseOutsideAssembly]
	internal class WorkItemQueue : IEnumerable<WorkItem>
	{
		/// <summary>
		/// Null when the work manager has no monitor for groupId, in which case adding items
		/// notifies nobody.
		/// </summary>
		private readonly ThreadGroupMonitor threadGroupMonitorOrNull;

		private readonly LinkedList<WorkItem> items = new LinkedList<WorkItem>();
		private int referenceCount = 0;
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public WorkItemQueue(WorkManager workManager, string groupId)
		{
			workManager.TryGetThreadGroupMonitor(groupId, out this.threadGroupMonitorOrNull);
			TraceLogger.Trace(log, "Creating new work item queue.");
		}

		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		public LinkedListNode<WorkItem> First
		{
			get
			{
				return items.First;
			}
		}

		public LinkedListNode<WorkItem> Last
		{
			get
			{
				return items.Last;
			}
		}

		public void FastClear()
		{
			items.Clear();
		}

		public void AddFirst(WorkItem item)
		{
			LinkedListNode<WorkItem> node = new LinkedListNode<WorkItem>(item);
			item.QueueNode = node;
			items.AddFirst(node);

			WorkItemAdded();
		}

		public void AddLast(WorkItem item)
		{
			LinkedListNode<WorkItem> node = new LinkedListNode<WorkItem>(item);
			item.QueueNode = node;
			items.AddLast(node);

			WorkItemAdded();
		}

		/// <summary>
		/// The item's QueueNode must be a node of this list; LinkedList.Remove throws on a null
		/// node or one from another list.
		/// </summary>
		public void Remove(WorkItem item)
		{
			items.Remove(item.QueueNode);
			item.QueueNode = null;
		}

		public void Remove(LinkedListNode<WorkItem> node)
		{
			WorkItem item = node.Value;
			items.Remove(node);
			item.QueueNode = null;
		}

		public IEnumerator<WorkItem> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		[DoNotUseOutsideAssembly]
		internal int IncrementReferenceCount()
		{
			// Returns the count after the change, so a first caller going from 0 sees 1.
			return Interlocked.Increment(ref referenceCount);
		}

		[DoNotUseOutsideAssembly]
		internal int DecrementReferenceCount()
		{
			return Interlocked.Decrement(ref referenceCount);
		}

		private void WorkItemAdded()
		{
			if (threadGroupMonitorOrNull != null)
				this.threadGroupMonitorOrNull.WorkItemAdded();
		}
	}
}
