/*
 * Base for insights that carry a data action. At construction it takes one identifier per column
 * in order. Later it uses these to reject the insight when the live columns no longer match, and
 * it compares insights by them. CreateJsonBundle packs the title, description and skeleton
 * supplied by subclasses with the DataAction type tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Insights
{
    internal abstract class DataActionInsight : Insight
	{
		protected DataActionInsight(DataColumn[] dataColumns)
		{
			foreach (DataColumn column in dataColumns)
			{
				// Columns without an AsCxxDataColumn result store an empty string, so cxxIds stays
				// aligned by position with the constructor's array.
				var id = string.Empty;

				var cxxDataColumn = column.AsCxxDataColumn();
				if (cxxDataColumn != null)
				{
					id = cxxDataColumn.Id.LowLevelRepresentation;
				}

				this.cxxIds.Add(id);
			}
		}

		private readonly List<string> cxxIds = new List<string>();

		protected abstract string GetDataActionSkeleton();
		protected abstract string GetDisplayNameTitle();
		protected abstract string GetDisplayNameDescription();

		public abstract void ExecuteDataAction(JsonBundle insightBundle);

		internal override bool IsValidInLive()
		{
			if (!base.IsValidInLive())
			{
				return false;
			}

			var index = 0;

			foreach (var handle in GetColumns())
			{
				if (index >= cxxIds.Count) { break; }

				var liveCxxDataColumn = handle.Node.AsCxxDataColumn();

				// Stored ids are matched pairwise with GetColumns by position. An empty stored id,
				// or a live column without AsCxxDataColumn, counts as matching, so only a
				// differing non-empty id makes the insight invalid.
				if (liveCxxDataColumn != null && !string.IsNullOrEmpty(cxxIds[index]) && cxxIds[index] != liveCxxDataColumn.Id.LowLevelRepresentation)
				{
					return false;
				}
				index++;
			}

			return true;
		}

		public override bool SameAs(Insight obj)
		{
			var other = obj as DataActionInsight;
			if (other != null)
			{
				var thisIds = cxxIds;
				var otherIds = other.cxxIds;

				if (thisIds.Count != otherIds.Count)
					return false;

				var i = 0;
				// Two insights match only if their id lists have equal length and equal entries in
				// the same order, for example [a, b] versus [b, a] fails. Any DataActionInsight
				// subclass can match another.
				foreach (var firstId in thisIds)
				{
					if (firstId != otherIds[i])
						return false;
					i++;
				}
			}
			return other != null;
		}

		internal JsonBundle CreateJsonBundle(Guid id)
		{
			var ret = new JsonBundle
			{
				{"Id", id},
				{"Title", GetDisplayNameTitle()},
				{"Description", GetDisplayNameDescription()},
				{"Skeleton", GetDataActionSkeleton()},
				{"Type", RecommendationType.DataAction.ToString()}
			};

			return ret;
		}
	}
}
