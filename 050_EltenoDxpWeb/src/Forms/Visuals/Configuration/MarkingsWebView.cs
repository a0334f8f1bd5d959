/*
 * Backs a web configuration page that lists the document's markings and lets it create, rename,
 * recolor, remove or set a default marking, or jump to a visualization. GetSettings builds one
 * snapshot per marking. Each snapshot holds its color as HTML, whether it is the default, menus of
 * the visuals that use it or are limited by it grouped by page, and how it relates to the visuals
 * picked in a multi-select view. Those picks are cached as document node ids in
 * selectedVisualizations. The cache is rebuilt when the nodes multi-select view reports a change,
 * which cancels pending reads and raises Update. Document changes matched by GetMarkingsTrigger
 * also raise Update, so the page reads the settings again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    /// <summary>
    /// web based UI for a marking configuration page.
    /// </summary>
    internal class MarkingsWebView : Typed.TypedWebView<Document, IdInitSettings>
    {
        /// <summary>
        /// Source of the change event that makes the cached selection be rebuilt; subscribed in the
        /// constructor.
        /// </summary>
        private readonly ConfigurableNodesMultiSelectWebView configurableNodesMultiSelectWebView;
        /// <summary>
        /// Its SelectSet supplies the visual ids that SetSelectedVisualizations resolves.
        /// </summary>
        private readonly ConfigurableMultiSelectWebView configurableMultiSelectWebView;
        /// <summary>
        /// DocumentNodeIds of the selected visuals plus every VisualContent nested under them;
        /// replaced whole on each rebuild and filtered against the document by GetMarkings.
        /// </summary>
        private Guid[] selectedVisualizations;

        public MarkingsWebView(Document document, ConfigurableNodesMultiSelectWebView configurableNodesMultiSelectWebView, ConfigurableMultiSelectWebView configurableMultiSelectWebView) : base(document, false)
        {
            this.configurableNodesMultiSelectWebView = configurableNodesMultiSelectWebView;
            this.configurableMultiSelectWebView = configurableMultiSelectWebView;
            // Runs after both fields are assigned because it reads the multi-select view. It fills
            // the cache before any GetSettings call, since GetMarkings enumerates it directly.
            SetSelectedVisualizations();

            this.configurableNodesMultiSelectWebView.OnMultiSelectSetChange += OnSelectedNodesChanged;
            // Any document change matched by the composite trigger raises Update so the page
            // re-reads.
            AddEventHandler(OnChanged, GetMarkingsTrigger(document));
        }

        public override IdInitSettings InitializationArg => new IdInitSettings { Id = Id };

        public override string InitializationFunction => "Elteno.Visuals.Markings.initialize";

        [Typed.Modify]
        public void ChangeColor(Marking marking, string color)
        {
            // The page sends the color as an HTML string such as "#FF0000", which FromHtml turns
            // into a Color; the id, not the passed object, picks the document marking.
            MarkingFromId(marking.Id).Color = ColorTranslator.FromHtml(color);
            AnalysisApplication.LogAction(AnalysisAction.ChangeMarkingColor, true, marking.Name);
        }

        [Typed.Modify]
        public bool ChangeName(Marking marking, string newName, string origin)
        {
            // Validate returns an empty string when the name is acceptable and a message
            // otherwise. The marking's own current name counts as free, so renaming it to itself
            // passes.
            if (string.IsNullOrEmpty(Validate(newName, marking.Name, GetTakenNames(Model))))
            {
                DataMarkingSelection markingFromId = MarkingFromId(marking.Id);
                if (markingFromId != null)
                {
                    // Logged before the assignment so the log receives both the old and the new
                    // name.
                    AnalysisApplication.LogAction(AnalysisAction.RenameMarking, true, markingFromId.Name, newName, origin);
                    markingFromId.Name = newName;
                    return true;
                }
            }

            // False when validation fails or no document marking has the id.
            return false;
        }

        [Typed.Modify]
        public void Create()
        {   
            // Computed against the names present now, before the transaction adds the new marking.
            string name = GetUniqueName(Web.WebControlResources.MarkingTitleBasic);
            // Adding and coloring run in one transaction so the new marking and its color form one
            // change.
            Model.Transactions.ExecuteTransaction(() =>
            {
                Model.Data.Markings.Add(name);

                // The list includes the marking just added, with whatever color it has at that
                // point, together with every other marking's color.
                List<Color> colorsInUse = new List<Color>(Model.Data.Markings.Count);
                foreach (var marking in Model.Data.Markings)
                {
                    colorsInUse.Add(marking.Color);
                }

                // Last() reaches the marking that Add appended above.
                Model.Data.Markings.Last().Color = ColorPalette.SelectColor(ColorPalette.MarkingPaletteColors, colorsInUse);
                AnalysisApplication.LogAction(AnalysisAction.CreateMarking, true, name);
            });
        }

        [Typed.Read]
        public Markings GetSettings(Operation operation)
        {
            // The operation decides how each marking's IsUsed flag is judged; see IsMarkingUsed.
            return new Markings(Id, GetMarkings(Model, operation));
        }

        [Typed.Modify]
        public void Remove(Marking marking)
        {
            // The last remaining marking is never removed; the call returns without logging.
            if (Model.Data.Markings.Count == 1)
            {
                return;
            }

            AnalysisApplication.LogAction(AnalysisAction.DeleteMarking, true, marking.Name);
            Model.Data.Markings.Remove(MarkingFromId(marking.Id));
        }

        [Typed.Modify]
        public void SetActiveVisualization(Guid visualizationId)
        {
            // Only visuals placed directly in a page's Visuals are searched, not ones nested
            // inside another visual. An id with no match leaves the active page and visual
            // unchanged.
            VisualContent visualContent = Model.Pages.SelectMany(p => p.Visuals.Select(v => v.As<VisualContent>()).Where(v => v != null)).FirstOrDefault(v => v.DocumentNodeId.Equals(visualizationId));
            if(visualContent != null)
            {
                Page page = visualContent.GetAncestor<Page>();
                // The page is made active first, then the visual within that page.
                this.Model.ActivePageReference = page;
                page.ActiveVisualReference = visualContent.Visual;
            }
        }

        [Typed.Modify]
        public void SetAsDefault(Marking marking)
        {
            // Looked up by id; no match sets the reference to null.
            Model.Data.Markings.DefaultMarkingReference = MarkingFromId(marking.Id);
        }

        [Typed.Modify]
        public string ValidateName(Marking marking, string newName)
        {
            // If no marking has the id, originalName is null, so any name already taken is
            // rejected.
            string originalName = Model.Data.Markings.FirstOrDefault(x => x.DocumentNodeId == marking.Id)?.Name;
            return Validate(newName, originalName, GetTakenNames(Model));
        }

        internal static Trigger GetMarkingsTrigger(Document document)
        {
            // Fires on changes to the item list of every VisualizationFilteringCollection under
            // the document.
            Trigger visualizationFilterTrigger = Trigger.CreateSubTreeTrigger(document, typeof(VisualizationFilteringCollection), VisualizationFilteringCollection.PropertyNames.Items);
            // Covers markings being added or removed, the default being switched, and any marking
            // being renamed or recolored.
            Trigger markingsTrigger = Trigger.CreateCompositeTrigger(new []
            {
                Trigger.CreatePropertyTrigger(document.Data.Markings, DataMarkingSelectionCollection.PropertyNames.Items, DataMarkingSelectionCollection.PropertyNames.DefaultMarkingReference),
                Trigger.CreateSubTreeTrigger(document.Data.Markings, typeof(DataMarkingSelection), DataSelection.PropertyNames.Name, DataMarkingSelection.PropertyNames.Color)
            });

            // Joins everything the page shows: markings, filtering items, the active visual and
            // marking, which marking each visualization data uses, visual titles and page titles.
            return Trigger.CreateCompositeTrigger(new []
            {
                markingsTrigger,
                visualizationFilterTrigger,
                Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActiveVisualReference, Document.PropertyNames.ActiveMarkingSelectionReference),
                Trigger.CreateSubTreeTrigger(document, typeof(VisualizationData), VisualizationData.PropertyNames.MarkingReference),
                Trigger.CreateSubTreeTrigger(document, typeof(Visual), Visual.PropertyNames.Title),

                //Update when page is added/removed/renamed
                Trigger.CreateSubTreeTrigger(document.Pages, typeof(Page), Page.PropertyNames.Title)
            });
        }

        private static IEnumerable<VisualContent> GetVisualContentsInDocument(Document documentSnapShot)
        {
            List<VisualContent> visualizations = new List<VisualContent>();
            // Walks every VisualContent at any depth under the pages, nested ones included, unlike
            // the top-level lookups that read only Page.Visuals.
            documentSnapShot.Pages.ForEachNodeInSubTree<VisualContent>(vis => visualizations.Add(vis));

            return visualizations;
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
            // Requests from the base class are answered with the same Update event as document
            // changes; isStreaming is not consulted.
            TriggerEvent(Events.Update);
        }

        private static IList<string> GetTakenNames(Document document)
        {
            List<string> names = new List<string>();
            foreach (var marking in document.Data.Markings)
            {
                names.Add(marking.Name);
            }

            return names;
        }

        private static bool IsMarkingUsed(VisualContent[] selectedVisualizations, DataMarkingSelection marking, Operation operation)
        {
            // For AddMarkingLimitation a visual counts only if it is a Visualization whose data is
            // limited by the marking. For ChangeMarking it counts if its marking is this one. All
            // on an empty array is true, so with nothing selected every marking reports IsUsed.
            Func<VisualContent, bool> markingUsedPredicate = operation == Operation.AddMarkingLimitation
                ? (visualContent => visualContent is Visualization vis && vis.Data.IsLimitedBy(marking))
                : (Func<VisualContent, bool>)(visualContent => VisualContent.GetMarking(visualContent) == marking);
            return selectedVisualizations.All(markingUsedPredicate);
        }

        private static string Validate(string newName, string originalName, IList<string> takenNames)
        {
            // Trimmed first, so "   " counts as empty and " Marking " is checked as "Marking".
            newName = newName.Trim();

            if (newName.Length == 0)
            {
                return WebControlResources.DataSelectionNamingNameIsEmpty;
            }

            // The comparison is ordinal and case-sensitive, so "marking" does not clash with
            // "Marking". A name equal to the original is allowed even though it is in takenNames.
            if (newName != originalName && takenNames.Contains(newName))
            {
                return WebControlResources.DataSelectionNamingNameNotUnique;
            }

            // The empty string is the success signal for ChangeName and for the page.
            return string.Empty;
        }

        private Marking[] GetMarkings(Document documentSnapshot, Operation operation)
        {
            // Top-level means directly in a page's Visuals; ToDictionary throws if two share a
            // DocumentNodeId.
            Dictionary<Guid, VisualContent> topLevelVisualizations = documentSnapshot.Pages
                .SelectMany(p => p.Visuals.Select(v => v.As<VisualContent>()).Where(v => v != null))
                .ToDictionary(vis => vis.DocumentNodeId, vis => vis);
            
            // Visuals at any depth, used to resolve cached selection ids and to scan usage per
            // marking.
            Dictionary<Guid, VisualContent> allVisualizations = GetVisualContentsInDocument(documentSnapshot).ToDictionary(vis => vis.DocumentNodeId, vis => vis);
            // Stored ids that are no longer present in the document, because a selected chart was
            // removed after the selection was last read, are skipped.
            VisualContent[] selectedVisualizations = this.selectedVisualizations
                .Where(documentNodeId => allVisualizations.ContainsKey(documentNodeId))
                .Select(documentNodeId => allVisualizations[documentNodeId])
                .ToArray();

            return documentSnapshot.Data.Markings
                .Select(marking =>
                {
                    // For each marking every visual in the document is scanned. Those whose
                    // marking is this one go to usedBy, and those whose data is limited by it go
                    // to limitedBy; a visual can land in both.
                    var limitedByVisualizations = new Set<VisualContent>();
                    var usedByVisualizations = new Set<VisualContent>();
                    foreach (VisualContent vis in allVisualizations.Values)
                    {
                        if (Equals(VisualContent.GetMarking(vis), marking))
                        {
                            usedByVisualizations.Add(vis);
                        }

                        // The null-conditional plus == true makes a Visualization without data
                        // count as not limited.
                        if (vis is Visualization visualization && visualization.Data?.IsLimitedBy(marking) == true)
                        {
                            limitedByVisualizations.Add(vis);
                        }
                    }

                    //All selected visualizations is using or limited by marking
                    bool isUsed = IsMarkingUsed(selectedVisualizations, marking, operation);

                    // The limited-by menu fills the Usages slot and the used-by menu the
                    // DefaultMarkings slot. The three flags are: all selected pass the operation's
                    // test, any selected uses it, and any selected is limited by it.
                    return new Marking(
                        marking.DocumentNodeId,
                        marking.Name,
                        Equals(documentSnapshot.Data.Markings.DefaultMarkingReference, marking),
                        ColorTranslator.ToHtml(marking.Color),
                        Web.Forms.Visuals.Configuration.MarkingsWebView.UsageMenu.Create(limitedByVisualizations, topLevelVisualizations),
                        Web.Forms.Visuals.Configuration.MarkingsWebView.UsageMenu.Create(usedByVisualizations, topLevelVisualizations),
                        isUsed,
                        IsUsedBySelection(selectedVisualizations, marking),
                        IsLimitedBySelection(selectedVisualizations, marking));
                }).ToArray();
        }

        private static bool IsUsedBySelection(VisualContent[] selectedVisualizations, DataMarkingSelection marking)
        {
            // Any, so one selected visual using the marking is enough; false when nothing is
            // selected.
            return selectedVisualizations.Any(visualContent => VisualContent.GetMarking(visualContent) == marking);
        }

        private static bool IsLimitedBySelection(VisualContent[] selectedVisualizations, DataMarkingSelection marking)
        {
            // Only Visualization instances can be limited; other content counts as false.
            return selectedVisualizations.Any(visualContent => visualContent is Visualization visualization && visualization.Data.IsLimitedBy(marking));
        }

        private string GetUniqueName(string suggestedName)
        {
            // Checked against the names of all markings currently in the document.
            return NameString.CreateUniqueName(suggestedName, GetTakenNames(Model));
        }

        private DataMarkingSelection MarkingFromId(Guid markingId)
        {
            // Null when no marking has the id.
            return Model.Data.Markings.FirstOrDefault(s => s.DocumentNodeId.Equals(markingId));
        }

        private void OnChanged()
        {
            TriggerEvent(Events.Update);
        }

        private void OnSelectedNodesChanged()
        {
            // Pending reads are cancelled before the cache is rebuilt, then Update asks the page
            // to read again with the new selection.
            CancelAllReadOperations();
            SetSelectedVisualizations();
            OnChanged();
        }

        private void SetSelectedVisualizations()
        {
            Document document = Model.GetService<Document>();
            Set<Guid> selectedSet = new Set<Guid>();
            // Ids are matched only against visuals on the active page; ids not found there, or any
            // id when no page is active, are skipped.
            configurableMultiSelectWebView.SelectSet.ForEach(guid =>
            {
                var vis = document.ActivePageReference?.Visuals.FirstOrDefault(vis => vis.Id == guid);
                if (vis == null)
                {
                    return;
                }

                // The id of the visual's internal content is stored, not the visual's own Id,
                // because GetMarkings resolves entries by DocumentNodeId. The subtree walk that
                // follows also adds nested content, so markings reached through wrappers count as
                // selected.
                selectedSet.Add(vis.InternalContent.DocumentNodeId);

                //Transitive marking references for mods and wrappers
                vis.ForEachNodeInSubTree<VisualContent>(vis => selectedSet.Add(vis.DocumentNodeId));
            });

            // The set drops duplicates, for example when the subtree walk reaches content already
            // added.
            selectedVisualizations = selectedSet.ToArray();
        }

        [Typed.TypedEvents]
        public static class Events
        {
            /// <summary>
            /// Raised for every refresh; the page reacts by calling GetSettings again.
            /// </summary>
            public static readonly Typed.TypedEvent Update = new Typed.TypedEvent(nameof(Update));
        }

        /// <summary>
        /// Payload of GetSettings: the view's id and one Marking per document marking, in document
        /// order.
        /// </summary>
        internal class Markings
        {
            public Markings(Guid id, Marking[] items)
            {
                Id = id;
                Items = items;
            }

            public Guid Id { get; }

            public Marking[] Items { get; }
        }

        /// <summary>
        /// Read-only snapshot sent to the page; Color holds the ColorTranslator.ToHtml form.
        /// </summary>
        internal class Marking
        {
            public Marking(
                Guid id,
                string name,
                bool isDefault,
                string color,
                UsageMenu usages,
                UsageMenu defaultMarkings,
                bool isUsed,
                bool isUsedBySelectedVisualization,
                bool isLimitedBySelectedVisualization)
            {
                Id = id;
                Name = name;
                IsDefault = isDefault;
                Color = color;
                Usages = usages;
                DefaultMarkings = defaultMarkings;
                IsUsed = isUsed;
                IsUsedBySelectedVisualization = isUsedBySelectedVisualization;
                IsLimitedBySelectedVisualization = isLimitedBySelectedVisualization;
            }

            public string Color { get; }

            /// <summary>
            /// GetMarkings fills this with the menu of visuals that use the marking.
            /// </summary>
            public UsageMenu DefaultMarkings { get; }

            public Guid Id { get; }

            public bool IsDefault { get; }

            public bool IsUsed { get; }

            public string Name { get; }

            /// <summary>
            /// GetMarkings fills this with the menu of visuals whose data is limited by the
            /// marking.
            /// </summary>
            public UsageMenu Usages { get; }

            public bool IsUsedBySelectedVisualization { get; }

            public bool IsLimitedBySelectedVisualization { get; }
        }

        internal class UsageMenu
        {
            public static UsageMenu Create(Set<VisualContent> visualizations, Dictionary<Guid, VisualContent> topLevelVisualizations)
            {
                // Groups the visuals first by page, then by top-level visual; UsageCount sums the
                // per-page counts.
                Dictionary<Page, PageNode> pageNodes = PageNode.CreateMenuNodes(visualizations, topLevelVisualizations);
                List<PageMenu> pageMenus = new List<PageMenu>();
                foreach (PageNode pageNode in pageNodes.Values)
                {
                    pageMenus.Add(pageNode.ToPageMenu());
                }

                return new UsageMenu(pageMenus.ToArray(), GetUsageCount(pageNodes));
            }

            private static int GetUsageCount(Dictionary<Page, PageNode> pageNodes)
            {
                int usageCount = 0;
                foreach (PageNode pageNode in pageNodes.Values)
                {
                    usageCount += pageNode.GetUsageCount();
                }

                return usageCount;
            }

            /// <summary>
            /// Leaves Pages null and UsageCount zero.
            /// </summary>
            public UsageMenu() { }

            private UsageMenu(PageMenu[] pages, int usageCount)
            {
                this.Pages = pages;
                this.UsageCount = usageCount;
            }

            public int UsageCount { get; }

            public PageMenu[] Pages { get; }

            private class PageNode
            {
                private PageNode(Page page)
                {
                    this.Page = page;
                    this.Children = new Dictionary<VisualContent, IList<VisualContent>>();
                }

                private Page Page { get; }

                /// <summary>
                /// The key is a top-level visual. The value lists matched nested visuals under it,
                /// and an empty list means the top-level visual matched itself.
                /// </summary>
                private IDictionary<VisualContent, IList<VisualContent>> Children { get; }


                public PageMenu ToPageMenu()
                {
                    List<VisualizationMenu> visualizationChildren = new List<VisualizationMenu>();
                    foreach (var visualizationPair in this.Children)
                    {
                        VisualContent visualContent = visualizationPair.Key;
                        IList<VisualContent> visualizationLayer = visualizationPair.Value;
                        visualizationChildren.Add(VisualizationMenu.Create(visualContent, visualizationLayer));
                    }

                    return new PageMenu(Page.Title, Page.Id, visualizationChildren.ToArray());
                }

                public int GetUsageCount()
                {
                    int usageCount = 0;
                    foreach (var visualizationPair in Children)
                    {
                        IList<VisualContent> visualizationNodes = visualizationPair.Value;
                        // Nested matches each count once; a top-level visual with none counts as
                        // one. For example, two nested matches under one chart plus one other
                        // matching chart give 3.
                        usageCount += visualizationNodes.Count > 0 ? visualizationNodes.Count : 1;
                    }

                    return usageCount;
                }

                public static Dictionary<Page, PageNode> CreateMenuNodes(Set<VisualContent> visualizations, Dictionary<Guid, VisualContent> topLevelVisualizations)
                {
                    var mappedPages = new Dictionary<Page, PageNode>();
                    foreach (VisualContent viss in visualizations)
                    {
                        // Visuals with no Page ancestor are left out of the menu and the count.
                        Page page = viss.Context.GetAncestor<Page>();
                        if (page == null)
                        {
                            continue;
                        }
                        if (!mappedPages.ContainsKey(page))
                        {
                            mappedPages.Add(page, new PageNode(page));
                        }

                        PageNode pageNode = mappedPages[page];

                        // A directly matched top-level visual gets an empty list and is not looked
                        // at for ancestors.
                        if (topLevelVisualizations.ContainsKey(viss.DocumentNodeId))
                        {
                            //top level visualizations only go one level breadth
                            pageNode.Children.Add(viss, new List<VisualContent>());
                            continue;
                        }

                        // A nested visual is grouped under the VisualContent ancestor this
                        // returns; with none, it is dropped.
                        VisualContent topLevelVis = viss.Context.GetAncestor<VisualContent>();
                        if (topLevelVis != null)
                        {
                            if (!pageNode.Children.TryGetValue(topLevelVis, out IList<VisualContent> usages))
                            {
                                usages = new List<VisualContent>();
                                pageNode.Children.Add(topLevelVis, usages);
                            }

                            usages.Add(viss);
                        }
                    }

                    return mappedPages;
                }
            }
        }

        internal class PageMenu
        {
            public PageMenu(string pageTitle, Guid pageId, VisualizationMenu[] children)
            {
                this.PageTitle = pageTitle;
                this.PageId = pageId;
                this.Children = children;
            }

            public string PageTitle { get; }
            
            public Guid PageId { get; }

            public VisualizationMenu[] Children { get; }
        }

        internal class VisualizationMenu
        {
            public VisualizationMenu(string title, Guid id, IconIdentifier iconIdentifier, Guid? topLevelVisualizationId, VisualizationMenu[] children)
            {
                this.Title = title;
                this.Id = id;
                this.TopLevelVisualizationId = topLevelVisualizationId;
                this.IconIdentifier = iconIdentifier;
                this.Children = children;
            }

            public IconIdentifier IconIdentifier { get; }

            public Guid Id { get; }

            public string Title { get; }

            public Guid? TopLevelVisualizationId { get; }

            public VisualizationMenu[] Children { get; }


            public static VisualizationMenu Create(VisualContent topVisualContent, IList<VisualContent> children)
            {
                var nodes = new List<VisualizationMenu>();
                foreach (var child in children)
                {
                    // Each child records the top-level visual's id and gets an empty child array,
                    // so a menu is at most two levels deep.
                    nodes.Add(new VisualizationMenu(child.Title, child.DocumentNodeId, GetIconIdentifier(child), topVisualContent.DocumentNodeId, Array.Empty<VisualizationMenu>()));
                }

                // The top-level entry gives its own id as TopLevelVisualizationId.
                return new VisualizationMenu(topVisualContent.Title, topVisualContent.DocumentNodeId, GetIconIdentifier(topVisualContent), topVisualContent.DocumentNodeId, nodes.ToArray());
            }

            private static IconIdentifier GetIconIdentifier(VisualContent visualContent)
            {
                // The icon is keyed by the content type name, or by an empty string when that is
                // null. Mod visualizations also carry their mod's id, which stays null if no mod
                // is referenced.
                IconIdentifier iconIdentifier = new IconIdentifier(visualContent.TypeId.Name ?? string.Empty, null);
                if (visualContent is ModVisualization modVisualization)
                {
                    iconIdentifier.ModId = modVisualization.ModReference?.Id;
                }
                return iconIdentifier;

            }
        }

        /// <summary>
        /// Chooses the test that IsMarkingUsed applies to the selected visuals.
        /// </summary>
        internal enum Operation
        {
            ChangeMarking,
            AddMarkingLimitation
        }
    }
}
