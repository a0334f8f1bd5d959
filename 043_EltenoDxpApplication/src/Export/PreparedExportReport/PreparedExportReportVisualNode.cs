/*
 * A prepared-export-report node that stands for one visual, tracked by a fixed id. It stores a
 * cross-reference to the visual, a cached title, an icon and export settings (as JSON) as document
 * properties. Invariant keepers keep the title and icon in step with the referenced visual, and
 * try to re-bind a null reference by matching the stored id. While the reference is null, the node
 * reports an issue and yields no sheet results. Otherwise, each result is built from the visual in
 * the repeater cache's snapshot that has the same DocumentNodeId. GetObjectData writes the same
 * five properties that the deserializing constructor reads back.
 */
using Issue = Elteno.Dxp.Application.Export.PreparedExportReport.PreparedExportReport.Issue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;

using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityTypeAdded(33, 0)]
    internal class PreparedExportReportVisualNode : PreparedExportReportSheetNode
    {
        /// <summary>
        /// Public names that identify this node's properties in property triggers and in
        /// serialization.
        /// </summary>
        public abstract class PropertyNames : PreparedExportReportBaseNode.PropertyNames
        {
            protected PropertyNames() { }

            public static readonly PropertyName ExportSettings = DocumentNode.PropertyNames.CreatePropertyName("ExportSettings");
            public static readonly PropertyName VisualReference = DocumentNode.PropertyNames.CreatePropertyName("VisualReference");
            public static readonly PropertyName VisualTitle = DocumentNode.PropertyNames.CreatePropertyName("VisualTitle");
            public static readonly PropertyName Icon = DocumentNode.PropertyNames.CreatePropertyName("Icon");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }
            /// <summary>
            /// Name of the read-only id property; it stays private because only this node uses it,
            /// to guard and re-bind the reference.
            /// </summary>
            public static readonly PropertyName VisualId = DocumentNode.PropertyNames.CreatePropertyName("VisualId");
        }

        /// <summary>
        /// Settings are kept as a JSON string; the ExportSettings accessor converts them on every
        /// get and set.
        /// </summary>
        private readonly UndoableProperty<string> exportSettingsJson;
        /// <summary>
        /// Fixed at construction and never changed afterwards; the reference setter and the
        /// re-binding keeper both compare against it.
        /// </summary>
        private readonly Guid visualId;
        /// <summary>
        /// Its Value may be null, and every reader in this class checks for that before use.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<Visual> visualReference;
        private readonly UndoableProperty<string> visualTitle;
        private readonly UndoableProperty<string> icon;

        /// <summary>
        /// The visual must be non-null, since its Id, Title and Context are read directly.
        /// </summary>
        internal PreparedExportReportVisualNode(Visual visual)
        {
            CreateReadOnlyProperty(PrivatePropertyNames.VisualId, visual.Id, out visualId);
            CreateProperty(PropertyNames.VisualReference, out visualReference, visual);
            CreateProperty(PropertyNames.VisualTitle, out visualTitle, visual.Title);
            CreateProperty(PropertyNames.Icon, out icon, GetIconForVisual(visual));
            IVisualizationExportSettingsFactory visualFactory = visual.Context.GetService<ViewRegistry>().CreateView<IVisualizationExportSettingsFactory>(visual.InternalContent);
            // CreateView gives null when no settings factory fits the content, so the generic
            // defaults are used instead.
            VisualizationExportSettings exportSettings = visualFactory != null ? visualFactory.CreateDefault() : VisualizationExportSettings.CreateDefault();
            CreateProperty(PropertyNames.ExportSettings, out exportSettingsJson, exportSettings.ToBundle().ToJson());
        }

        internal PreparedExportReportVisualNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.VisualReference, out visualReference);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.VisualId, out visualId);
            DeserializeProperty(info, context, PropertyNames.VisualTitle, out visualTitle);
            DeserializeProperty(info, context, PropertyNames.Icon, out icon);
            DeserializeProperty(info, context, PropertyNames.ExportSettings, out exportSettingsJson);
        }

        public Visual VisualReference
        {
            get { return visualReference.Value; }
            private set
            {
                // Null is allowed so the reference can be cleared, but a non-null visual must
                // carry the id this node was built with; any other visual throws.
                if (value != null && value.Id != visualId)
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to assign different visual than this node was created with.");
                }
                visualReference.Value = value;
            }
        }

        internal VisualizationExportSettings ExportSettings
        {
            // Each get builds a new object from the JSON, so changes to the returned settings are
            // lost unless they are assigned back through the setter.
            get { return new VisualizationExportSettings(JsonBundle.Deserialize(exportSettingsJson.Value)); }
            // The value must be non-null because it is serialized at once.
            set { exportSettingsJson.Value = value.ToBundle().ToJson(); }
        }

        internal override bool HasEditableProperties
        {
            // Properties count as editable only while the reference resolves to a visual.
            get { return VisualReference != null; }
        }

        internal override string Title
        {
            get { return visualTitle.Value; }
        }

        internal string Icon
        {
            get { return icon.Value; }
        }

        internal override void UpdateContentAfterRepeaterHasExecuted()
        {
            // Only heat maps need work here: each dendrogram is updated only when it is flagged as
            // needing a refresh.
            if (VisualReference?.InternalContent is HeatMap heatmap)
            {
                if (heatmap.RowDendrogram.NeedsRefresh)
                {
                    heatmap.RowDendrogram.Update();
                }
                if (heatmap.ColumnDendrogram.NeedsRefresh)
                {
                    heatmap.ColumnDendrogram.Update();
                }
            }
        }

        /// <summary>
        /// The icon is either an image path or a base64 PNG. Null content gives null, and the Mod
        /// type gives the generic path. Content whose type lives in BarChart's assembly gives a
        /// path built from the type name, e.g. BarChart becomes
        /// Images/Visualizations/BarChart16x16.svg. Any other type uses the registered factory's
        /// image, and the result is null when the registry, factory or image is missing.
        /// </summary>
        internal static string GetIconForVisual(Visual visual)
        {
            if (visual.InternalContent == null)
            {
                return null;
            }

            if (VisualTypeIdentifiers.Mod.Equals(visual.TypeId))
            {
                return "Images/Visualizations/ModGeneric16x16.svg";
            }

            var content = visual.InternalContent;
            if (content.GetType().Assembly == typeof(BarChart).Assembly)
            {
                return Localization.Format("Images/Visualizations/{0}16x16.svg", content.GetType().Name);
            }

            var visualRegistry = visual.Context.GetService<VisualRegistry>();
            if (visualRegistry == null)
            {
                return null;
            }

            var visualFactory = visualRegistry.LookupFactory(visual.TypeId);
            if (visualFactory == null)
            {
                return null;
            }

            var image = visualFactory.Image;
            if (image == null)
            {
                return null;
            }

            // The stream is disposed once the PNG bytes have been encoded to the string.
            using (var stream = new ChunkedMemoryStream())
            {
                image.Save(stream, Elteno.Dxp.Drawing.SfImageFormat.Png);
                return stream.AsBase64String();
            }
        }

        internal override string GetNodeIcon()
        {
            return Icon;
        }

        /// <summary>
        /// As an iterator, this runs only when enumerated, and it yields at most one result.
        /// </summary>
        internal override IEnumerable<PreparedExportReportSheetResult> GetPreparedExportReportSheetResults(PreparedExportReportRepeaterResultCache cache)
        {
            PreparedExportReportSheetVisualResult result = null;
            if (VisualReference == null)
            {
                yield break;
            }

            Guid nodeId = VisualReference.DocumentNodeId;
            // The lambda sets the captured result; its return ends the page loop at the first page
            // holding a visual with the same DocumentNodeId.
            cache.Snapshot.Read(snapshotDocument =>
            {
                foreach (Page page in snapshotDocument.Pages)
                {
                    Visual matchingVisual = page.Visuals.FirstOrDefault(v => v.DocumentNodeId == nodeId);
                    if (matchingVisual != null)
                    {
                        // The context stack is cloned so that the result keeps the stack as it
                        // stands at this point, even if the cache's stack changes later.
                        result = new PreparedExportReportSheetVisualResult(this, Snapshot<Visual>.CreateFromSnapshotNode(matchingVisual), cache.ContextStack.Clone());
                        return;
                    }
                }
            });

            // When no page in the snapshot holds the visual, nothing is yielded.
            if (result == null)
            {
                yield break;
            }

            yield return result;
        }

        protected override ImmutableList<Issue> ComputeIssues()
        {
            // The only issue raised is a missing visual, so the list holds zero or one entry.
            var issues = new List<Issue>();
            if (VisualReference == null)
            {
                issues.Add(new Issue(this, Resources.PreparedExportReportIssueVisualHasBeenRemoved));
            }
            return new ImmutableList<Issue>(issues);
        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            // The base handlers are declared before this node adds its own keepers.
            base.DeclareInternalEventHandlers(eventManager);

            // If current visual reference is null, try to find a visual with matching ID
            eventManager.AddInvariantKeeperInitiallyNonDirty(
                new Executor(() =>
                {
                    if (VisualReference == null)
                    {
                        // Walks the pages of the owning Document; the first visual whose Id
                        // matches is assigned through the setter, so its id check passes.
                        foreach (Page page in Context.GetAncestor<Document>().Pages)
                        {
                            foreach (Visual visual in page.Visuals)
                            {
                                if (visual.Id == visualId)
                                {
                                    VisualReference = visual;
                                    return;
                                }
                            }
                        }
                    }
                }
            ),
                PrivatePropertyNames.VisualId,
                Trigger.CreatePropertyTrigger(this, PropertyNames.VisualReference)
            );

            // Whenever visual name is mutated, update property to match
            eventManager.AddInvariantKeeper(
                new Executor(() =>
                {
                    // The reference is read once so that the null check and the title copy use the
                    // same visual.
                    Visual visual = VisualReference;
                    if (visual != null)
                    {
                        // While the reference is null the title is left unchanged, so Title keeps
                        // the last known name of a missing visual.
                        visualTitle.Value = visual.Title;
                    }
                }),
                PropertyNames.VisualTitle,
                Trigger.CreateMutablePropertyTrigger<Visual>(this, PropertyNames.VisualReference, Visual.PropertyNames.Title)
            );

            // Whenever visual type is mutated, update the icon
            eventManager.AddInvariantKeeper(
                new Executor(() =>
                {
                    Visual visual = VisualReference;
                    if (visual != null)
                    {
                        // The icon is recomputed because a change of TypeId can change which of
                        // the icon cases applies.
                        icon.Value = GetIconForVisual(visual);
                    }
                }),
                PropertyNames.Icon,
                Trigger.CreateMutablePropertyTrigger<Visual>(this, PropertyNames.VisualReference, Visual.PropertyNames.TypeId)
            );
        }

        protected override Trigger GetIssuesChangedTrigger()
        {
            // Issues depend only on the reference, so a change to it is enough to recompute them.
            return Trigger.CreatePropertyTrigger(this, PropertyNames.VisualReference);
        }

        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base state is written first, then this node's five properties, which match those
            // the deserializing constructor reads.
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.VisualId, visualId);
            SerializeProperty(info, context, visualReference);
            SerializeProperty(info, context, visualTitle);
            SerializeProperty(info, context, icon);
            SerializeProperty(info, context, exportSettingsJson);
        }
    }
}
