/*
 * Ties a hierarchical clustering of one heat map axis to its on-screen presentation and keeps it
 * as a document node. The hierarchy comes from one of three sources: an external table of node
 * rows, a result captured by Update and stored in undoable properties, or a runtime clustering
 * cached under a hash of its inputs. Runtime properties (hierarchy, cyclic flag, leaf keys, input
 * hash, cache) are rebuilt by shared stateless computers whenever their declared triggers fire.
 * Event handlers create the pruning column, drop manual results when manual mode is switched off,
 * and remap the stored row selection and index map when the root table's rows change. Export
 * methods turn the hierarchy, or its invalid cause, into a data source or a new table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Dendrogram;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents the dendrogram data produced by hierarchical clustering in combination with its presentation.
    /// </summary>
    [Serializable]
    [ApiVersion("3.1.0")]
    [PersistenceVersion(56, 0)]
    public sealed class Dendrogram : DocumentNode
    {
        /// <summary>
        /// Defines all the property names specified by <see cref="Dendrogram"/>.
        /// </summary>
        [ApiVersion("3.1.0")]
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Holds the property name of the <see cref="EmptyValueReplacement"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName EmptyValueReplacement = CreatePropertyName("EmptyValueReplacement");
            /// <summary>
            /// Holds the property name of the <see cref="Normalization"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Normalization = CreatePropertyName("Normalization");
            /// <summary>
            /// Holds the property name of the <see cref="ClusteringSettings"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName ClusteringSettings = CreatePropertyName("ClusteringSettings");
            /// <summary>
            /// Holds the property name of the <see cref="Visible"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Visible = CreatePropertyName("Visible");
            /// <summary>
            /// Holds the property name of the <see cref="Span"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Span = CreatePropertyName("Span");
            /// <summary>
            /// Holds the property name of the <see cref="Dock"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Dock = CreatePropertyName("Dock");
            /// <summary>
            /// Holds the property name of the <see cref="PruningLineColor"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName PruningLineColor = CreatePropertyName("PruningLineColor");
            /// <summary>
            /// Holds the property name of the <see cref="PruningColorA"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName PruningColorA = CreatePropertyName("PruningColorA");
            /// <summary>
            /// Holds the property name of the <see cref="PruningColorB"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName PruningColorB = CreatePropertyName("PruningColorB");
            /// <summary>
            /// Holds the property name of the <see cref="ManualUpdate"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName ManualUpdate = CreatePropertyName("ManualUpdate");
            /// <summary>
            /// Holds the property name of the <see cref="PruningLevel"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName PruningLevel = CreatePropertyName("PruningLevel");
            /// <summary>
            /// Holds the property name of the <see cref="DataTableReference"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");
            /// <summary>
            /// Holds the property name of the <see cref="UseDataTable"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName UseDataTable = CreatePropertyName("UseDataTable");
            /// <summary>
            /// Holds the property name of the <see cref="ShowPruningLine"/> property.
            /// </summary>
            [ApiVersion("3.2.0")]
            public static readonly PropertyName ShowPruningLine = CreatePropertyName("ShowPruningLine");

            /// <summary>
            /// Names the undoable list of leaf keys that Update copies from the heat map axis;
            /// DendrogramDataComputer_ reads it in manual mode.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ManualLeafIdentifiers = CreatePropertyName("ManualLeafIdentifiers");

            /// <summary>
            /// Names the list of column origins captured alongside the manual leaf properties; its
            /// item count follows the leaf property count.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ManualLeafIdentifiersOrigin = CreatePropertyName("ManualLeafIdentifiersOrigin");

            /// <summary>
            /// Names the stored leaf column properties, reduced to Name, DataType and ContentType
            /// by CreateManualLeafProperties.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ManualLeafProperties = CreatePropertyName("ManualLeafProperties");

            /// <summary>
            /// Names the log scale flag, which is only reachable through the internal LogScale
            /// property.
            /// </summary>
            internal static readonly PropertyName LogScale = CreatePropertyName("LogScale");

            /// <summary>
            /// Names the runtime hierarchy property; it also feeds the pruning invariant keeper
            /// trigger, so a new hierarchy reruns UpdatePruning.
            /// </summary>
            internal static readonly PropertyName DendrogramData = CreatePropertyName("DendrogramData");

            /// <summary>
            /// Names the clustering result stored by Update; listed in DendrogramDataTrigger so
            /// setting it recomputes the hierarchy.
            /// </summary>
            internal static readonly PropertyName ManualHierarchicalClusteringOutput = CreatePropertyName("ManualHierarchicalClusteringOutput");

            /// <summary>
            /// Names the runtime list of leaf keys read from the current valid hierarchy.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName LeafIdentifiers = CreatePropertyName("LeafIdentifiers");

            /// <summary>
            /// Declared for leaf properties, but no property in this class is created under this
            /// name.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName LeafProperties = CreatePropertyName("LeafProperties");

            /// <summary>
            /// Names the runtime flag that says whether clustering depends on its own output, which
            /// blocks Update and runtime clustering.
            /// </summary>
            internal static readonly PropertyName IsCyclic = CreatePropertyName("IsCyclic");

            /// <summary>
            /// Names the snapshot of clustering settings, empty value replacement and normalization
            /// taken at the last Update.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ManualUpdateState = CreatePropertyName("ManualUpdateState");
        }

        /// <summary>
        /// Names that are used only inside this class, for persisted keys, triggers and runtime
        /// properties that are not part of the public property set.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Key under which the fixed, read-only orientation is persisted; orientation cannot
            /// change after construction.
            /// </summary>
            public static readonly PropertyName Orientation = CreatePropertyName("Orientation");

            /// <summary>
            /// Key of the cross reference to the heat map root table captured by Update; a mutable
            /// trigger on it drives UpdateDendrogramDataNeeded.
            /// </summary>
            public static readonly PropertyName RootDataTableReference = CreatePropertyName("RootDataTableReference");

            /// <summary>
            /// Key of the root row selection; only non-persistence serialization writes it under
            /// this name, persistence writes an embedded index set instead.
            /// </summary>
            public static readonly PropertyName RootRowSelection = CreatePropertyName("RootRowSelection");

            /// <summary>
            /// Key of the read-only legend item, whose description text is used in exports.
            /// </summary>
            public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");

            /// <summary>
            /// Key of the stored index map from root rows to plot rows; changing it triggers a
            /// recomputation of the hierarchy.
            /// </summary>
            public static readonly PropertyName ManualRootToRowIndexMap = CreatePropertyName("ManualRootToRowIndexMap");

            /// <summary>
            /// Key of the read-only pruning object that owns the prune column and the cyclic check.
            /// </summary>
            public static readonly PropertyName Pruning = CreatePropertyName("Pruning");

            /// <summary>
            /// Name registered for the invariant keeper that calls UpdatePruning.
            /// </summary>
            public static readonly PropertyName PruningInvariantKeeper = CreatePropertyName("PruningInvariantKeeper");

            /// <summary>
            /// Key of the runtime hash of the current clustering inputs.
            /// </summary>
            public static readonly PropertyName HashValue = CreatePropertyName("HashValue");

            /// <summary>
            /// Key of the input hash copied at the last Update, compared with the runtime hash by
            /// NeedsRefresh.
            /// </summary>
            public static readonly PropertyName ManualHashValue = CreatePropertyName("ManualHashValue");

            /// <summary>
            /// Key of the runtime cache of clustering outputs indexed by input hash.
            /// </summary>
            public static readonly PropertyName Cache = CreatePropertyName("Cache");

            /// <summary>
            /// Key of the flag saying whether the stored index map still matches the root table
            /// rows.
            /// </summary>
            public static readonly PropertyName ResolvedIndexMap = CreatePropertyName("ResolvedIndexMap");
        }

        #region declared properties and runtime properties

        /// <summary>
        /// Distance measure, linkage method and ordering weight; the public setter refuses
        /// UnsignedCorrelation.
        /// </summary>
        private readonly UndoableProperty<HierarchicalClusteringSettings> clusteringSettings;
        /// <summary>
        /// Clustering output stored by Update; null while manual mode has no result, which makes
        /// DendrogramIsComputed false.
        /// </summary>
        private readonly UndoableProperty<HierarchicalClusteringQueueOutput> manualHierarchicalClusteringOutput;
        /// <summary>
        /// Set by Update and cleared by UpdateDendrogramDataNeeded when rows can no longer be
        /// followed; while false, manual mode reports that no rows are associated.
        /// </summary>
        private readonly UndoableProperty<bool> resolvedIndexMap;

        /// <summary>
        /// The map is wrapped in ImmutableRowIndexMap so it can live in an undoable property;
        /// ManualRootToRowIndexMap unwraps and rewraps it.
        /// </summary>
        private readonly UndoableProperty<ImmutableRowIndexMap> manualRootToRowIndexMap;

        [NonSerialized]
        private readonly RuntimeProperty<ImmutableObjectCache<HashValue, HierarchicalClusteringQueueOutput>> cache;

        [NonSerialized]
        private readonly RuntimeProperty<PotentiallyInvalidDendrogramHierarchy> dendrogramData;

        [NonSerialized]
        private readonly RuntimeProperty<ImmutableList<CategoryKey>> leafIdentifiers;

        [NonSerialized]
        private readonly RuntimeProperty<HashValue> runtimeInputKey;

        /// <summary>
        /// Copy of runtimeInputKey taken at the end of Update; set to null when row changes make
        /// the stored result unusable, which forces NeedsRefresh.
        /// </summary>
        private readonly UndoableProperty<HashValue> manualInputKey;
        private readonly UndoableProperty<bool> visible;
        private readonly UndoableProperty<float> span;
        private readonly UndoableProperty<ScaleDock> dock;
        /// <summary>
        /// Manual mode is on by default: clustering runs only when Update is called.
        /// </summary>
        private readonly UndoableProperty<bool> manualUpdate;
        /// <summary>
        /// Root table of the heat map at the last Update; DendrogramDataComputer_ compares it with
        /// the heat map's current table to detect stale results.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataTable> rootDataTable;
        /// <summary>
        /// Rows of the root table that were in the plot at the last Update, remapped when the table
        /// reports a row selection update.
        /// </summary>
        private readonly UndoableProperty<RowSelection> rootRowSelection;
        private readonly UndoableProperty<Color> pruningLineColor;
        private readonly UndoableProperty<Color> pruningColorA;
        private readonly UndoableProperty<Color> pruningColorB;
        private readonly UndoableProperty<bool> logScale;
        private readonly UndoableProperty<bool> showPruningLine;
        private readonly UndoableProperty<int> pruningLevel;
        /// <summary>
        /// Read-only pruning helper shared by UpdatePruning, CreatePruneColumn and IsCyclicCompute.
        /// </summary>
        private readonly DendrogramPruning pruning;
        /// <summary>
        /// Fixed orientation: Horizontal clusters heat map columns and uses column leaves and maps,
        /// Vertical clusters rows.
        /// </summary>
        private readonly Orientation orientation;
        private readonly UndoableProperty<ImmutableList<CategoryKey>> manualLeafIdentifiers;
        private readonly UndoableProperty<ImmutableDataColumnPropertiesCollection> manualLeafProperties;
        /// <summary>
        /// Origins paired with the manual leaf properties, one per property.
        /// </summary>
        private readonly UndoableProperty<ImmutableList<ColumnOrigin>> manualLeafIdentifiersOrigin;
        private readonly UndoableProperty<HeatMapEmptyValueReplacement> emptyValueReplacement;
        private readonly UndoableProperty<HeatMapNormalization> normalization;
        /// <summary>
        /// Settings snapshot taken by Update, reset to null when leaving manual mode or when Update
        /// finds no valid heat map.
        /// </summary>
        private readonly UndoableProperty<ManualUpdateState> manualUpdateState;
        private readonly DendrogramLegendItem legendItem;
        private readonly UndoableCrossReferenceProperty<DataTable> dataTableReference;
        private readonly UndoableProperty<bool> useDataTable;

        [NonSerialized]
        private readonly RuntimeProperty<bool> isCyclic;

        #endregion

        /// <summary>
        /// Creates a hidden dendrogram in manual mode with Euclidean distance, UPGMA and average
        /// value ordering, pruning level 0 and empty values replaced by 0; runtime properties are
        /// created last, as in the deserializing constructor.
        /// </summary>
        internal Dendrogram(Orientation orientation, Color pruningLineColor, Color pruningColorA, Color pruningColorB)
        {
            this.orientation = orientation;

            CreateProperty(PropertyNames.ClusteringSettings, out clusteringSettings, new HierarchicalClusteringSettings(HierarchicalClusteringSimilarityDistanceMeasure.Euclidean, HierarchicalClusteringMethod.UPGMA, HierarchicalClusteringOrderingWeight.AverageValue));
            CreateProperty(PropertyNames.Visible, out visible, false);
            CreateProperty(PropertyNames.Span, out span, -1.0F);
            CreateProperty(PropertyNames.Dock, out dock, ScaleDock.Near);
            CreateProperty(PropertyNames.PruningLineColor, out this.pruningLineColor, pruningLineColor);
            CreateProperty(PropertyNames.PruningColorA, out this.pruningColorA, pruningColorA);
            CreateProperty(PropertyNames.PruningColorB, out this.pruningColorB, pruningColorB);
            CreateProperty(PropertyNames.ManualHierarchicalClusteringOutput, out manualHierarchicalClusteringOutput, null as HierarchicalClusteringQueueOutput);
            CreateProperty(PrivatePropertyNames.ManualRootToRowIndexMap, out manualRootToRowIndexMap, ImmutableRowIndexMap.Wrap(null));
            CreateProperty(PropertyNames.DataTableReference, out dataTableReference, null as DataTable);
            CreateProperty(PropertyNames.UseDataTable, out useDataTable, false);
            CreateProperty(PropertyNames.ManualUpdate, out manualUpdate, true);
            CreateProperty(PropertyNames.LogScale, out logScale, false);
            CreateProperty(PropertyNames.ShowPruningLine, out showPruningLine, true);
            CreateProperty(PropertyNames.PruningLevel, out pruningLevel, 0);
            CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new DendrogramLegendItem(true), out legendItem);
            // The pruning helper gets this node and its id so it can create and update the prune
            // column for this dendrogram.
            CreateReadOnlyProperty(PrivatePropertyNames.Pruning, new DendrogramPruning(this.DocumentNodeId, this), out pruning);
            CreateProperty(PrivatePropertyNames.ResolvedIndexMap, out resolvedIndexMap, true);

            // By default every empty value is replaced by the constant 0 before clustering.
            CreateProperty(PropertyNames.EmptyValueReplacement, out emptyValueReplacement, HeatMapEmptyValueReplacement.CreateConstantEmptyValueReplacement(0));
            // Null normalization means the data is not normalized and the all-numeric check is
            // skipped.
            CreateProperty(PropertyNames.Normalization, out normalization, null as HeatMapNormalization);
            CreateProperty(PropertyNames.ManualLeafIdentifiers, out manualLeafIdentifiers, ImmutableList<CategoryKey>.Empty);
            CreateProperty(PropertyNames.ManualLeafProperties, out manualLeafProperties, new ImmutableDataColumnPropertiesCollection(Array.Empty<UnboundPropertyContainer>()));
            CreateProperty(PropertyNames.ManualUpdateState, out manualUpdateState, null as ManualUpdateState);

            CreateProperty(PrivatePropertyNames.RootDataTableReference, out rootDataTable, null as DataTable);
            CreateProperty(PrivatePropertyNames.RootRowSelection, out rootRowSelection, null as RowSelection);

            CreateProperty(PrivatePropertyNames.ManualHashValue, out manualInputKey, null as HashValue);

            CreateProperty(PropertyNames.ManualLeafIdentifiersOrigin, out manualLeafIdentifiersOrigin, ImmutableList<ColumnOrigin>.Empty);

            // Both constructors end with this call so the same five runtime properties exist
            // whichever way the node was made.
            InitRuntimeProperties(out dendrogramData, out isCyclic, out leafIdentifiers, out runtimeInputKey, out cache);
        }

        //deserializing/copying constructor
        private Dendrogram(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads back every property that GetObjectData writes; the origin list and the row
            // selection are handled separately below because they depend on the kind of
            // serialization.
            DeserializeProperty(info, context, PropertyNames.ClusteringSettings, out clusteringSettings);

            DeserializeProperty(info, context, PropertyNames.Visible, out visible);
            DeserializeProperty(info, context, PropertyNames.Span, out span);
            DeserializeProperty(info, context, PropertyNames.Dock, out dock);
            DeserializeProperty(info, context, PropertyNames.PruningLineColor, out pruningLineColor);
            DeserializeProperty(info, context, PropertyNames.PruningColorA, out pruningColorA);
            DeserializeProperty(info, context, PropertyNames.PruningColorB, out pruningColorB);
            DeserializeProperty(info, context, PropertyNames.ManualHierarchicalClusteringOutput, out manualHierarchicalClusteringOutput);
            DeserializeProperty(info, context, PrivatePropertyNames.ManualRootToRowIndexMap, out manualRootToRowIndexMap);
            DeserializeProperty(info, context, PropertyNames.DataTableReference, out dataTableReference);
            DeserializeProperty(info, context, PropertyNames.UseDataTable, out useDataTable);
            DeserializeProperty(info, context, PropertyNames.ManualUpdate, out manualUpdate);
            DeserializeProperty(info, context, PropertyNames.LogScale, out logScale);
            DeserializeProperty(info, context, PropertyNames.ShowPruningLine, out showPruningLine);
            DeserializeProperty(info, context, PropertyNames.PruningLevel, out pruningLevel);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Orientation, out orientation);
            DeserializeProperty(info, context, PrivatePropertyNames.RootDataTableReference, out rootDataTable);
            DeserializeProperty(info, context, PropertyNames.ManualLeafIdentifiers, out manualLeafIdentifiers);
            DeserializeProperty(info, context, PropertyNames.ManualLeafProperties, out manualLeafProperties);
            DeserializeProperty(info, context, PropertyNames.ManualUpdateState, out manualUpdateState);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Pruning, out pruning);

            DeserializeProperty(info, context, PropertyNames.EmptyValueReplacement, out emptyValueReplacement);
            DeserializeProperty(info, context, PropertyNames.Normalization, out normalization);
            DeserializeProperty(info, context, PrivatePropertyNames.ManualHashValue, out manualInputKey);
            DeserializeProperty(info, context, PrivatePropertyNames.ResolvedIndexMap, out resolvedIndexMap);

            // Persistence does not store origins, so they are rebuilt: in manual mode one
            // source-column origin with a new GUID name is created per stored leaf property,
            // keeping both lists the same length; outside manual mode the list is empty.
            if (StreamingContextExtensions.IsPersistenceSerialization(context))
            {
                var manualLeafIdentifiersOrigin_ = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
                if (manualUpdate.Value)
                {
                    foreach (var _ in manualLeafProperties.Value.DataColumnPropertiesCollection)
                    {
                        manualLeafIdentifiersOrigin_.Add(ColumnOrigin.SourceColumn(Guid.NewGuid().ToString(), string.Empty, DataOrigin.Persistence));
                    }
                }

                CreateProperty(PropertyNames.ManualLeafIdentifiersOrigin, out manualLeafIdentifiersOrigin, manualLeafIdentifiersOrigin_.Build());
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.ManualLeafIdentifiersOrigin, out manualLeafIdentifiersOrigin);
            }

            // Documents persisted before version 56.0 get a compatibility item;
            // ResolveCompatibility then rebuilds the manual leaf properties so only Name, DataType
            // and ContentType remain.
            if (GetPersistedVersion(info, context, typeof(Dendrogram)).IsLessThan(56, 0))
            {
                AddCompatibilityItem(context, "PreIsLeafKeyRemoval", true);
            }

            // Copies carry the selection object directly; persisted documents carry it as a binary
            // index set in an embedded resource.
            if (!StreamingContextExtensions.IsPersistenceSerialization(context))
            {
                DeserializeProperty(info, context, PrivatePropertyNames.RootRowSelection, out rootRowSelection);
            }
            else
            {
                // The property is created empty first so it exists before the post-deserialization
                // callback assigns the restored selection.
                CreateProperty(PrivatePropertyNames.RootRowSelection, out rootRowSelection, null as RowSelection);
                var embeddedResource = ((EmbeddedResource)info.GetValue("EmbeddedIndexSet", typeof(EmbeddedResource)));
                // A null resource means no selection was saved, because GetObjectData writes null
                // when RootRowSelection is null.
                if (embeddedResource != null)
                    DeserializationContext.AddPostDeserializationCallback(context, () =>
                    {
                        // Reads the index set with UTF-8 encoding, matching the BinaryWriter used
                        // when saving.
                        using (var binaryReader = new BinaryReader(embeddedResource.OpenRead(), Encoding.UTF8))
                        {
                            var indexSet = IndexSet.Read(binaryReader);
                            RootRowSelection = new RowSelection(indexSet);
                        }
                    });
            }

            InitRuntimeProperties(out dendrogramData, out isCyclic, out leafIdentifiers, out runtimeInputKey, out cache);
        }

        /// <summary>
        /// Reacts to the marker added for old documents by normalizing the stored leaf properties
        /// before the base class resolves its own items.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            if (compatibilityItems.Get(this, "PreIsLeafKeyRemoval") != null)
            {
                manualLeafProperties.Value = CreateManualLeafProperties(ManualLeafProperties);
            }

            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
        }

        /// <summary>
        /// Writes the same properties the deserializing constructor reads; origins and the row
        /// selection are written directly only when the context is not persistence.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, clusteringSettings);
            SerializeProperty(info, context, manualHierarchicalClusteringOutput);
            SerializeProperty(info, context, manualRootToRowIndexMap);
            SerializeProperty(info, context, visible);
            SerializeProperty(info, context, span);
            SerializeProperty(info, context, dock);
            SerializeProperty(info, context, pruningLineColor);
            SerializeProperty(info, context, pruningColorA);
            SerializeProperty(info, context, pruningColorB);
            SerializeProperty(info, context, dataTableReference);
            SerializeProperty(info, context, useDataTable);
            SerializeProperty(info, context, manualUpdate);
            SerializeProperty(info, context, logScale);
            SerializeProperty(info, context, showPruningLine);
            SerializeProperty(info, context, pruningLevel);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
            SerializeProperty(info, context, manualLeafIdentifiers);
            SerializeProperty(info, context, manualLeafProperties);
            SerializeProperty(info, context, manualInputKey);
            SerializeProperty(info, context, manualUpdateState);
            SerializeProperty(info, context, rootDataTable);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Orientation, orientation);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Pruning, pruning);
            SerializeProperty(info, context, emptyValueReplacement);
            SerializeProperty(info, context, normalization);
            SerializeProperty(info, context, resolvedIndexMap);

            if (!StreamingContextExtensions.IsPersistenceSerialization(context))
            {
                SerializeProperty(info, context, manualLeafIdentifiersOrigin);
                SerializeProperty(info, context, rootRowSelection);
                return;
            }

            // For persistence the selection is saved as an index set resource named after the node
            // id; the writer delegate reads RootRowSelection when it is invoked.
            EmbeddedResource embeddedResource = null;
            if (RootRowSelection != null)
            {
                Action<Stream> writeIndexSet = binaryStream =>
                {
                    var indexSet = RootRowSelection.AsIndexSet();
                    var binaryWriter = new BinaryWriter(binaryStream, Encoding.UTF8);
                    indexSet.Write(binaryWriter);
                    binaryWriter.Flush();
                };
                embeddedResource = new EmbeddedResource("embeddedIndexSet", writeIndexSet, DocumentNodeId.ToString());
            }

            // Always adds the key, with null when there is no selection, so the reader can call
            // GetValue without a missing-key case.
            info.AddValue("EmbeddedIndexSet", embeddedResource, typeof(EmbeddedResource));
        }

        /// <summary>
        /// Wires the internal events: root table row updates, manual mode changes, external table
        /// changes and the pruning invariant.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // The mutable trigger follows whichever table RootDataTableReference points to, and
            // fires on that table's row selection updates.
            var rootDataTableTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(this, PrivatePropertyNames.RootDataTableReference, UpdateDendrogramDataNeededTriggerDeclarer);
            eventManager.AddEventHandler(default(InternalEventExecutionMode), UpdateDendrogramDataNeeded, rootDataTableTrigger);
            // Leaving manual mode discards the stored clustering result in ManualUpdateChanged.
            eventManager.AddEventHandler(default(InternalEventExecutionMode), ManualUpdateChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.ManualUpdate));
            // Setting an external table or enabling UseDataTable creates the prune column if one
            // is needed.
            eventManager.AddEventHandler(default(InternalEventExecutionMode), CreatePruneColumnIfNeeded, Trigger.CreatePropertyTrigger(this, PropertyNames.DataTableReference, PropertyNames.UseDataTable));

            // A new hierarchy or pruning level makes the invariant keeper rerun UpdatePruning, so
            // the prune column follows the tree.
            var pruningTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.DendrogramData, PropertyNames.PruningLevel);
            eventManager.AddInvariantKeeper(UpdatePruning, PrivatePropertyNames.PruningInvariantKeeper, pruningTrigger);
        }

        /// <summary>
        /// Supplies an ImportContext bound to this node; other services come from the base class.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            if (serviceType == typeof(ImportContext))
            {
                return new ImportContext(this);
            }

            return base.GetService(serviceType);
        }


        /// <summary>
        /// Gets or sets the <see cref="Elteno.Dxp.Application.Visuals.HeatMapEmptyValueReplacement"/> used by the clustering.
        /// </summary>
        [ApiVersion("3.1.0")]
        public HeatMapEmptyValueReplacement EmptyValueReplacement
        {
            get { return emptyValueReplacement.Value; }
            set
            {
                // Null is rejected here, unlike Normalization, because the data source always
                // needs a replacement rule.
                Robustness.ValidateArgumentNotNull(nameof(HeatMapEmptyValueReplacement), value);
                emptyValueReplacement.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Elteno.Dxp.Application.Visuals.HeatMapNormalization"/> used by the clustering.
        /// </summary>
        [ApiVersion("3.1.0")]
        public HeatMapNormalization Normalization
        {
            get { return normalization.Value; }
            set { normalization.Value = value; }
        }

        /// <summary>
        /// Gets or sets the clustering settings used by the clustering.
        /// </summary>
        [ApiVersion("3.1.0")]
        public HierarchicalClusteringSettings ClusteringSettings
        {
            get { return clusteringSettings.Value; }
            set
            {
                // UnsignedCorrelation is refused before storing, so this setter never places that
                // measure in the property.
                if (!ValidateClusteringSettingsNoUnsignedCorrelation(value))
                {
                    throw ExceptionHelper.InvalidOperation("UnsignedCorrelation is not a valid setting", Array.Empty<object>());
                }
                clusteringSettings.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool Visible
        {
            get { return visible.Value; }
            set { visible.Value = value; }
        }

        /// <summary>
        /// Gets or sets the color of the pruning line.
        /// </summary>
        [ApiVersion("3.1.0")]
        public Color PruningLineColor
        {
            get { return pruningLineColor.Value; }
            set { pruningLineColor.Value = value; }
        }

        /// <summary>
        /// Gets or sets the color of colored nodes in the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public Color PruningColorA
        {
            get { return pruningColorA.Value; }
            set { pruningColorA.Value = value; }
        }

        /// <summary>
        /// Gets or sets the color of colored nodes in the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public Color PruningColorB
        {
            get { return pruningColorB.Value; }
            set { pruningColorB.Value = value; }
        }

        /// <summary>
        /// Gets or sets the span of the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public float Span
        {
            get { return span.Value; }
            set { span.Value = value; }
        }

        /// <summary>
        /// Gets or sets the dock direction of the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public ScaleDock Dock
        {
            get { return dock.Value; }
            set { dock.Value = value; }
        }

        /// <summary>
        /// Gets or sets the manual update state of the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool ManualUpdate
        {
            get { return manualUpdate.Value; }
            set { manualUpdate.Value = value; }
        }

        /// <summary>
        /// Gets or sets the pruning level of the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public int PruningLevel
        {
            get { return pruningLevel.Value; }
            set { pruningLevel.Value = value; }
        }

        /// <summary>
        /// Gets the <see cref="DendrogramLegendItem"/> for the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public DendrogramLegendItem LegendItem => legendItem;

        /// <summary>
        /// Gets or sets the <see cref="Elteno.Dxp.Data.DataTable"/> used as the data source of the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public DataTable DataTableReference
        {
            get { return dataTableReference.Value; }
            set { dataTableReference.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether the external <see cref="Elteno.Dxp.Data.DataTable"/> referenced by the <see cref="DataTableReference"/> property should be used as the data source of the dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool UseDataTable
        {
            get { return useDataTable.Value; }
            set { useDataTable.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether to draw a pruning line in the dendrogram.
        /// </summary>
        [ApiVersion("3.2.0")]
        public bool ShowPruningLine { get { return showPruningLine.Value; } set { showPruningLine.Value = value; } }

        #region internals

        /// <summary>
        /// Hidden dendrograms never need refresh; external tables defer to their own refresh state;
        /// runtime and cyclic cases refresh themselves. Otherwise it compares input hashes: after
        /// Update both keys match and the result is false; if a data value changes, the runtime
        /// hash changes and it becomes true; with no stored key it is true whenever a runtime hash
        /// exists.
        /// </summary>
        internal bool NeedsRefresh
        {
            get
            {
                if (Visible == false)
                {
                    return false;
                }

                if (UseDataTable == true)
                {
                    return DataTableReference != null && DataTableReference.IsRefreshableByNeed && DataTableReference.NeedsRefresh;
                }

                if ((ManualUpdate == false) || (IsCyclic == true))
                {
                    return false;
                }

                if (manualInputKey.Value == null)
                {
                    return runtimeInputKey.Value != null;
                }
                else
                {
                    return !manualInputKey.Value.Equals(runtimeInputKey.Value);
                }
            }
        }


        internal DendrogramPruning Pruning => pruning;


        [DoNotUseOutsideAssembly]
        internal IList<CategoryKey> LeafIdentifiers => leafIdentifiers.Value;


        internal bool IsCyclic => isCyclic.Value;

        /// <summary>
        /// Returns the runtime hierarchy or its invalid cause; callers check IsValid before using
        /// ValidHierarchy. HasErrors is read and discarded before the value is returned.
        /// </summary>
        internal PotentiallyInvalidDendrogramHierarchy DendrogramData
        {
            get
            {
                {
                    PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();

                    if (plotDataModel != null)
                    {
                        var _ = plotDataModel.HasErrors;
                    }
                    return dendrogramData.Value;
                }
            }
        }


        /// <summary>
        /// In runtime mode the hierarchy is computed on demand, so it counts as computed; in manual
        /// mode only once Update has stored an output.
        /// </summary>
        internal bool DendrogramIsComputed => ManualUpdate == false || manualHierarchicalClusteringOutput.Value != null;


        internal Orientation Orientation => orientation;


        internal bool LogScale
        {
            get { return logScale.Value; }
            set { logScale.Value = value; }
        }


        [DoNotUseOutsideAssembly]
        internal ManualUpdateState ManualUpdateState { get => manualUpdateState.Value; private set => manualUpdateState.Value = value; }

        [DoNotUseOutsideAssembly]
        internal DataTable RootDataTableReference { get => rootDataTable.Value; private set => rootDataTable.Value = value; }

        /// <summary>
        /// Leaf keys captured by Update, in the heat map's leaf order; the setter copies the given
        /// list into an immutable list.
        /// </summary>
        internal IList<CategoryKey> ManualLeafIdentifiers
        {
            get
            {
                return manualLeafIdentifiers.Value;
            }

            private set
            {
                manualLeafIdentifiers.Value = new ImmutableList<CategoryKey>(value);
            }
        }

        /// <summary>
        /// Builds a new DataColumnProperties from each stored container and returns a new list, so
        /// callers do not receive the stored collection itself.
        /// </summary>
        internal IList<DataColumnProperties> ManualLeafProperties
        {
            get
            {
                var value = new List<DataColumnProperties>();

                foreach (var columnProperties in manualLeafProperties.Value.DataColumnPropertiesCollection)
                {
                    value.Add(new DataColumnProperties(columnProperties));
                }

                return new List<DataColumnProperties>(value);
            }

            private set
            {
                manualLeafProperties.Value = CreateManualLeafProperties(value);
            }
        }

        /// <summary>
        /// Keeps only Name, DataType and ContentType of each column; for example a column with many
        /// properties becomes a container with those three. An empty list gives an empty
        /// collection.
        /// </summary>
        private static ImmutableDataColumnPropertiesCollection CreateManualLeafProperties(IList<DataColumnProperties> value)
        {
            List<UnboundPropertyContainer> propertyContainers = new List<UnboundPropertyContainer>();
            foreach (var columnProperties in value)
            {
                UnboundPropertyContainer container = new UnboundPropertyContainer();
                container.SetProperty("Name", columnProperties.Name);
                container.SetProperty("DataType", columnProperties.DataType);
                container.SetProperty("ContentType", columnProperties.GetProperty("ContentType"));
                propertyContainers.Add(container);
            }
            return new ImmutableDataColumnPropertiesCollection(propertyContainers);
        }

        private ImmutableObjectCache<HashValue, HierarchicalClusteringQueueOutput> Cache => cache.Value;

        private HierarchicalClusteringQueueOutput ManualHierarchicalClusteringOutput
        {
            get { return manualHierarchicalClusteringOutput.Value; }
            set { manualHierarchicalClusteringOutput.Value = value; }
        }

        /// <summary>
        /// Unwraps the stored map; the setter wraps any value, including null as used when Update
        /// clears its state.
        /// </summary>
        private IRowIndexMap ManualRootToRowIndexMap
        {
            get { return manualRootToRowIndexMap.Value.RowIndexMap; }
            set { manualRootToRowIndexMap.Value = ImmutableRowIndexMap.Wrap(value); }
        }

        private RowSelection RootRowSelection
        {
            get { return rootRowSelection.Value; }
            set { rootRowSelection.Value = value; }
        }

        private bool ResolvedIndexMap => resolvedIndexMap.Value;

        #region update

        /// <summary>
        /// The computers and declarers are kept in static fields so one delegate instance serves
        /// every node; each receives the node as its argument and keeps no state of its own.
        /// </summary>
        private static readonly StatelessPropertyComputer<ImmutableObjectCache<HashValue, HierarchicalClusteringQueueOutput>> CacheComputer = CacheComputer_;

        private static readonly StatelessDependencyDeclarer CacheTrigger = CacheTrigger_;

        private static readonly StatelessDependencyDeclarer DendrogramDataTriggerDeclarer = DendrogramDataTrigger;

        private static readonly StatelessPropertyComputer<PotentiallyInvalidDendrogramHierarchy> DendrogramDataComputer = DendrogramDataComputer_;

        private static readonly StatelessPropertyComputer<HashValue> InputHashValueComputer = InputHashValueComputer_;

        private static readonly StatelessDependencyDeclarer InputHashValueTriggerDeclarer = InputHashValueTrigger;

        private static readonly StatelessDependencyDeclarer IsCyclicTrigger = IsCyclicTrigger_;

        private static readonly ReferenceTriggerDeclarer<DataTable> UpdateDendrogramDataNeededTriggerDeclarer = UpdateDendrogramDataNeededTrigger;

        private static readonly StatelessDependencyDeclarer LeafIdentifiersTrigger = LeafIdentifiersTrigger_;

        /// <summary>
        /// Update the current dendrogram.
        /// </summary>
        [ApiVersion("3.1.0")]
        public void Update()
        {
            if (IsCyclic)
            {
                throw ExceptionHelper.InvalidOperation("Clustering is not possible when a column calculated from the clustering itself is used on an axis, as cell values, or if any clusters have been filtered out.", Array.Empty<object>());
            }

            var heatMap = Context.GetService<HeatMap>();

            Transactions.ExecuteTransaction((Executor)(() =>
            {
                // A valid heat map source is needed to capture anything; otherwise every captured
                // value is cleared in the else branch.
                if (heatMap != null && heatMap.IsValidPlotDataSource)
                {
                    RootDataTableReference = heatMap.RootDataTable;
                    RootRowSelection = heatMap.RootRowSelection;

                    // Horizontal dendrograms capture column leaves, properties and origins;
                    // vertical ones capture row leaves.
                    if (orientation.Equals(Orientation.Horizontal))
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressColumnIds);
                        ManualLeafIdentifiers = heatMap.ColumnLeafIdentifiers;
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressColumnIds + " " + Resources.DendrogramClusteringProgressDone);
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressColumnProperties);
                        ManualLeafProperties = heatMap.ColumnLeafProperties.Item1;
                        manualLeafIdentifiersOrigin.Value = heatMap.ColumnLeafProperties.Item2;
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressColumnProperties + " " + Resources.DendrogramClusteringProgressDone);
                    }
                    else
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressRowIds);

                        // Row leaf identifiers are converted with CategoryKey.Create, while column
                        // identifiers are already CategoryKey values; DendrogramDataComputer_ and
                        // CreateExternalHierarchy convert the same way.
                        var categoryKeys = new List<CategoryKey>();
                        foreach (var categoryKey in heatMap.RowLeafIdentifiers)
                        {
                            categoryKeys.Add(CategoryKey.Create(categoryKey));
                        }

                        ManualLeafIdentifiers = categoryKeys;
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressRowIds + " " + Resources.DendrogramClusteringProgressDone);
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressRowProperties);
                        ManualLeafProperties = heatMap.RowLeafProperties.Item1;
                        manualLeafIdentifiersOrigin.Value = heatMap.RowLeafProperties.Item2;
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressRowProperties + " " + Resources.DendrogramClusteringProgressDone);
                    }

                    // Snapshot of the settings in force when this clustering was computed.
                    ManualUpdateState = new ManualUpdateState(ClusteringSettings, EmptyValueReplacement, Normalization);

                    // Runs the clustering now; HierarchicalClusteringOutputComputer finds its heat
                    // map as an ancestor and returns null for empty or unsuitable data.
                    ManualHierarchicalClusteringOutput = HierarchicalClusteringOutputComputer(this);

                    if (Orientation.Equals(Orientation.Horizontal))
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressColumnIndexMap);
                        ManualRootToRowIndexMap = heatMap.ColumnIndexMap;
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressColumnIndexMap + " " + Resources.DendrogramClusteringProgressDone);
                    }
                    else
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressRowIndexMap);
                        ManualRootToRowIndexMap = heatMap.RowIndexMap;
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.DendrogramClusteringProgressRowIndexMap + " " + Resources.DendrogramClusteringProgressDone);
                    }
                    // Marks the new index map as matching the root rows, undoing any earlier loss
                    // recorded by UpdateDendrogramDataNeeded.
                    resolvedIndexMap.Value = true;

                    // Creates the prune column only if it does not exist yet and the heat map uses
                    // a non-external table.
                    CreatePruneColumn();
                }
                else
                {
                    // Clears the captured state; the output is still set from
                    // HierarchicalClusteringOutputComputer, which applies its own checks on the
                    // heat map.
                    ManualUpdateState = null;
                    RootDataTableReference = null;
                    RootRowSelection = null;
                    ManualLeafIdentifiers = new List<CategoryKey>();
                    ManualLeafProperties = Array.Empty<DataColumnProperties>();
                    manualLeafIdentifiersOrigin.Value = ImmutableList<ColumnOrigin>.Empty;
                    ManualHierarchicalClusteringOutput = HierarchicalClusteringOutputComputer(this);
                    ManualRootToRowIndexMap = null;
                }

                // Set last so the stored hash describes the inputs of the result just captured.
                manualInputKey.Value = runtimeInputKey.Value;
            }));

            // When hierarchy validation is enabled, the valid hierarchy is exported to a new table
            // and rebuilt from it as an external hierarchy; a rebuild that fails throws with its
            // cause.
            if (CxxDataHierarchy.ValidateHierarchies)
            {
                using (Transactions.BeginAggregatedTransaction())
                {
                    if (DendrogramData.IsValid && heatMap != null)
                    {
                        // ExportClusteringAsDataTable adds the exported table to the document's
                        // data manager.
                        var exportDataTable = ExportClusteringAsDataTable();
                        var columns = new IDataColumn[exportDataTable.Columns.Count];
                        for (int i = 0; i < exportDataTable.Columns.Count; i++)
                        {
                            columns[i] = exportDataTable.Columns[i];
                        }

                        var externalDataHierarchy = CreateExternalHierarchy(exportDataTable, this, heatMap);

                        if (!externalDataHierarchy.IsValid)
                        {
                            // The invalid hierarchy is disposed before the exception leaves this
                            // method.
                            externalDataHierarchy.Dispose();
                            throw ExceptionHelper.InvalidOperation("This valid hierarchy could not be exported & imported." +
                                externalDataHierarchy.InvalidCause, Array.Empty<object>());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports the clustering as a data table and returns the <see cref="DataRowReader"/>. The dendrogram and heat map settings are taken into consideration when performing the clustering computation.
        /// </summary>
        /// <returns>The <see cref="DataRowReader"/> holding the exported hierarchy data.</returns>
        /// <exception cref="InvalidOperationException">If <see cref="ManualUpdate"/> is set to true and <see cref="Update"/> is not called.</exception>
        [ApiVersion("3.1.0")]
        public DataRowReader GetData()
        {
            Robustness.Validate(ManualUpdate == false || ManualHierarchicalClusteringOutput != null,
                Localization.FormatInvariant("Call Update before calling ExportClustering."));
            return Export().Connect(this, default(DataSourcePromptMode)).ExecuteQuery2();
        }

        #region computations

        /// <summary>
        /// Maps each known distance measure to its localized name; an unknown value falls back to
        /// the enum member name.
        /// </summary>
        internal static string GetLocalizedEnumValue(HierarchicalClusteringSimilarityDistanceMeasure distanceMeasure)
        {
            switch (distanceMeasure)
            {
                case HierarchicalClusteringSimilarityDistanceMeasure.Correlation:
                    return Resources.HierarchicalClusteringSimilarityDistanceMeasure_Correlation;
                case HierarchicalClusteringSimilarityDistanceMeasure.UnsignedCorrelation:
                    return Resources.HierarchicalClusteringSimilarityDistanceMeasure_UnsignedCorrelation;
                case HierarchicalClusteringSimilarityDistanceMeasure.CosineCorrelation:
                    return Resources.HierarchicalClusteringSimilarityDistanceMeasure_CosineCorrelation;
                case HierarchicalClusteringSimilarityDistanceMeasure.Tanimoto:
                    return Resources.HierarchicalClusteringSimilarityDistanceMeasure_Tanimoto;
                case HierarchicalClusteringSimilarityDistanceMeasure.Euclidean:
                    return Resources.HierarchicalClusteringSimilarityDistanceMeasure_Euclidean;
                case HierarchicalClusteringSimilarityDistanceMeasure.CityBlock:
                    return Resources.HierarchicalClusteringSimilarityDistanceMeasure_CityBlock;
                case HierarchicalClusteringSimilarityDistanceMeasure.SquareEuclidean:
                    return Resources.HierarchicalClusteringSimilarityDistanceMeasure_SquareEuclidean;
                case HierarchicalClusteringSimilarityDistanceMeasure.HalfSquareEuclidean:
                    return Resources.HierarchicalClusteringSimilarityDistanceMeasure_HalfSquareEuclidean;
                default: return distanceMeasure.ToString();
            }
        }

        /// <summary>
        /// Maps each known linkage method to its localized name, falling back to the enum member
        /// name.
        /// </summary>
        internal static string GetLocalizedEnumValue(HierarchicalClusteringMethod method)
        {
            switch (method)
            {
                case HierarchicalClusteringMethod.UPGMA:
                    return Resources.HierarchicalClusteringMethod_UPGMA;
                case HierarchicalClusteringMethod.WPGMA:
                    return Resources.HierarchicalClusteringMethod_WPGMA;
                case HierarchicalClusteringMethod.WardsMethod:
                    return Resources.HierarchicalClusteringMethod_WardsMethod;
                case HierarchicalClusteringMethod.SingleLinkage:
                    return Resources.HierarchicalClusteringMethod_SingleLinkage;
                case HierarchicalClusteringMethod.CompleteLinkage:
                    return Resources.HierarchicalClusteringMethod_CompleteLinkage;
                default: return method.ToString();
            }
        }

        /// <summary>
        /// Maps each known ordering weight to its localized name, falling back to the enum member
        /// name.
        /// </summary>
        internal static string GetLocalizedEnumValue(HierarchicalClusteringOrderingWeight orderingWeight)
        {
            switch (orderingWeight)
            {
                case HierarchicalClusteringOrderingWeight.InputAverageRank:
                    return Resources.HierarchicalClusteringOrderingWeight_InputAverageRank;
                case HierarchicalClusteringOrderingWeight.AverageValue:
                    return Resources.HierarchicalClusteringOrderingWeight_AverageValue;
                default: return orderingWeight.ToString();
            }
        }

        internal static string GetClusteringProgressString()
        {
            return Resources.DendrogramClusteringProgress;
        }

        internal static string GetCalculatingPropgressString()
        {
            return Resources.DendrogramCalculatingProgress;
        }

        /// <summary>
        /// Returns null when clustering cannot run: no heat map ancestor or invalid source, no
        /// rows, a horizontal dendrogram with fewer than two column leaves, or normalization with a
        /// non-valid value. For example, a horizontal dendrogram over one column returns null
        /// without touching the data.
        /// </summary>
        private static HierarchicalClusteringQueueOutput HierarchicalClusteringOutputComputer(DocumentNode node)
        {
            HierarchicalClusteringQueueOutput roots = null;

            var dendrogram = (Dendrogram)node;
            var clusteringSettings = dendrogram.ClusteringSettings;

            var plot = dendrogram.Context.GetAncestor<HeatMap>();
            if (plot == null || plot.IsValidPlotDataSource == false)
            {
                return null;
            }
            if (plot.PlotDataModel.View.GetRowCount() == 0)
            {
                return null;
            }
            if (dendrogram.Orientation == Orientation.Horizontal && plot.ColumnLeafIdentifiers.Count < 2)
            {
                return null;
            }
            if (dendrogram.Normalization != null && !ValidateDataSourceAllNumeric(dendrogram))
            {
                return null;
            }

            // The data source applies the dendrogram's empty value replacement and normalization
            // to the heat map values.
            DataSource dataSource = plot.CreateDataSource(dendrogram.EmptyValueReplacement, dendrogram.Normalization);
            // An invalid heat map data source also yields null rather than a failed clustering.
            if (dataSource is HeatMapDataSource heatMapImportDataSourceSettings && !heatMapImportDataSourceSettings.IsValid)
            {
                return null;
            }

            try
            {
                using (var connection = dataSource.Connect(dendrogram, default(DataSourcePromptMode)))
                using (var doublesMatrixReader = connection.ExecuteQuery2())
                {
                    // The settings go in the row slot for vertical dendrograms and the column slot
                    // for horizontal ones, so only that axis is clustered.
                    if (dendrogram.Orientation.Equals(Orientation.Vertical))
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.HeatMapPerformingRowClustering,
                            () =>
                            {
                                roots = HierarchicalClustering.QueueCompute(doublesMatrixReader, clusteringSettings, null,
                                    new HierarchicalClusteringOptions(1, 500, true));
                            });
                    }
                    else
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.HeatMapPerformingColumnClustering,
                            () =>
                            {
                                roots = HierarchicalClustering.QueueCompute(doublesMatrixReader, null, clusteringSettings,
                                    new HierarchicalClusteringOptions(1, 500, true));
                            });
                    }
                }
            }
            finally
            {
                (dataSource as IDisposable)?.Dispose();
            }
            return roots;
        }

        /// <summary>
        /// Creates an empty cache; its trigger never fires, so this runs once per runtime property
        /// instance.
        /// </summary>
        private static ImmutableObjectCache<HashValue, HierarchicalClusteringQueueOutput> CacheComputer_(DocumentNode node)
        {
            return new ImmutableObjectCache<HashValue, HierarchicalClusteringQueueOutput>(false);
        }

        /// <summary>
        /// The cache is not tied to any input change, so results stay available for later identical
        /// inputs.
        /// </summary>
        private static Trigger CacheTrigger_(DocumentNode node)
        {
            return Trigger.NeverTrigger;
        }

        /// <summary>
        /// Builds the input hash: the class persistence version, then either a marker of why no
        /// input exists, or the three setting values followed by every data value row by row. For 2
        /// rows and 3 columns that is 3 setting integers and 6 doubles.
        /// </summary>
        private static HashValue InputHashValueComputer_(DocumentNode node)
        {
            var heatMap = node.Context.GetService<HeatMap>();

            var hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();

            var version = PersistenceVersionAttribute.Get(typeof(Dendrogram));
            hashValueBuilder.Add(version.MajorVersion);
            hashValueBuilder.Add(version.MinorVersion);

            // Without usable inputs, the hash still varies by reason; a missing heat map gets a
            // new GUID, so each such hash differs from every earlier one.
            if (heatMap == null || heatMap.IsValidPlotDataSource == false)
            {
                //can't possibly be valid inputs, so return different hash values
                //for all the known reasons why there are no inputs as well as for null heat map.

                hashValueBuilder.Add(heatMap == null
                    ? Guid.NewGuid().ToString()
                    : heatMap.InvalidMessagePlotDataSource);
            }
            else if (heatMap.PlotDataModel.View.GetRowCount() == 0)
            {
                hashValueBuilder.Add(Resources.HeatMapClusteringErrorNoRows);
            }
            else
            {
                var clusteringSettings = ((Dendrogram)node).ClusteringSettings;
                hashValueBuilder.Add((int)clusteringSettings.ClusteringMethod);
                hashValueBuilder.Add((int)clusteringSettings.SimilarityDistanceMeasure);
                hashValueBuilder.Add((int)clusteringSettings.OrderingWeight);

                var normalizationSettings = ((Dendrogram)node).Normalization;

                var emptyValueReplacement = ((Dendrogram)node).EmptyValueReplacement;

                DataSource dataSource = heatMap.CreateDataSource(emptyValueReplacement, normalizationSettings);
                try
                {
                    using (var connection = dataSource.Connect(node, default(DataSourcePromptMode)))
                    using (var rows = connection.ExecuteQuery2())
                    {
                        List<DataValueCursor> dataValueCursors = new List<DataValueCursor>();
                        foreach (var columns in rows.Columns)
                        {
                            dataValueCursors.Add(columns.Cursor);
                        }

                        while (rows.MoveNext())
                        {
                            foreach (var dataValueCursor in dataValueCursors)
                            {
                                // Non-valid values are hashed as NaN so the row and column
                                // positions of empty cells still affect the hash.
                                if (!dataValueCursor.CurrentDataValue.HasValidValue)
                                {
                                    hashValueBuilder.Add(double.NaN);
                                }
                                else
                                {
                                    hashValueBuilder.Add((double)dataValueCursor.CurrentDataValue.ValidValue);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    (dataSource as IDisposable)?.Dispose();
                }
            }

            return hashValueBuilder.Build();
        }

        /// <summary>
        /// Rebuilds a hierarchy from a table of node rows, matched against the heat map's current
        /// leaves and index map for this orientation; returns the invalid cause when the table
        /// cannot form a hierarchy.
        /// </summary>
        private static PotentiallyInvalidDendrogramHierarchy CreateExternalHierarchy(DataTable dataTable, Dendrogram dendrogram, HeatMap heatMap)
        {
            var dataTableDataSource = new DataTableDataSource(dataTable);
            ExternalHierarchy externalHierarchy;
            var leafKeys = new List<ICategoryKey>();
            IRowIndexMap rowIndexMap;
            if (dendrogram.Orientation.Equals(Orientation.Horizontal))
            {
                foreach (var categoryKey in heatMap.ColumnLeafIdentifiers)
                {
                    leafKeys.Add(categoryKey);
                }
            }
            else
            {
                foreach (var categoryKey in heatMap.RowLeafIdentifiers)
                {
                    leafKeys.Add(CategoryKey.Create(categoryKey));
                }
            }
            if (dendrogram.Orientation.Equals(Orientation.Vertical))
            {
                rowIndexMap = heatMap.RowIndexMap;
            }
            else
            {
                rowIndexMap = heatMap.ColumnIndexMap;
            }

            using (var connection = dataTableDataSource.Connect(dataTable, default(DataSourcePromptMode)))
            using (var reader = connection.ExecuteQuery2())
            {
                // Reset is disabled on the reader before the hierarchy is built from it.
                reader.DisableReset();
                if (!ExternalHierarchy.TryCreateExternalHierarchy(reader, dendrogram.Context.GetService<DataManager>(),
                    rowIndexMap, new CategoryKeyFactory(), leafKeys, out externalHierarchy, out var invalidCause))
                {
                    return new PotentiallyInvalidDendrogramHierarchy(invalidCause);
                }
            }
            return new PotentiallyInvalidDendrogramHierarchy(externalHierarchy);
        }

        /// <summary>
        /// Chooses the hierarchy source in order: circular dependency in visible runtime mode,
        /// external table, stored manual output, then runtime clustering. A null output is then
        /// explained by the first failing check, and a failed queue or axis status becomes an
        /// invalid message.
        /// </summary>
        private static PotentiallyInvalidDendrogramHierarchy DendrogramDataComputer_(DocumentNode node)
        {
            var dendrogram = (Dendrogram)node;
            var cxxSession = node.Context.GetService<CxxSession>();
            var globalMethodRegistry = node.Context.GetService<GlobalMethodRegistry>();

            var heatMap = dendrogram.Context.GetService<HeatMap>();

            // The cyclic case is reported only for visible runtime clustering; manual mode is
            // guarded by Update throwing instead.
            if (!dendrogram.UseDataTable && !dendrogram.ManualUpdate && dendrogram.Visible && dendrogram.IsCyclic)
            {
                return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapClusteringIssueCircularDependencyMessage);
            }

            HierarchicalClusteringQueueOutput output;

            if (dendrogram.UseDataTable)
            {
                // The external table's columns are checked before any rows are read.
                if (!IsExternalTableConvertableToValidHierarchy(dendrogram, out var invalidCause))
                {
                    return new PotentiallyInvalidDendrogramHierarchy(invalidCause);
                }
                return CreateExternalHierarchy(dendrogram.DataTableReference, dendrogram, heatMap);
            }

            if (dendrogram.ManualUpdate)
            {
                //Check whether the manual stored properties are for the current heat map data.
                if (dendrogram.RootDataTableReference != heatMap.Data.DataTableReference)
                {
                    output = null;
                }
                else
                {
                    // The stored rows can no longer be mapped after a data replacement or
                    // row-number axis change, so the result is reported as unassociated.
                    if (!dendrogram.ResolvedIndexMap)
                    {
                        return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapClusteringIssueDendrogramNoAssociatedRows);
                    }
                    output = dendrogram.ManualHierarchicalClusteringOutput;
                }
            }
            else
            {
                //Runtime clustering
                if (!heatMap.IsValidPlotDataSource)
                {
                    return new PotentiallyInvalidDendrogramHierarchy(heatMap.InvalidMessagePlotDataSource);
                }
                if (heatMap.PlotDataModel.View.GetRowCount() == 0)
                {
                    return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapClusteringErrorNoRows);
                }
                if (dendrogram.Orientation == Orientation.Horizontal && heatMap.ColumnLeafIdentifiers.Count < 2)
                {
                    return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapColumnClusteringNeedsTwoColumns);
                }
                if (dendrogram.Normalization != null && !ValidateDataSourceAllNumeric(dendrogram))
                {
                    return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapClusteringErrorNormalizationError);
                }

                // Identical inputs give identical hashes, so switching a setting away and back
                // reuses the earlier output without reclustering; null outputs are cached as well.
                var input = dendrogram.runtimeInputKey.Value;
                if (dendrogram.Cache.ObjectCache.TryGetValue(input, out var clusteringOutput))
                {
                    output = clusteringOutput;
                }
                else
                {
                    clusteringOutput = HierarchicalClusteringOutputComputer(dendrogram);
                    dendrogram.Cache.ObjectCache.Set(input, clusteringOutput);
                    output = clusteringOutput;
                }
            }

            // Runs the checks from most to least basic; if none fails, the only remaining cause is
            // a manual dendrogram that needs Update.
            if (output == null)
            {
                if (!heatMap.IsValidPlotDataSource)
                {
                    return new PotentiallyInvalidDendrogramHierarchy(heatMap.InvalidMessagePlotDataSource);
                }
                if (dendrogram.RootDataTableReference != heatMap.Data.DataTableReference)
                {
                    return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapClusteringIssueDendrogramDataTableMismatch);
                }
                if (heatMap.PlotDataModel.View.GetRowCount() == 0)
                {
                    return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapClusteringErrorNoRows);
                }
                if (dendrogram.Orientation == Orientation.Horizontal && heatMap.ColumnLeafIdentifiers.Count < 2)
                {
                    return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapColumnClusteringNeedsTwoColumns);
                }
                if (dendrogram.Normalization != null && !ValidateDataSourceAllNumeric(dendrogram))
                {
                    return new PotentiallyInvalidDendrogramHierarchy(Resources.HeatMapClusteringErrorNormalizationError);
                }

                return new PotentiallyInvalidDendrogramHierarchy(Resources.InvalidHierarchyUpdateRequired);
            }
            var hierarchicalClusteringAxisOutput = output.HierarchicalClusteringOutput;

            // Starts as Success so a queue failure is reported with a successful axis status.
            var status = HierarchicalClusteringStatus.Success;
            var queueStatus = output.QueueStatus;
            if (!queueStatus.Equals(HierarchicalClusteringQueueStatus.QueueSuccess))
            {
                return new PotentiallyInvalidDendrogramHierarchy(DendrogramIssueReporter.GetInvalidMessage(queueStatus, status));
            }

            status = hierarchicalClusteringAxisOutput.Status;
            HierarchicalClusteringResult hierarchicalClusteringResult;
            // The axis status is shared; only the result object is picked by orientation.
            if (dendrogram.Orientation.Equals(Orientation.Horizontal))
            {
                hierarchicalClusteringResult = hierarchicalClusteringAxisOutput.ColumnResult;
            }
            else
            {
                hierarchicalClusteringResult = hierarchicalClusteringAxisOutput.RowResult;
            }

            if (!status.Equals(HierarchicalClusteringStatus.Success))
            {
                return new PotentiallyInvalidDendrogramHierarchy(DendrogramIssueReporter.GetInvalidMessage(queueStatus, status));
            }

            IRowIndexMap rowIndexMap;
            IList<CategoryKey> categoryKeys;
            IList<DataColumnProperties> leafProperties;
            ImmutableList<ColumnOrigin> leafPropertiesOrigin;
            // Manual mode uses the leaf data captured by Update so the tree still lines up with
            // the stored clustering after the heat map changes; runtime mode reads the heat map's
            // current axis.
            if (dendrogram.ManualUpdate)
            {
                rowIndexMap = dendrogram.ManualRootToRowIndexMap;
                categoryKeys = dendrogram.ManualLeafIdentifiers;
                leafProperties = dendrogram.ManualLeafProperties;
                leafPropertiesOrigin = dendrogram.manualLeafIdentifiersOrigin.Value;
            }
            else
            {
                if (dendrogram.Orientation.Equals(Orientation.Horizontal))
                {
                    rowIndexMap = heatMap.ColumnIndexMap;
                    categoryKeys = heatMap.ColumnLeafIdentifiers;
                    leafProperties = heatMap.ColumnLeafProperties.Item1;
                    leafPropertiesOrigin = heatMap.ColumnLeafProperties.Item2;
                }
                else
                {
                    rowIndexMap = heatMap.RowIndexMap;
                    categoryKeys = new List<CategoryKey>();
                    foreach (var categoryKey in heatMap.RowLeafIdentifiers)
                    {
                        categoryKeys.Add(CategoryKey.Create(categoryKey));
                    }
                    leafProperties = heatMap.RowLeafProperties.Item1;
                    leafPropertiesOrigin = heatMap.RowLeafProperties.Item2;
                }
            }

            // Copies the keys into an ICategoryKey list, the type the hierarchy constructor takes.
            var leafCategoryKeys = new List<ICategoryKey>();
            foreach (var categoryKey in categoryKeys)
            {
                leafCategoryKeys.Add(categoryKey);
            }

            return new PotentiallyInvalidDendrogramHierarchy(new HierarchicalClusteringHierarchy(hierarchicalClusteringResult,
                    leafCategoryKeys, leafPropertiesOrigin, leafProperties,
                    cxxSession, globalMethodRegistry, rowIndexMap));
        }

        /// <summary>
        /// Reads the whole prepared data source and returns false at the first non-valid value or
        /// when there is no heat map; zero rows returns true.
        /// </summary>
        private static bool ValidateDataSourceAllNumeric(Dendrogram dendrogram)
        {
            var heatMap = dendrogram.Context.GetService<HeatMap>();
            if (heatMap == null) return false;
            DataSource dataSource = heatMap.CreateDataSource(dendrogram.EmptyValueReplacement, dendrogram.Normalization);
            try
            {
                using (var connection = dataSource.Connect(dendrogram, default(DataSourcePromptMode)))
                using (var rows = connection.ExecuteQuery2())
                {
                    List<DataValueCursor> dataValueCursors = new List<DataValueCursor>();
                    foreach (var columns in rows.Columns)
                    {
                        dataValueCursors.Add(columns.Cursor);
                    }

                    while (rows.MoveNext())
                    {
                        foreach (var dataValueCursor in dataValueCursors)
                        {
                            if (!dataValueCursor.CurrentDataValue.HasValidValue)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            finally
            {
                (dataSource as IDisposable)?.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Accepts every distance measure except UnsignedCorrelation.
        /// </summary>
        private static bool ValidateClusteringSettingsNoUnsignedCorrelation(HierarchicalClusteringSettings value)
        {
            return value.SimilarityDistanceMeasure != HierarchicalClusteringSimilarityDistanceMeasure.UnsignedCorrelation;
        }

        /// <summary>
        /// Leaf identifiers share the hierarchy trigger, so they are recomputed whenever the
        /// hierarchy may change.
        /// </summary>
        private static Trigger LeafIdentifiersTrigger_(DocumentNode node)
        {
            return DendrogramDataTrigger((Dendrogram)node);
        }

        /// <summary>
        /// Without a heat map the cyclic flag has no trigger and keeps its first computed value.
        /// </summary>
        private static Trigger IsCyclicTrigger_(DocumentNode node)
        {
            var heatMap = ((Dendrogram)node).Context.GetService<HeatMap>();

            if (heatMap == null)
                return Trigger.NeverTrigger;

            return HeatMap.DendrogramInvalidationTrigger(heatMap);
        }

        /// <summary>
        /// Returns copies of the hierarchy's leaf keys in hierarchy order, or an empty list when
        /// the hierarchy is invalid.
        /// </summary>
        private static ImmutableList<CategoryKey> LeafIdentifiersCompute(DocumentNode node)
        {
            var parent = ((Dendrogram)node);
            var dendrogramData = parent.DendrogramData;

            var list = new List<CategoryKey>();
            if (dendrogramData.IsValid)
            {
                var leafKeys = dendrogramData.ValidHierarchy.GetLeafKeys(new CategoryKeyFactory());
                list.AddRange(leafKeys.Select(CategoryKey.CreateCopy));
            }
            return new ImmutableList<CategoryKey>(list);
        }

        /// <summary>
        /// Delegates the cyclic check to the pruning helper.
        /// </summary>
        private static bool IsCyclicCompute(DocumentNode node)
        {
            var parent = ((Dendrogram)node);
            var pruning = parent.pruning;
            return pruning.IsCyclic();
        }

        /// <summary>
        /// Requires UseDataTable, then checks that the external table exists and has NodeID,
        /// ParentID, PruningLevel, Height and LeafOrder; Height must be numeric and the others
        /// Integer. The first failure sets the cause and returns false; for example a Real
        /// LeafOrder column fails with the Integer message.
        /// </summary>
        private static bool IsExternalTableConvertableToValidHierarchy(Dendrogram dendrogram, out string invalidCause)
        {
            Robustness.Validate(dendrogram.UseDataTable, Localization.FormatInvariant("Use data table must be set for using an external hierarchy."));
            DataRowReaderColumn column = default(DataRowReaderColumn);
            if (dendrogram.DataTableReference == null)
            {
                invalidCause = Resources.DendrogramUsingTableRequiresExternalTable;
            }
            else
            {
                var dataTableDataSource = new DataTableDataSource(dendrogram.DataTableReference);
                // The connection is built from a factory that connects the table data source with
                // this dendrogram as service provider.
                using (var connection = DataSourceConnection.CreateConnection2(dataTableDataSource,
                    serviceProvider => dataTableDataSource.Connect(serviceProvider, default(DataSourcePromptMode)).ExecuteQuery2(), dendrogram))
                using (var dataRowReader = connection.ExecuteQuery2())
                {
                    invalidCause = null;
                    var columnNames = new[] { "NodeID", "ParentID", "PruningLevel", "Height", "LeafOrder" };
                    foreach (var columnName in columnNames)
                    {
                        if (!dataRowReader.Columns.TryGetColumn(columnName, out column))
                        {
                            invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresColumnNamed, columnName);
                            return false;
                        }
                        // Height is matched on the found column's own name, ignoring case, to
                        // apply the numeric rule instead of the Integer rule.
                        if (column.Properties.Name.Equals("Height", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!column.Properties.DataType.IsNumeric)
                            {
                                invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableColumnHasInvalidDataType, columnName, "Numeric");
                                return false;
                            }
                        }
                        else if (!column.Properties.DataType.Equals(DataType.Integer))
                        {
                            invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableColumnHasInvalidDataType, columnName, DataType.Integer);
                            return false;
                        }
                    }
                }
            }
            return invalidCause == null;
        }

        /// <summary>
        /// Fires on the table's RowSelectionNeedsUpdate property or on its row selection update
        /// trigger.
        /// </summary>
        private static Trigger UpdateDendrogramDataNeededTrigger(DataTable table)
        {
            var rowSelectionUpdateProperty = Trigger.CreatePropertyTrigger(table, DataTable.PropertyNames.RowSelectionNeedsUpdate);
            var rowSelectionUpdateTrigger = new RowSelectionUpdateTrigger(table);
            return Trigger.CreateCompositeTrigger(rowSelectionUpdateProperty, rowSelectionUpdateTrigger);
        }

        /// <summary>
        /// Combines the dendrogram's source and mode properties, clustering settings, the external
        /// table and its ColumnProducerColumns, normalization and empty value replacement, and the
        /// heat map's dendrogram invalidation trigger; the heat map part is resolved when the
        /// trigger is declared.
        /// </summary>
        private static Trigger DendrogramDataTrigger(DocumentNode documentNode)
        {
            var parent = (Dendrogram)documentNode;
            var invalidationTrigger = Trigger.CreatePropertyTrigger(parent, PropertyNames.UseDataTable, PropertyNames.ManualUpdate, PrivatePropertyNames.ManualRootToRowIndexMap,
                PropertyNames.ManualHierarchicalClusteringOutput);
            var clusteringFunctionTrigger = Trigger.CreatePropertyTrigger(parent, PropertyNames.ClusteringSettings);
            var dataTableTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(parent, PropertyNames.DataTableReference, DataTable.PropertyNames.ColumnProducerColumns);
            var settingsTrigger = Trigger.CreatePropertyTrigger(parent, PropertyNames.Normalization, PropertyNames.EmptyValueReplacement);
            var heatMapTrigger = Trigger.NeverTrigger;

            var heatMap = parent.Context.GetService<HeatMap>();
            if (heatMap != null)
            {
                heatMapTrigger = HeatMap.DendrogramInvalidationTrigger(heatMap);
            }

            return Trigger.CreateCompositeTrigger(invalidationTrigger, dataTableTrigger, heatMapTrigger, clusteringFunctionTrigger, settingsTrigger);
        }

        /// <summary>
        /// The input hash uses the hierarchy trigger, so hash and hierarchy change together.
        /// </summary>
        private static Trigger InputHashValueTrigger(DocumentNode documentNode)
        {
            return DendrogramDataTrigger(documentNode);
        }

        /// <summary>
        /// Updates pruning only once the prune column exists, not while trellising, and not for a
        /// hidden dendrogram in runtime mode; horizontal dendrograms also need tall-skinny mode. A
        /// visible horizontal dendrogram outside tall-skinny mode is skipped.
        /// </summary>
        private void UpdatePruning()
        {
            // Data views are kept from evaluating on the application thread while pruning runs.
            using (new DataViewEvaluationOnApplicationThreadSuppression())
            {
                var heatMap = Context.GetAncestor<HeatMap>();

                if (pruning.IsPruneColumnInitialized)
                {
                    var isTrellising = heatMap.Trellis.IsTrellising;
                    var isNotTallAndSkinny = !heatMap.InTallSkinnyMode();
                    if (Orientation == Orientation.Horizontal)
                    {
                        if (isTrellising || (!Visible && !ManualUpdate) || isNotTallAndSkinny)
                        {
                            return;
                        }
                    }
                    else if (isTrellising || (!Visible && !ManualUpdate))
                    {
                        return;
                    }
                    pruning.Update();
                }
            }
        }

        /// <summary>
        /// Creates the prune column at most once, on the heat map's own non-external table, named
        /// for column or row clusters by orientation.
        /// </summary>
        private void CreatePruneColumn()
        {
            using (new DataViewEvaluationOnApplicationThreadSuppression())
            {
                var heatMap = Context.GetAncestor<HeatMap>();

                if (!pruning.IsPruneColumnInitialized && heatMap != null &&
                    heatMap.Data.DataTableReference != null &&
                    heatMap.Data.DataTableReference.IsExternal == false)
                {
                    var columnName = Orientation == Orientation.Horizontal ? heatMap.CreateColumnClustersColumnName() : heatMap.CreateRowClustersColumnName();
                    pruning.CreatePruneColumn(heatMap.Data.DataTableReference, columnName);
                }
            }
        }

        /// <summary>
        /// Registers each runtime property with its trigger declarer and computer.
        /// </summary>
        private void InitRuntimeProperties(
            out RuntimeProperty<PotentiallyInvalidDendrogramHierarchy> dendrogramData,
            out RuntimeProperty<bool> isCyclic,
            out RuntimeProperty<ImmutableList<CategoryKey>> leafIdentifiers,
            out RuntimeProperty<HashValue> hashValue,
            out RuntimeProperty<ImmutableObjectCache<HashValue, HierarchicalClusteringQueueOutput>> cache)
        {
            CreateRuntimeProperty(PropertyNames.DendrogramData, out dendrogramData, DendrogramDataTriggerDeclarer, DendrogramDataComputer);
            CreateRuntimeProperty(PropertyNames.IsCyclic, out isCyclic, IsCyclicTrigger, IsCyclicCompute);
            CreateRuntimeProperty(PropertyNames.LeafIdentifiers, out leafIdentifiers, LeafIdentifiersTrigger, LeafIdentifiersCompute);
            CreateRuntimeProperty(PrivatePropertyNames.HashValue, out hashValue, InputHashValueTriggerDeclarer, InputHashValueComputer);
            CreateRuntimeProperty(PrivatePropertyNames.Cache, out cache, CacheTrigger, CacheComputer);
        }

        #endregion
        #region exporting

        /// <summary>
        /// Names the table after the heat map title, or the default title without a heat map,
        /// truncated together with the row or column table name.
        /// </summary>
        internal DataTable ExportClusteringAsDataTable()
        {
            var heatMap = Context.GetAncestor<HeatMap>();
            var title = heatMap != null ? heatMap.Title : Resources.HeatMapDefaultTitle;
            var tableName = Orientation == Orientation.Horizontal
                ? Resources.HeatMapClusteringExportColumnTableName
                : Resources.HeatMapClusteringExportRowTableName;
            return ExportClusteringAsDataTable(HeatMap.TruncateTitle(tableName, title));
        }

        /// <summary>
        /// Allows export for external tables, runtime mode, or a stored manual result; the table is
        /// added under a name made unique in the data manager.
        /// </summary>
        internal DataTable ExportClusteringAsDataTable(string suggestedTableName)
        {
            Robustness.Validate(UseDataTable || ManualUpdate == false || ManualHierarchicalClusteringOutput != null,
                Localization.FormatInvariant("Call Update before calling ExportClustering."));
            var dataManager = Context.GetService<DataManager>();
            var dataSource = Export();
            return dataManager.Tables.Add(dataManager.Tables.CreateUniqueName(suggestedTableName), dataSource);
        }

        /// <summary>
        /// Exports the valid hierarchy, or builds a one-row, one-column string table holding the
        /// invalid cause, so export produces data in both cases.
        /// </summary>
        private DataSource Export()
        {
            var dendrogram = DendrogramData;
            CxxViewResult viewResult;
            if (dendrogram.IsValid)
            {
                viewResult = dendrogram.ValidHierarchy.Export(LegendItem.ExportableDescription);
            }
            else
            {
                var cxxSession = Context.GetService<CxxSession>();

                using (var builder = new CxxTableBuilder(cxxSession))
                {
                    var writer = builder.GetRowValuesWriter(CxxDataType.String);
                    writer.WriteString(0, new[] { dendrogram.InvalidCause }, 1);
                    writer.Advance(1);
                    writer.SetEndOfStream();

                    var tableId = builder.BuildTable();

                    var columnId = cxxSession.ColumnManager.Tables.GetFirstColumnId(tableId);
                    var createViewResult = new CxxCreateViewResult(tableId, "Invalid cause.", columnId, DataType.String.DefaultProperties, ColumnOrigin.ValidConstant(DataType.String, dendrogram.InvalidCause));
                    var viewProperties = new ResultProperties();
                    viewProperties.SetProperty("Description", LegendItem.ExportableDescription);
                    viewResult = new CxxViewResult(createViewResult, viewProperties, cxxSession, Context.GetService<GlobalMethodRegistry>(), false, null, null);
                }
            }
            return new DendrogramDataSource(viewResult, GetExportDataSourceDescription());
        }

        /// <summary>
        /// Joins the dendrogram description with the legend description, strips trailing CR and LF
        /// characters and tabs each following line. For example "Row dendrogram\r\nLegend\r\n"
        /// becomes "Row dendrogram\r\n\tLegend".
        /// </summary>
        private string GetExportDataSourceDescription()
        {
            var visualization = Context.GetAncestor<Visualization>();

            var descriptionString = visualization != null
                ? Localization.Format(Orientation.Equals(Orientation.Vertical)
                    ? Resources.DendrogramExportDescriptionRowDendrogram
                    : Resources.DendrogramExportDescriptionColumnDendrogram, visualization.Title)
                : Localization.Format(Orientation.Equals(Orientation.Vertical)
                    ? Resources.DendrogramExportDescriptionRowDendrogramWithoutVisualization
                    : Resources.DendrogramExportDescriptionColumnDendrogramWithoutVisualization);
            descriptionString = $"{descriptionString}\r\n{LegendItem.Description}";

            while (descriptionString.EndsWith("\r", StringComparison.Ordinal)
                || descriptionString.EndsWith("\n", StringComparison.Ordinal))
            {
                descriptionString = descriptionString.Substring(0, descriptionString.Length - 1);
            }

            var descriptionStringWithTabs = string.Empty;

            foreach (char c in descriptionString)
            {
                descriptionStringWithTabs += c;
                if (c == '\n')
                {
                    descriptionStringWithTabs += "\t";
                }
            }

            return descriptionStringWithTabs;
        }

        /// <summary>
        /// Leaving manual mode creates the prune column and drops the stored output and settings
        /// snapshot; switching manual mode on changes nothing here.
        /// </summary>
        private void ManualUpdateChanged(DocumentNode changedNode, PropertyName propertyName)
        {
            if (ManualUpdate == false)
            {
                CreatePruneColumn();

                ManualHierarchicalClusteringOutput = null;
                //Also reset the manual update state to have correct other updates states and the default update state.
                ManualUpdateState = null;
            }
        }

        /// <summary>
        /// Only acts when an external table is both enabled and set.
        /// </summary>
        private void CreatePruneColumnIfNeeded(DocumentNode changedNode, PropertyName propertyName)
        {
            if (UseDataTable && DataTableReference != null)
            {
                CreatePruneColumn();
            }
        }

        /// <summary>
        /// Runs only for a stored many-to-many index map and table events. It remaps the stored
        /// selection and index map after row updates of the root table, and marks the result
        /// unusable when rows cannot be followed.
        /// </summary>
        private void UpdateDendrogramDataNeeded(DocumentNode changedNode, PropertyName propertyName)
        {
            if (manualRootToRowIndexMap.Value == null || !(manualRootToRowIndexMap.Value.RowIndexMap is ManyToManyRowIndexMap) || !(changedNode is DataTable))
                return;

            // Vertical dendrograms always continue; horizontal ones only in tall-skinny mode, or
            // when there is no heat map.
            bool isTallAndSkinny = Orientation.Equals(Orientation.Vertical);
            var heatMap = Context.GetAncestor<HeatMap>();

            if (heatMap != null)
            {
                isTallAndSkinny = isTallAndSkinny || heatMap.InTallSkinnyMode();
            }
            else
            {
                isTallAndSkinny = true;
            }

            if (!isTallAndSkinny)   
            {
                return;
            }

            DataTable table = RootDataTableReference;
            // Only the root table's own row selection update is handled; other tables and
            // properties are ignored.
            if (propertyName == DataTable.PropertyNames.RowSelectionNeedsUpdate && table == changedNode)
            {
                var mutableSelection = Selection.CreateFromIndexSet(rootRowSelection.Value.AsIndexSet(), table);
                // A null remapped selection is replaced by an empty one.
                var updatedMutableSelection = table.UpdateRowSelection(mutableSelection, false) ?? Selection.CreateEmpty();
                rootRowSelection.Value = new RowSelection(updatedMutableSelection.GetIndexSet(table));

                // The index map is mutated with the same update argument the table used to move
                // its rows.
                ManualRootToRowIndexMap = ((ManyToManyRowIndexMap)ManualRootToRowIndexMap).CreateMutationForRowsUpdated(table.UpdateArgument);

                if (heatMap == null)
                {
                    return;
                }

                // A data replacement without primary key mapping cannot relate old rows to new
                // ones, so the result is marked unresolved and the stored hash cleared, making
                // NeedsRefresh true.
                if (table.UpdateArgument is ReplaceDataSelectionUpdateArgument replacer && replacer.PrimaryKeyMapping == null)
                {
                    resolvedIndexMap.Value = false;
                    manualInputKey.Value = null;
                    return;
                }

                // The axis on the dendrogram's side: Y for row clustering, X for column
                // clustering.
                var axis = Orientation.Equals(Orientation.Vertical) ? heatMap.YAxis : heatMap.XAxis;

                var usingRowNumbers = false;
                foreach (var axisExpression in axis.PlotExpression.AxisExpressions)
                {
                    if (axisExpression.IsRowNumber)
                    {
                        usingRowNumbers = true;
                        break;
                    }
                }

                // Row-number expressions on that axis tie leaves to positions that have just
                // moved, so the stored result is treated as stale the same way.
                if (usingRowNumbers)
                {
                    resolvedIndexMap.Value = false;
                    manualInputKey.Value = null;
                }
            }
        }
        #endregion
        #endregion
        #endregion


    }
}
