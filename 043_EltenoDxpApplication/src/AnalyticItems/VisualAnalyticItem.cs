/*
 * Captures a visual's title, title visibility, type name, identity, annotations and serialized
 * content so a bookmark can store, reload and re-apply them. Create reuses a cached item when the
 * visual's current content hash still matches, otherwise it builds one from the live visual; the
 * XML constructor rebuilds the same state from a saved element. Several content versions may be
 * held, but only visualContentItem, the greatest version not newer than
 * PersistenceVersionAttribute.Current, is ever applied. Apply and AddTo install that content
 * through an updater, then set the title and replace the annotations. The bookmark cache is shared
 * between Create and Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// Class representing a bookmarkable visual.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class VisualAnalyticItem : AnalyticItem
    {
        private readonly bool showTitle;
        private readonly string title;
        private readonly string typeId;
        /// <summary>
        /// The single content item used by Apply, AddTo and AddToHash; null when nothing was
        /// captured or no stored version fits the running version.
        /// </summary>
        private readonly SerializedDocumentNodeAnalyticItem<VisualContent> visualContentItem;
        private readonly List<AnnotationAnalyticItem> annotations = new List<AnnotationAnalyticItem>();
        /// <summary>
        /// Every captured or read content version; all of them are visited and written back,
        /// including ones never applied.
        /// </summary>
        private readonly ImmutableList<SerializedDocumentNodeAnalyticItem<VisualContent>> visualContentItems;
        private readonly VisualContextItem visualContext;
        private readonly bool showAnnotations;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualAnalyticItem"/> class from an XmlElement.
        /// </summary>
        /// <param name="xmlElement">The XmlElement.</param>
        /// <param name="pageContext">Optional page context for backwards compatibility.</param>
        public VisualAnalyticItem(XmlElement xmlElement, PageContextItem pageContext, AnalyticItemSerializationContext context)
        {
            // Missing boolean attributes default to true, matching WriteToXmlCore, which omits
            // them when they equal true.
            this.showTitle = xmlElement.ReadAttribute("ShowTitle", true);
            this.title = xmlElement.ReadAttribute("Title");
            this.typeId = xmlElement.ReadAttribute("TypeId");
            this.showAnnotations = xmlElement.ReadAttribute("ShowAnnotations", true);

            var visualElement = xmlElement.SelectSingleNode("Visual") as XmlElement;
            if (visualElement != null)
            {
                // pageContext is forwarded so the visual's page can still be found when the nested
                // element carries no page information.
                this.visualContext = new VisualContextItem(visualElement, pageContext);
            }

            // Collects items from both the legacy element and VisualContents before any version
            // filtering.
            List<SerializedDocumentNodeAnalyticItem<VisualContent>> list = new List<SerializedDocumentNodeAnalyticItem<VisualContent>>();

            // Backwards compatibility for legacy file format. SerializedGraph contains visual content for the very first compatibility version implemented.
            var backwardsComp = xmlElement.SelectSingleNode("SerializedGraph") as XmlElement;
            if (backwardsComp != null)
            {
                #pragma warning disable CS0618 // Type or member is obsolete
                // The obsolete constructor is still needed to read the legacy element, hence the
                // suppressed warning.
                var vci = new SerializedDocumentNodeAnalyticItem<VisualContent>(backwardsComp, context);
                #pragma warning restore CS0618 // Type or member is obsolete
                list.Add(vci);
            }

            var specs = xmlElement.SelectSingleNode("VisualContents");
            if (specs != null)
            {
                foreach (var item in specs.ChildNodes)
                {
                    var element = item as XmlElement;
                    // Non-element children such as whitespace or comments fail the cast and are
                    // skipped.
                    if (element != null)
                    {
                        list.Add(new SerializedDocumentNodeAnalyticItem<VisualContent>(element, context));
                    }
                }
            }

            // Filter if a visual content was serialized with a missing or invalid version. Can happen for instance when we have a broken external serializer.
            this.visualContentItems = new ImmutableList<SerializedDocumentNodeAnalyticItem<VisualContent>>(list.Where(wci => wci.CompatibilityVersion.MajorVersion > 0));

            // Items newer than Current remain in visualContentItems so they are written back, but
            // are excluded here so they are never applied. In the Aggregate below, ties keep the
            // earlier item, and an empty list leaves visualContentItem null.
            var filteredList = this.visualContentItems.Where(wci => wci.CompatibilityVersion.IsLessThanOrEqual(PersistenceVersionAttribute.Current)).ToList();

            // The current logic when applying this bookmark will always use the spec with *greatest* version.
            this.visualContentItem = filteredList.Count == 0 ? null : filteredList.Aggregate((a, b) => a.CompatibilityVersion.IsGreaterThanOrEqual(b.CompatibilityVersion) ? a : b);

            var annotationsElement = xmlElement.SelectSingleNode("Annotations");
            if (annotationsElement != null)
            {
                foreach (var item in annotationsElement.ChildNodes)
                {
                    var element = item as XmlElement;
                    if (element != null)
                    {
                        this.annotations.Add(new AnnotationAnalyticItem(element));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the item from a live visual; forceCapture makes content capture happen even when
        /// the content does not opt in and suppresses the unsupported-type exception.
        /// </summary>
        private VisualAnalyticItem(Visual visual, bool forceCapture)
        {
            this.showTitle = visual.ShowTitle;
            this.title = visual.TitleExpression;
            this.typeId = visual.TypeId.Name;
            this.visualContext = new VisualContextItem(visual);
            this.showAnnotations = visual.ShowAnnotations;
            foreach (var item in visual.Annotations)
            {
                this.annotations.Add(new AnnotationAnalyticItem(item));
            }

            var vcis = new List<SerializedDocumentNodeAnalyticItem<VisualContent>>();
            // Without capture, visualContentItem stays null and applying the bookmark restores
            // only title and annotations.
            if (forceCapture || visual.InternalContent.IncludeInBookmark)
            {
                // The Current version is created first and is the one that will be applied; later
                // versions only add extra copies.
                this.visualContentItem = CreateSerializedDocumentNodeAnalyticItem(visual, forceCapture, PersistenceVersionAttribute.Current);
                if (this.visualContentItem != null)
                {
                    vcis.Add(this.visualContentItem);
                }

                var preferenceManager = visual.GetService<PreferenceManager>();
                // Extra copies, one per compatibility version, are saved only when the
                // SaveCompatibilityVersion preference is on and a PreferenceManager service
                // exists.
                if (preferenceManager != null && preferenceManager.GetPreference<ApplicationPreferences>().SaveCompatibilityVersion)
                {
                    foreach (var version in PersistenceVersionAttribute.CompatibilityVersions.Select(kvp => kvp.Value))
                    {
                        var typeAddedAttribute = PersistenceCompatibilityTypeAddedAttribute.Get(visual.InternalContent.GetType());
                        // A version older than the one the content type was added in is skipped; a
                        // type with no attribute is captured for every version.
                        if (typeAddedAttribute == null ||
                            version.IsGreaterThanOrEqual(typeAddedAttribute.MajorVersion, typeAddedAttribute.MinorVersion))
                        {
                            var vci = CreateSerializedDocumentNodeAnalyticItem(visual, forceCapture, version);
                            if (vci != null)
                            {
                                vcis.Add(vci);
                            }
                        }
                    }
                }
            }

            this.visualContentItems = new ImmutableList<SerializedDocumentNodeAnalyticItem<VisualContent>>(vcis);
        }

        /// <summary>
        /// Gets the context item identifying the visual.
        /// </summary>
        public VisualContextItem VisualContext
        {
            get { return this.visualContext; }
        }

        /// <summary>
        /// Create a <see cref="VisualAnalyticItem"/> from a <see cref="Visual"/>.
        /// </summary>
        /// <param name="visual">The visual.</param>
        /// <param name="bookmarkManager">The bookmark manager.</param>
        /// <param name="properties">The bookmark properties.</param>
        /// <returns>The created analytic item.</returns>
        public static VisualAnalyticItem Create(Visual visual, BookmarkManager bookmarkManager, Bookmark.Properties properties)
        {
            VisualAnalyticItem cachedItem;
            SerializedDocumentNodeAnalyticItem<VisualContent> cachedVisualContent;

            // Reuse needs both the visual's item and its content's item cached, and their content
            // hashes equal, so any content change forces a fresh capture. A cached item without
            // content is never reused.
            if (bookmarkManager.AnalyticItemCache.TryGetAnalyticItem(visual, out cachedItem)
                && bookmarkManager.AnalyticItemCache.TryGetAnalyticItem(visual.InternalContent, out cachedVisualContent)
                && cachedItem.visualContentItem != null
                && cachedItem.visualContentItem.Hash == cachedVisualContent.Hash)
            {
                return cachedItem;
            }

            VisualAnalyticItem analyticItem = new VisualAnalyticItem(visual, properties.ForceCaptureOfVisuals);
            // Registering lets later Create calls for an unchanged visual return this same
            // instance.
            bookmarkManager.AnalyticItemCache.RegisterAnalyticItem(visual, analyticItem);

            return analyticItem;
        }

        /// <summary>
        /// Applied the analytic item by invoking the appropriate method of the visitor passed in.
        /// </summary>
        /// <param name="visitor">The visitor to apply.</param>
        public override void Accept(AnalyticItemVisitor visitor)
        {
            // Visits this item, then the visual context, then every content version, not only the
            // applied one.
            visitor.Visit(this);
            this.VisualContext.Accept(visitor);

            foreach (var item in this.visualContentItems)
            {
                item.Accept(visitor);
            }
        }

        /// <summary>
        /// Applies the analytic item to a visual.
        /// </summary>
        /// <param name="visual">The visual to apply to.</param>
        /// <param name="context">The context to use when looking up objects to apply to.</param>
        public void Apply(Visual visual, BookmarkApplyContext context)
        {
            if (context.BookmarkShouldBeApplied)
            {
                VisualAnalyticItem cachedItem;
                // If this exact item, judged by Hash, was already registered for the visual by an
                // earlier Apply, nothing is done again.
                if (context.AnalyticItemCache.TryGetAnalyticItem(visual, out cachedItem) && cachedItem.Hash == this.Hash)
                {
                    return;
                }
            }

            // With no stored content, the title and annotation steps still run, so such bookmarks
            // restore only those settings.
            var updateAnnotations = this.visualContentItem == null;

            if (this.visualContentItem != null)
            {
                // Content is only applied to a visual of the same type, compared by type name.
                if (this.typeId == visual.TypeId.Name)
                {
                    if (this.visualContentItem.Apply(visual.InternalContent, this.GetUpdater(visual), context))
                    {
                        updateAnnotations = true;
                    }
                    else
                    {
                        // When content application fails, updateAnnotations stays false, so title
                        // is not set and the item is not cached, but annotations are still applied
                        // below.
                        context.ReportIssue(Resources.BookmarkApplyIssueTheVisualizationConfigurationCannotBeApplied, visual.Title);
                    }
                }
                else
                {
                    var typeName = this.typeId;
                    // Looks up a friendlier display name for the stored type among plot types;
                    // with no match the raw type name is reported.
                    foreach (var plotType in Enum.GetValues(typeof(PlotType)))
                    {
                        var typeId = VisualTypeIdentifiers.FromPlotType((PlotType)plotType);
                        if (typeId.Name == this.typeId)
                        {
                            typeName = typeId.DisplayName;
                            break;
                        }
                    }

                    context.ReportIssue(Resources.BookmarkApplyIssueTheVisualizationConfigurationCannotBeAppliedTypeChange, visual.Title, typeName, visual.TypeId.DisplayName);
                }
            }

            if (updateAnnotations && context.BookmarkShouldBeApplied)
            {
                visual.TitleExpression = this.title;
                visual.ShowTitle = this.showTitle;

                // Caching after a successful apply is what lets the early return above skip
                // repeated applications.
                context.AnalyticItemCache.RegisterAnalyticItem(visual, this);
            }

            if (context.BookmarkShouldBeApplied)
            {
                this.ApplyAnnotations(visual);
            }
        }

        /// <summary>
        /// Adds a visual representation of a stored visual in the specified page.
        /// </summary>
        /// <param name="page">The page to add the visual to.</param>
        /// <param name="context">The context to use when adding the visual.</param>
        /// <returns>The added visual, in case the visual could be added, otherwise <code>null</code>.</returns>
        public Visual AddTo(Page page, BookmarkApplyContext context)
        {
            // Without content there is nothing to build the new visual from, so no visual is
            // added.
            if (this.visualContentItem == null)
            {
                return null;
            }

            // The factory is found by type name; a type the registry no longer knows yields null
            // and leaves the page unchanged.
            VisualFactory factory = page.Context.GetService<VisualRegistry>().Factories.FirstOrDefault(f => f.TypeId.Name == this.typeId);
            if (factory == null)
            {
                return null;
            }

            Visual visual = page.Visuals.AddNew(factory.TypeId);
            // The result of Apply is not checked here; the visual is returned even if content
            // application reports failure.
            this.visualContentItem.Apply(visual.InternalContent, this.GetUpdater(visual), context);

            visual.TitleExpression = this.title;
            visual.ShowTitle = this.showTitle;

            this.ApplyAnnotations(visual);

            return visual;
        }

        /// <summary>
        /// Tries to retrieve the visual matching the references of this analytic item.
        /// </summary>
        /// <param name="document">The document to retrieve the visual from.</param>
        /// <param name="applyContext">The apply context.</param>
        /// <param name="visual">The visual to apply the analytic item on.</param>
        /// <returns><c>true</c> if a matching visual was found, otherwise <c>false</c>.</returns>
        public bool TryGetVisual(Document document, BookmarkApplyContext applyContext, out Visual visual)
        {
            // Resolves through the stored page context and then the visual's document node id.
            visual = this.VisualContext.GetObjectToBind(document, applyContext);
            return visual != null;
        }

        /// <summary>
        /// Only the applied content version contributes to the hash, so extra compatibility copies
        /// do not change it.
        /// </summary>
        internal override void AddToHash(HashValueBuilder hash)
        {
            hash.Add(this.title);
            hash.Add(this.showTitle);
            hash.Add(this.typeId);
            this.VisualContext.AddToHash(hash);
            if (this.visualContentItem != null)
            {
                this.visualContentItem.AddToHash(hash);
            }

            hash.Add(this.showAnnotations);
            if (this.annotations.Count > 0)
            {
                foreach (var item in this.annotations)
                {
                    // Annotation hashes are added in list order, so reordering annotations changes
                    // the hash.
                    hash.Add(item.Hash);
                }
            }
        }

        /// <summary>
        /// Writes the data to an XmlWriter. To make sure your data is readable later using the corresponding
        /// constructor, please update the version number. Since this version number belongs to the bookmark
        /// file format, it's important that you remember to update the file format version number as well.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement("Visual");
            writer.WriteAttributeString("Title", XmlStringConvert.Encode(this.title));
            writer.WriteAttributeIfNotDefault("ShowTitle", this.showTitle, true);
            writer.WriteAttributeString("TypeId", XmlStringConvert.Encode(this.typeId));
            writer.WriteAttributeIfNotDefault("ShowAnnotations", this.showAnnotations, true);

            // Passing false omits page information here; the reading constructor gets it from its
            // pageContext argument or the parent element.
            this.VisualContext.WriteToXml(writer, false);

            SerializedDocumentNodeAnalyticItem<VisualContent> visualContentItemFor70 = null;
            // When the 7.0 file format is among the compatibility versions, the item whose major
            // version is 18 is written directly inside Visual, before VisualContents.
            if (PersistenceVersionAttribute.CompatibilityVersions.Any(kvp => FileMetadata.FileFormatVersion70.Equals(kvp.Key, StringComparison.Ordinal)))
            {
                visualContentItemFor70 = this.visualContentItems.FirstOrDefault(vci => vci.CompatibilityVersion.MajorVersion == 18);
                if (visualContentItemFor70 != null)
                {
                    visualContentItemFor70.WriteToXml(writer);
                }
            }

            // That item is excluded here so it is not written twice.
            writer.WriteElement("VisualContents", this.visualContentItems.Where(vci => vci != visualContentItemFor70));
            writer.WriteElement("Annotations", this.annotations);

            writer.WriteEndElement();
        }

        private static void EnsureColumnRemoved(DataColumn dataColumn)
        {
            if (dataColumn != null)
            {
                // Removes the column from the collection that owns it; a null column is ignored.
                dataColumn.Context.GetAncestor<DataColumnCollection>().Remove(dataColumn);
            }
        }

        private static SerializedDocumentNodeAnalyticItem<VisualContent> CreateSerializedDocumentNodeAnalyticItem(Visual visual, bool forceCapture, PersistenceVersionAttribute compatibilityVersion)
        {
            var contextItemTypes = new Set<Type>();
            // The constructor fills contextItemTypes with types it could not create context items
            // for; an empty set means the capture is complete.
            var vci = new SerializedDocumentNodeAnalyticItem<VisualContent>(visual.InternalContent, contextItemTypes, compatibilityVersion);

            if (contextItemTypes.Count > 0)
            {
                if (!(visual.InternalContent is CustomVisual) && !(visual.InternalContent is VisualStandIn) && !forceCapture)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Could not create context items for the following types: ");
                    foreach (var type in contextItemTypes)
                    {
                        sb.Append(type.FullName);
                        sb.Append(',');
                    }

                    sb.Remove(sb.Length - 1, 1);
                    throw ExceptionHelper.NotImplemented(sb.ToString());
                }
            }
            else
            {
                return vci;
            }

            return null;
        }

        private void ApplyAnnotations(Visual visual)
        {
            // Replaces all existing annotations rather than merging with them.
            visual.ShowAnnotations = this.showAnnotations;
            visual.Annotations.Clear();
            foreach (var annotation in this.annotations)
            {
                visual.Annotations.Add(annotation);
            }
        }

        /// <summary>
        /// Returns the action that installs deserialized content into the visual.
        /// </summary>
        private Action<VisualContent> GetUpdater(Visual visual)
        {
            if (this.typeId == VisualTypeIdentifiers.HeatMap.Name)
            {
                return documentNode =>
                {
                    // The prune columns are read before the content is detached, since once
                    // InternalContent is null they can no longer be reached through the visual.
                    HeatMap heatMap = (HeatMap)visual.InternalContent;

                    // Note: The following is a workaround for HeatMap, in order to force clean up of prune columns.
                    DataColumn rowColumn = heatMap.RowDendrogram.Pruning.PruneColumn;
                    DataColumn columnColumn = heatMap.ColumnDendrogram.Pruning.PruneColumn;

                    // Detaching first and then removing the columns ensures they are gone before
                    // the new content is assigned.
                    visual.InternalContent = null;

                    EnsureColumnRemoved(rowColumn);
                    EnsureColumnRemoved(columnColumn);

                    visual.InternalContent = documentNode;
                };
            }

            // Every other visual type simply has its content replaced.
            return documentNode => visual.InternalContent = documentNode;
        }
    }
}
