using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// The generic work item event argument.
	/// </summary>
	/// <typeparam name="TItem">The derived work item type.</typeparam>
	internal sealed class WorkItemEventArgs<TItem> : EventArgs where TItem : WorkItem
	{
		/// <summary>
		/// This args type only carries the item that raised the event. The item is set once at
		/// construction and cannot be replaced.
		/// </summary>
		private readonly TItem workItem;

		[DoNotUseOutsideAssembly]
		internal WorkItemEventArgs(TItem workItem)
		{
			this.workItem = workItem;
		}

		/// <summary>
		/// Gets the work item associated with the event.
		/// </summary>
		public TItem WorkItem
		{
			get { return this.workItem; }
		}
	}
}
