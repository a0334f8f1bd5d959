/*
 * Base for insights with a random Guid identity, a live-validity check and a sort order. Ordering
 * compares within one runtime type through subclasses and across types by RankForType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Insights
{
    /// <summary>
    /// Base class for all insights.
    /// </summary>
    internal abstract class Insight : IComparable
	{
		protected Insight()
		{
			Id = Guid.NewGuid();
		}

		internal bool IsHighPriority => RankForType < 0;

		public abstract List<DocumentNodeHandle<DataColumn>> GetColumns();

		internal virtual bool IsValidInLive()
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			// Must run on the application thread. Every column handle needs an attached live node
			// before the subclass check is consulted.
			return GetColumns().All(h => h.AttachedLiveNode != null) && IsValidInLiveCore();
		}

		protected virtual bool IsValidInLiveCore()
		{
			return true;
		}

		public Guid Id { get; private set; }

		public int CompareTo(object obj)
		{
			var other = obj as Insight;
			if (other == null)
			{
				return -1;
			}
			// Different types order by rank, so rank -1 sorts before rank 0. A non-Insight
			// argument returns -1.
			return GetType() == other.GetType() ? CompareToCore(obj) : RankForType.CompareTo(other.RankForType);
		}

		protected abstract int CompareToCore(object obj);

		protected abstract int RankForType { get; }

		public override string ToString()
		{
			return GetType().Name + ": " + string.Join(", ", GetColumns().Select(h => h.Node?.Name ?? "detached column"));
		}

		public abstract bool SameAs(Insight obj);
	}
}
