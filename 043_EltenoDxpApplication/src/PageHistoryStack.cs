/*
 * Immutable, singly linked stack of page ids, where each node holds one id plus the older entries
 * beneath it. Create pushes an id onto an existing stack and returns a rebuilt chain capped at 100
 * entries, discarding the oldest.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Immutable persistable page history stack,
	/// i.e. history entry plus history stack of older entreies.
	/// </summary>
	[Serializable]
	[Immutable]
	[NotPersisted]
	[DoNotUseOutsideAssembly]
	internal class PageHistoryStack
	{
		private readonly Guid pageId;
		private readonly PageHistoryStack historyStack;

		private PageHistoryStack(Guid pageId, PageHistoryStack historyStack)
		{
			this.pageId = pageId;
			this.historyStack = historyStack;
		}

		public Guid PageId
		{
			get { return pageId; }
		}

		public PageHistoryStack HistoryStack
		{
			get { return historyStack; }
		}

		public static PageHistoryStack Create(Guid pageId, PageHistoryStack historyStack)
		{
			// Pushing onto a stack of 100 gives 101 nodes. Prune(100) keeps the new entry and the
			// 99 newest older ones, so the oldest is dropped.
			return new PageHistoryStack(pageId, historyStack).Prune(100);
		}

		private PageHistoryStack Prune(int maxDepth)
		{
			if (maxDepth <= 0)
			{
				return null;
			}
			if (HistoryStack == null)
			{
				return this;
			}
			// Copies each node instead of changing it, which keeps existing stacks unchanged.
			// Recursion depth is at most 100.
			return new PageHistoryStack(PageId, HistoryStack.Prune(maxDepth - 1));
		}
	}
}
