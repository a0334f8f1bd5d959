using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	/// <summary>
	/// Used to cache repeater results in the <see cref="ExportSheetExecutor"/> in order to improve performance.
	/// </summary>
	internal sealed class PreparedExportReportRepeaterResultCache : IDisposable
	{
		/// <summary>
		/// Maps a section node id to one child cache per repeater execution, in execution order;
		/// child caches are owned and disposed with this one.
		/// </summary>
		private Dictionary<Guid, List<PreparedExportReportRepeaterResultCache>> sectionCacheLists;
		private Snapshot<Document> snapshot;
		private ExportSheetContextStack contextStack;
		private DisposeTracker disposeTracker;

		/// <summary>
		/// Takes ownership of both the snapshot and the context stack and disposes them in Dispose.
		/// </summary>
		private PreparedExportReportRepeaterResultCache(Snapshot<Document> snapshot, ExportSheetContextStack context)
		{
			sectionCacheLists = new Dictionary<Guid, List<PreparedExportReportRepeaterResultCache>>();
			this.snapshot = snapshot;
			this.contextStack = context;
			disposeTracker = DisposeTrackerLog<PreparedExportReportRepeaterResultCache>.CreateDisposeTracker();
		}

		/// <summary>
		/// Root caches create their own snapshot of the document and an empty context stack.
		/// </summary>
		internal PreparedExportReportRepeaterResultCache(Document document) : this(Snapshot<Document>.Create(document), new ExportSheetContextStack())
		{ }

		/// <summary>
		/// Returns the snapshot of the document for this execution.
		/// </summary>
		internal Snapshot<Document> Snapshot
		{
			get { return snapshot; }
		}

		/// <summary>
		/// Returns the context used to create a stack of repeater contexts.
		/// </summary>
		internal ExportSheetContextStack ContextStack
		{
			get { return contextStack; }
		}

		/// <summary>
		/// Returns true if all sections in the specified collection are in the cache. If any section has children
		/// those will be recursively all validated.
		/// </summary>
		internal bool IsValid(PreparedExportReportNodeCollection nodes)
		{
			bool allAreValid = true;
			foreach (var child in nodes.Where(n => n is PreparedExportReportSectionNode).Cast<PreparedExportReportSectionNode>())
			{
				List<PreparedExportReportRepeaterResultCache> caches = null;
				// Once one section is missing the flag stays false, and the lookup is no longer
				// made for the remaining sections.
				allAreValid = allAreValid && sectionCacheLists.TryGetValue(child.DocumentNodeId, out caches);

				// Only the first execution's cache is checked for nested sections; a section with
				// an empty list counts as valid.
				if (allAreValid && caches != null && caches.Count > 0)
				{
					allAreValid = caches[0].IsValid(child.PreparedExportReportNodes);
				}
			}

			return allAreValid;
		}

		/// <summary>
		/// Returns child caches from the cache which represent repeater execution results
		/// for the specified section. An empty enumerable is returned if the cache
		/// has no result for the given section.
		/// </summary>
		internal IEnumerable<PreparedExportReportRepeaterResultCache> GetCachesForSection(PreparedExportReportSectionNode section)
		{
			if (!sectionCacheLists.ContainsKey(section.DocumentNodeId))
			{
				yield break;
			}

			foreach (var item in sectionCacheLists[section.DocumentNodeId])
			{
				yield return item;
			}
		}

		/// <summary>
		/// Adds an entry in the cache representing a repeater execution result and returns it.
		/// </summary>
		internal PreparedExportReportRepeaterResultCache AddCacheEntryForRepeater(PreparedExportReportSectionNode section, Snapshot<Document> snapshot, ExportSheetContextStack exportSheetContext)
		{
			List<PreparedExportReportRepeaterResultCache> sectionCacheList;
			// The first repeater result for a section creates its list; later results are appended
			// in order.
			if (!sectionCacheLists.TryGetValue(section.DocumentNodeId, out sectionCacheList))
			{
				sectionCacheList = new List<PreparedExportReportRepeaterResultCache>();
				sectionCacheLists.Add(section.DocumentNodeId, sectionCacheList);
			}

			var item = new PreparedExportReportRepeaterResultCache(snapshot, exportSheetContext);

			sectionCacheList.Add(item);
			return item;
		}

		/// <summary>
		/// Disposes of all sections in the cache.
		/// </summary>
		/// <remarks>Implements the <see cref="IDisposable"/> interface.</remarks>
		public void Dispose()
		{
			// Calling Dispose again is harmless because every field is nulled after it is
			// released.
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);

			if (sectionCacheLists != null)
			{
				foreach (List<PreparedExportReportRepeaterResultCache> caches in sectionCacheLists.Values)
				{
					foreach (PreparedExportReportRepeaterResultCache cache in caches)
					{
						// Nested caches are disposed recursively before this cache's own snapshot
						// and context stack.
						cache.Dispose();
					}
				}
				sectionCacheLists = null;
			}
			if (snapshot != null)
			{
				snapshot.Dispose();
				snapshot = null;
			}
			if (contextStack != null)
			{
				contextStack.Dispose();
				contextStack = null;
			}
		}
	}
}
