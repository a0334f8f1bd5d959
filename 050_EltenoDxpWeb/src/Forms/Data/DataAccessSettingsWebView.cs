/*
 * Backs a dialog for choosing how each data source is cached: linked, cached or embedded. Choices
 * from the client collect in a pending map keyed by producer. The producers themselves stay
 * unchanged until CommitChanges applies the map inside one transaction. RollbackChanges discards
 * the map instead. Every client call goes through InvokeModifyImpl. Each call that edits the map
 * or the compact state sends back a fresh JSON description from GetSettings. That description lays
 * the pending values over the producers' current ones, so the client shows the edited state before
 * it is committed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Client calls arrive as a method name plus a JSON argument string. Reads use the snapshot
    /// node they are given, while modifications read and write the live Model.
    /// </summary>
    internal class DataAccessSettingsWebView : WebView<DataManager>
    {
        /// <summary>
        /// Pending behaviors that have not been committed yet. A later choice for the same producer
        /// overwrites the earlier one. The map is emptied after a commit and on rollback.
        /// </summary>
        private readonly Dictionary<ICacheableSourceDataProducer, DataCachingBehavior> settings;
        /// <summary>
        /// Sent to the client in every settings bundle. It does not stop ToggleCompactMode from
        /// flipping isCompact.
        /// </summary>
        private readonly bool allowCompactMode;
        private bool isCompact;
        /// <summary>
        /// Called with the new compact state each time ToggleCompactMode flips it.
        /// </summary>
        private readonly Action<bool> compactModeChangedHandler;
        /// <summary>
        /// Guid.Empty selects an invisible transaction in CommitChanges. Any other value selects a
        /// sticky transaction with this id.
        /// </summary>
        private readonly Guid stickyTransacationGuid;

        public DataAccessSettingsWebView(DataManager dataManager, bool allowCompact, bool startCompact, Action<bool> compactModeChangedHandler, Guid stickyTransacationGuid)
            : base(dataManager)
        {
            this.settings = new Dictionary<ICacheableSourceDataProducer, DataCachingBehavior>();
            this.allowCompactMode = allowCompact;
            this.isCompact = startCompact;
            this.compactModeChangedHandler = compactModeChangedHandler;
            this.stickyTransacationGuid = stickyTransacationGuid;
        }

        /// <summary>
        /// Computed from the live Model, so it already includes uncommitted pending choices.
        /// </summary>
        public DataCachingBehavior AggregatedCachingBehavior
        {
            get { return GetAggregatedCachingBehavior(Model); }
        }

        /// <summary>
        /// Builds the full settings bundle and parses its aggregated value back into the enum.
        /// Either failure is reported as an argument exception.
        /// </summary>
        private DataCachingBehavior GetAggregatedCachingBehavior(DataManager dataManager)
        {
            string value;
            if (!GetSettings(dataManager, false).TryGet("aggregatedCachingBehavior", out value))
            {
                throw ExceptionHelper.Argument("Missing argument 'aggregatedCachingBehavior'");
            }

            DataCachingBehavior behavior;
            if (!Enum.TryParse(value, out behavior))
            {
                throw ExceptionHelper.Argument("Invalid value for argument 'aggregatedCachingBehavior' ({0})", value);
            }

            return behavior;
        }

        /// <summary>
        /// The order matters. The values are applied inside the transaction, then ExchangeSnapshot
        /// runs after the transaction has completed, and the map is cleared last.
        /// </summary>
        public void CommitChanges()
        {
            void Commit()
            {
                // Set in the same transaction as the behavior assignments, so both changes go
                // through as one unit.
                this.Model.ShowDialogWhenSaving = false;

                foreach (KeyValuePair<ICacheableSourceDataProducer, DataCachingBehavior> entry in this.settings)
                {
                    entry.Key.CachingBehavior = entry.Value;
                }
            }

            if (stickyTransacationGuid == Guid.Empty)
            {
                Model.Transactions.ExecuteInvisibleTransaction(Commit);
            }
            else
            {
                Model.Transactions.ExecuteStickyTransaction(stickyTransacationGuid, Commit);
            }

            ExchangeSnapshot();

            // Once cleared, GetSettings reports the values the producers now hold rather than the
            // stale pending ones.
            this.settings.Clear();
        }

        /// <summary>
        /// Only forgets the pending choices. No producer was changed before a commit, so nothing
        /// needs restoring.
        /// </summary>
        public void RollbackChanges()
        {
            this.settings.Clear();
        }

        /// <summary>
        /// The snapshot's settings are returned with clearBatchChange set to true. Every other read
        /// method is passed to the base view.
        /// </summary>
        protected override IReadResult InvokeReadImpl(String method, String args, DataManager snapshotNode, ReadContext readContext)
        {
            if (method == "GetSettings")
            {
                return GetSettings(snapshotNode, true).AsReadResult();
            }

            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        /// <summary>
        /// Raised only after a client "Commit". Calling CommitChanges directly does not raise it.
        /// </summary>
        public event EventHandler CachingBehaviorChanged;

        protected override void InvokeModifyImpl(String method, String args)
        {
            switch (method)
            {
                case "SetCachingBehavior":
                    {
                        // Expects tableId, producerId and cachingBehavior. A missing or
                        // unparseable value throws before the pending map is touched.
                        JsonBundle data = JsonBundle.Deserialize(args);

                        Guid tableId;
                        if (!data.TryGetGuid("tableId", out tableId))
                        {
                            throw ExceptionHelper.Argument("Missing argument 'tableId'");
                        }

                        Guid producerId;
                        if (!data.TryGetGuid("producerId", out producerId))
                        {
                            throw ExceptionHelper.Argument("Missing argument 'producerId'");
                        }

                        string behaviorValue;
                        if (!data.TryGet("cachingBehavior", out behaviorValue))
                        {
                            throw ExceptionHelper.Argument("Missing argument 'cachingBehavior'");
                        }

                        DataCachingBehavior newBehavior;
                        // Enum.TryParse is called without ignoreCase, so the behavior name must
                        // match the enum's casing exactly.
                        if (!Enum.TryParse(behaviorValue, out newBehavior))
                        {
                            throw ExceptionHelper.Argument("Invalid value for argument 'cachingBehavior' ({0})", behaviorValue);
                        }

                        // Throws if the table or the producer cannot be found, or if the producer
                        // is not cacheable (see FindProducer).
                        var producer = FindProducer(Model, tableId, producerId);
                        this.settings[producer] = newBehavior;

                        // Pushes the recomputed settings with clearBatchChange true. The batch and
                        // toggle paths pass false instead.
                        var script = new StringBuilder();
                        script.AppendFormat(
                            "Elteno.Controls.DataAccessSettingsControl.updateNeedsSourceAccess('{0}', {1});",
                            Id,
                            GetSettings(Model, true).ToJson());
                        Update(script.ToString());
                        break;
                    }

                case "SetBatchCachingBehavior":
                    {
                        JsonBundle data = JsonBundle.Deserialize(args);

                        string behaviorValue;
                        if (!data.TryGet("cachingBehavior", out behaviorValue))
                        {
                            throw ExceptionHelper.Argument("Missing argument 'cachingBehavior'");
                        }

                        DataCachingBehavior newBehavior;
                        if (!Enum.TryParse(behaviorValue, out newBehavior))
                        {
                            throw ExceptionHelper.Argument("Invalid value for argument 'cachingBehavior' ({0})", behaviorValue);
                        }

                        // Uses the same selection as GetSettings. Embedded and external tables are
                        // skipped, and only leaf producers in the table's active tree are
                        // considered.
                        foreach (DataTable table in this.Model.Tables)
                        {
                            bool embedded = table.EmbedAllSourceData();
                            bool external = table.IsExternal;

                            if (embedded || external)
                            {
                                continue;
                            }

                            HashSet<DataColumnProducer> treeProducers = table.Producer.AllProducersInTree;
                            // Reference equality is used, so membership means the same producer
                            // instance and not an equal one.
                            var notInTreeProducersSet = new HashSet<DataColumnProducer>(table.AllProducersExcludingFrozenChildren,
                                ReferenceEqualityComparer<DataColumnProducer>.Default);

                            foreach (DataColumnProducer leafProducer in table.Producers.Where(p => p.IsLeafProducer && treeProducers.Contains(p)))
                            {
                                var cacheableProducer = leafProducer as ICacheableSourceDataProducer;

                                // A producer receives the batch value only if it is cacheable, not
                                // in a frozen subtree and able to take that behavior. All others
                                // keep whatever value they had before, pending or current.
                                if (cacheableProducer != null
                                    && notInTreeProducersSet.Contains(leafProducer)
                                    && cacheableProducer.CanSetCachingBehavior(newBehavior))
                                {
                                    this.settings[cacheableProducer] = newBehavior;
                                }
                            }
                        }

                        // The refresh is sent with clearBatchChange false.
                        var script = new StringBuilder();
                        script.AppendFormat(
                            "Elteno.Controls.DataAccessSettingsControl.updateNeedsSourceAccess('{0}', {1});",
                            Id,
                            GetSettings(Model, false).ToJson());
                        Update(script.ToString());
                    }

                    break;

                case "Commit":
                    {
                        CommitChanges();

                        // The handler is copied into a local first so it cannot become null
                        // between the check and the call.
                        var handler = this.CachingBehaviorChanged;
                        if (handler != null)
                        {
                            handler(this, EventArgs.Empty);
                        }

                        break;
                    }

                case "Rollback":
                    {
                        RollbackChanges();
                        break;
                    }

                case "ToggleCompactMode":
                    {
                        // The handler hears about the new state before the client is re-rendered
                        // with it.
                        isCompact = !isCompact;
                        this.compactModeChangedHandler(isCompact);
                        var script = new StringBuilder();
                        script.AppendFormat(
                                "Elteno.Controls.DataAccessSettingsControl.updateNeedsSourceAccess('{0}', {1});",
                                Id,
                                GetSettings(this.Model, false).ToJson());
                        Update(script.ToString());
                    }

                    break;

                // Unrecognized methods go to the base web view.
                default:
                    base.InvokeModifyImpl(method, args);
                    break;
            }
        }

        /// <summary>
        /// Throws InvalidOperation if the table id is unknown. First throws if no producer has the
        /// id. The cast throws if the match is not cacheable.
        /// </summary>
        private static ICacheableSourceDataProducer FindProducer(DataManager dataManager, Guid tableId, Guid producerId)
        {
            DataTable table;
            if (!dataManager.Tables.TryGetValue(tableId, out table))
            {
                throw ExceptionHelper.InvalidOperation("Missing table with id {0}", tableId);
            }

            return (ICacheableSourceDataProducer)table.Producers.First(producer => producer.DocumentNodeId == producerId);
        }

        protected override string GetContentCore(DataManager snapshotNode)
        {
            // An empty placeholder that the client control fills once the initialization script
            // runs.
            return Localization.FormatInvariant(@"<div id=""{0}"" class=""sf-element-dialog sf-DataAccessSettingsControl""  />", Id);
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataManager snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            // The initial settings are sent with clearBatchChange true, together with the view's
            // current width and height.
            JsonBundle settings = GetSettings(snapshotNode, true);
            settings["width"] = this.Size.Width;
            settings["height"] = this.Size.Height;

            scriptBuilder.AppendFormat(
                "Elteno.Controls.DataAccessSettingsControl.initInPlace('{0}', {1});",
                Id,
                settings.ToJson());
        }

        /// <summary>
        /// Left empty on purpose: the client is refreshed only by the scripts that modify and
        /// resize calls send.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        protected override void OnResize()
        {
            base.OnResize();

            // Only the size is sent; the settings themselves are not rebuilt.
            var settings = new JsonBundle();
            settings["width"] = this.Size.Width;
            settings["height"] = this.Size.Height;

            var script = new StringBuilder();
            script.AppendFormat(
                "Elteno.Controls.DataAccessSettingsControl.handleResize('{0}', {1});",
                Id,
                settings.ToJson());
            this.Update(script.ToString());
        }

        /// <summary>
        /// Folds behaviors so the result is the least cached one seen, ranked Embedded, then
        /// Cached, then Linked. Once the result is Linked it stays Linked. For example, starting
        /// from Embedded, folding Cached gives Cached, then Embedded keeps Cached, then Linked
        /// gives Linked.
        /// </summary>
        private static DataCachingBehavior UpdateAggregatedDataCachingBehavior(DataCachingBehavior currentAggregatedBehavior, DataCachingBehavior newBehavior)
        {
            if (currentAggregatedBehavior == DataCachingBehavior.Embedded)
            {
                return newBehavior;
            }
            else if (currentAggregatedBehavior == DataCachingBehavior.Cached)
            {
                if (newBehavior != DataCachingBehavior.Embedded)
                {
                    return newBehavior;
                }

                return currentAggregatedBehavior;
            }
            else
            {
                return DataCachingBehavior.Linked;
            }
        }

        /// <summary>
        /// Returns a bundle with a per-table list of sources, the aggregated behavior, optional
        /// batch options and the compact flags. Pending choices take priority over the producers'
        /// current behaviors.
        /// </summary>
        private JsonBundle GetSettings(DataManager dataManager, bool clearBatchChange)
        {
            var bundle = new JsonBundle();

            // Starts at the most cached value, so a document with no cacheable sources reports
            // Embedded.
            DataCachingBehavior aggregatedCaching = DataCachingBehavior.Embedded;
            var tables = new List<JsonBundle>();

            // These flags gather the union of behaviors that any reported cacheable producer
            // allows. That union becomes the batch options.
            var atLeastOneLinked = false;
            var atLeastOneCached = false;
            var atLeastOneEmbedded = false;

            foreach (DataTable table in dataManager.Tables)
            {
                bool embedded = table.EmbedAllSourceData();
                bool external = table.IsExternal;

                var sources = new List<JsonBundle>();

                if (external)
                {
                    // Any external table forces the result to Linked. The fold never moves it away
                    // from Linked.
                    aggregatedCaching = DataCachingBehavior.Linked;
                }

                // Embedded and external tables are still listed, but with an empty sources list.
                if (!embedded && !external)
                {
                    // Compute the set of producers in the active tree once for efficiency. Iterating over the tree is a linear
                    // operation with a high constant, so doing it repeatedly is slow.
                    HashSet<DataColumnProducer> treeProducers = table.Producer.AllProducersInTree;
                    // A producer missing from this set is in a frozen subtree and is only labeled.
                    var notInTreeProducersSet = new HashSet<DataColumnProducer>(
                        table.AllProducersExcludingFrozenChildren,
                        ReferenceEqualityComparer<DataColumnProducer>.Default);

                    foreach (DataColumnProducer leafProducer in table.Producers.Where(p => p.IsLeafProducer && treeProducers.Contains(p)))
                    {
                        var producer = leafProducer as ISourceDataProducer;
                        var cacheableProducer = producer as ICacheableSourceDataProducer;
                        var overview = leafProducer.GetDataOverviewDataSourceNode();

                        var sourceInfo = new JsonBundle
                        {
                            { "id", leafProducer.DocumentNodeId },
                            { "displayName", overview.DisplayName },
                        };

                        if (producer != null)
                        {
                            // The load time is added only for producers that implement
                            // ISourceDataProducer.
                            sourceInfo.Add("dataLoadTimeStamp", GetFormattedReloadTime(producer));
                        }

                        if (!notInTreeProducersSet.Contains(leafProducer))
                        {
                            // This column is in a frozen subtree
                            sourceInfo.Add("label", WebControlResources.DataAccessSettings_Frozen);
                        }
                        else if (cacheableProducer != null)
                        {
                            DataCachingBehavior behavior;
                            // A pending choice wins over the value stored on the producer.
                            if (!this.settings.TryGetValue(cacheableProducer, out behavior))
                            {
                                behavior = cacheableProducer.CachingBehavior;
                            }

                            var columnProducer = leafProducer as DataTableDataSourceColumnProducer;
                            // Columns whose producer reads from a source table are left out of the
                            // aggregate. They are still listed with their allowed behaviors.
                            if (columnProducer == null || columnProducer.SourceTable == null)
                            {
                                aggregatedCaching = UpdateAggregatedDataCachingBehavior(aggregatedCaching, behavior);
                            }

                            var allowedCachingBehavior = new List<JsonBundle>();

                            // Checked in this fixed order, so every allowed list comes out as
                            // Linked, Cached, Embedded.
                            foreach (DataCachingBehavior possibleBehavior in new[]
                            {
                                DataCachingBehavior.Linked,
                                DataCachingBehavior.Cached,
                                DataCachingBehavior.Embedded
                            })
                            {
                                if (cacheableProducer.CanSetCachingBehavior(possibleBehavior))
                                {
                                    allowedCachingBehavior.Add(CreateCachingBehaviorBundle(possibleBehavior));

                                    atLeastOneLinked |= possibleBehavior == DataCachingBehavior.Linked;
                                    atLeastOneCached |= possibleBehavior == DataCachingBehavior.Cached;
                                    atLeastOneEmbedded |= possibleBehavior == DataCachingBehavior.Embedded;
                                }
                            }

                            sourceInfo.Add("cachingBehavior", behavior.ToString());
                            sourceInfo.Add("allowedCachingBehavior", allowedCachingBehavior);
                        }
                        else if (leafProducer is DataOnDemandColumnProducer)
                        {
                            sourceInfo.Add("label", WebControlResources.DataAccessSettings_OnDemand);
                            // On-demand data always counts as linked.
                            aggregatedCaching = DataCachingBehavior.Linked;
                        }
                        else
                        {
                            sourceInfo.Add("label", WebControlResources.DataAccess_Calculated);
                        }

                        sources.Add(sourceInfo);
                    }
                }

                var tableInfo = new JsonBundle
                    {
                        { "id", table.Id },
                        { "name", table.Name },
                        { "external", external },
                        { "embedded", embedded },
                        { "sources", sources },
                    };

                tables.Add(tableInfo);
            }

            bundle["tables"] = tables;
            bundle["aggregatedCachingBehavior"] = aggregatedCaching.ToString();

            // batchCachingBehaviors is left out entirely when no cacheable producer allows any
            // behavior.
            if (atLeastOneCached || atLeastOneEmbedded || atLeastOneLinked)
            {
                var allowedCachingBehavior = new List<JsonBundle>();

                if (atLeastOneLinked)
                {
                    allowedCachingBehavior.Add(CreateCachingBehaviorBundle(DataCachingBehavior.Linked));
                }

                if (atLeastOneCached)
                {
                    allowedCachingBehavior.Add(CreateCachingBehaviorBundle(DataCachingBehavior.Cached));
                }

                if (atLeastOneEmbedded)
                {
                    allowedCachingBehavior.Add(CreateCachingBehaviorBundle(DataCachingBehavior.Embedded));
                }

                bundle["batchCachingBehaviors"] = allowedCachingBehavior;
            }

            // Written on every call, so the client always receives the compact flags and the
            // clearBatchChange marker.
            bundle["clearBatchChange"] = clearBatchChange;
            bundle["allowCompactMode"] = allowCompactMode;
            bundle["isCompact"] = isCompact;
            return bundle;
        }

        private static JsonBundle CreateCachingBehaviorBundle(DataCachingBehavior behavior)
        {
            // value holds the enum name that the client sends back; text holds the localized
            // label.
            return new JsonBundle
                {
                    { "value", behavior.ToString() },
                    { "text", GetCachingBehaviorDisplayName(behavior) }
                };
        }

        private static string GetCachingBehaviorDisplayName(DataCachingBehavior behavior)
        {
            switch (behavior)
            {
                case DataCachingBehavior.Linked:
                    return WebControlResources.DataCachingBehaviorInfo_LinkedDisplayName;

                case DataCachingBehavior.Cached:
                    return WebControlResources.DataCachingBehaviorInfo_CachedDisplayName;

                case DataCachingBehavior.Embedded:
                    return WebControlResources.DataCachingBehaviorInfo_EmbeddedDisplayName;

                default:
                    // Only the three named behaviors have display names. Any other value throws.
                    throw new ArgumentOutOfRangeException("behavior", behavior, null);
            }
        }

        /// <summary>
        /// Gets formatted data load time stamp string.
        /// </summary>
        private static string GetFormattedReloadTime(ISourceDataProducer producer)
        {
            // A default DateTime has 0 ticks, which means no load has been recorded. That case
            // reports the unknown text instead of a date. The "g" format gives a short date and
            // short time in the current culture.
            if (producer.DataLoadTimeStamp.Ticks > 0)
            {
                return producer.DataLoadTimeStamp.ToString("g", Localization.CurrentCulture);
            }

            return Elteno.Dxp.Data.Properties.Resources.DataLoadTimestamp_Unknown;
        }
    }
}
