/*
 * Drives a web panel that lists the document's data filterings and lets the client create, rename,
 * remove and toggle menu visibility for them, relative to the visualizations picked in a
 * multi-select view. The view keeps an array of visualization node ids taken from that
 * multi-select view and refreshes it whenever the selection changes. GetSettings resolves those
 * ids against the document's pages to report, per filtering, whether every selected visualization
 * is limited by it. Modify methods change the document and log each action. Both selection changes
 * and document triggers raise the Update event for the client.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Typed;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal class FilteringSchemesPanelWebView : TypedWebView<Document, FilteringSchemesPanelWebView.InitArgs>
    {
        [TypedEvents]
        public static class Events
        {
            public static readonly TypedEvent Update = new TypedEvent("Update");
        }

        public class InitArgs
        {
            public Guid WebViewId { get; set; }
        }

        public FilteringSchemesPanelWebView(Document document, ConfigurableNodesMultiSelectWebView configurableNodesMultiSelectWebView) : base(document, false)
        {
            // The multi-select view must be stored before SetSelectedVisualizations runs, since
            // that method reads it; the id array is filled here once and again on each selection
            // change.
            this.configurableNodesMultiSelectWebView = configurableNodesMultiSelectWebView;
            this.configurableNodesMultiSelectWebView.OnMultiSelectSetChange += OnSelectedNodesChanged;
            SetSelectedVisualizations();
            // Any change to the filterings list, a filtering's name, a visualization's filtering
            // items, UseActiveFiltering or menu visibility raises the Update event.
            AddEventHandler(
                new ExternalEventHandler(() => TriggerEvent(Events.Update)),
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(Model.Data.Filterings,
                        DataFilteringSelectionCollection.PropertyNames.Items),
                    Trigger.CreateSubTreeTrigger(Model.Data.Filterings, typeof(DataFilteringSelection),
                        DataSelection.PropertyNames.Name),

                    Trigger.CreateSubTreeTrigger(Model, typeof(VisualizationFilteringCollection),
                        VisualizationFilteringCollection.PropertyNames.Items),
                    Trigger.CreateSubTreeTrigger(Model, typeof(VisualizationData),
                        VisualizationData.PropertyNames.UseActiveFiltering),

                    Trigger.CreatePropertyTrigger(document.FilteringSchemes,
                        FilteringSchemeCollection.PropertyNames.FilteringSchemeMenuVisible)));
        }

        private readonly ConfigurableNodesMultiSelectWebView configurableNodesMultiSelectWebView;
        private void OnChanged() => TriggerEvent(Events.Update);

        /// <summary>
        /// Node ids of the visualizations behind the selected nodes, in selection order;
        /// GetSelectedVisualizations resolves them against the current document on every read.
        /// </summary>
        private Guid[] selectedVisualizations;

        /// <summary>
        /// The client initialization function receives this view's id.
        /// </summary>
        public override InitArgs InitializationArg => new InitArgs {WebViewId = Id};

        public override string InitializationFunction => "Elteno.Visuals.FilteringSchemesPanel.initialize";

        public class FilteringSchemeItem
        {
            public Guid Id { get; set; }
            public bool IsLimitationApplied { get; set; }
            public string Name { get; set; }
            public bool IsActivePageFiltering { get; set; }
        }

        public class FilteringPanelSettings
        {
            public List<FilteringSchemeItem> Items { get; set; }
            public bool FilteringSchemeMenuVisible { get; set; }
        }

        /// <summary>
        /// The list starts with the page-filtering entry, whose id is Guid.Empty, followed by one
        /// entry per filtering in collection order. Each flag uses All over the selected
        /// visualizations, so it is true only when every selected one agrees. With nothing
        /// selected, All returns true and every item shows as applied.
        /// </summary>
        [Read]
        public FilteringPanelSettings GetSettings()
        {
            var result = new List<FilteringSchemeItem>();

            var selectedVisualizations = GetSelectedVisualizations();
            var isActiveFilteringInUse = selectedVisualizations.All(selectedVis => selectedVis.Data.UseActiveFiltering);
            result.Add(new FilteringSchemeItem
            {
                Name = WebControlResources.FilteringsPanel_Use_The_Current_Filtering_From_The_Page,
                IsLimitationApplied = isActiveFilteringInUse,
                Id = Guid.Empty
            });
            result.AddRange(Model.Data.Filterings.Select(filtering =>
                    {
                        var isFilterSelected = selectedVisualizations.All(x => x.Data.IsLimitedBy(filtering));
                        return new FilteringSchemeItem
                        {
                            Id = filtering.DocumentNodeId,
                            Name = filtering.Name,
                            IsLimitationApplied = isFilterSelected,
                            IsActivePageFiltering = ReferenceEquals(filtering,
                                Model.ActivePageReference.ActiveFilteringSelectionReference)
                        };
                    })
                .ToList());
            return new FilteringPanelSettings()
            {
                Items = result,
                FilteringSchemeMenuVisible = Model.FilteringSchemes.FilteringSchemeMenuVisible
            };
        }

        /// <summary>
        /// Rebuilds an id-to-visualization map from the whole document on each call and looks up
        /// the stored ids in order. The dictionary indexer throws KeyNotFoundException for an id
        /// that has no visualization in the pages.
        /// </summary>
        private List<Visualization> GetSelectedVisualizations()
        {
            var allVisualizations = GetVisualizationsInDocument(Model).ToDictionary(vis => vis.DocumentNodeId, vis => vis);
            var result = selectedVisualizations
                .Select(guid => allVisualizations[guid])
                .ToList();
            return result;
        }

        /// <summary>
        /// Walks the whole page subtree, collects every Visualization node and returns them as a
        /// list, so callers can enumerate the result more than once.
        /// </summary>
        internal static IEnumerable<Visualization> GetVisualizationsInDocument(Document documentSnapshot)
        {
            var visualizations = new List<Visualization>();
            documentSnapshot.Pages.ForEachNodeInSubTree<Visualization>(vis => visualizations.Add(vis));
            return visualizations;
        }

        [Read]
        public ValidationResult ValidateName(Guid filterId, string newName)
        {
            return Validate(filterId, newName);
        }

        public class ValidationResult
        {
            public bool Valid { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Rules run in order. A name that is empty after Trim fails. A name ordinally equal to the
        /// renamed filtering's own name passes, so renaming "Sales" to " Sales " is accepted.
        /// Otherwise any ordinal match among all filtering names fails. An unknown filterId skips
        /// the second rule and is checked for uniqueness only.
        /// </summary>
        private ValidationResult Validate(Guid filterId, string newName)
        {
            newName = newName.Trim();

            if (newName.Length == 0)
            {
                return new ValidationResult() {ErrorMessage = WebControlResources.FilteringsPanel_Error_Name_Empty, Valid = false};
            }

            var filterToRename = Model.Data.Filterings.FirstOrDefault(x => x.DocumentNodeId == filterId);
            if (filterToRename != null && newName.EqualsOrdinal(filterToRename.Name))
            {
                return new ValidationResult() {ErrorMessage = null, Valid = true};
            }

            foreach (var takenName in GetTakenNames())
            {
                if (takenName.EqualsOrdinal(newName))
                {
                    return new ValidationResult() {ErrorMessage = WebControlResources.FilteringsPanel_Error_Name_Not_Unique, Valid = false};
                }
            }

            return new ValidationResult() {ErrorMessage = null, Valid = true};
        }

        [Modify]
        public void CreateFilter()
        { 
            // The new name starts from the basic title and is made unique against every current
            // filtering name.
            var name = NameString.CreateUniqueName(WebControlResources.FilteringTitleBasic, GetTakenNames());
            Model.Data.Filterings.Add(name);
            AnalysisApplication.LogAction(AnalysisAction.CreateFilteringScheme, true, name, null, null);
        }

        [Modify]
        public void ToggleFilteringSchemeMenuVisible()
        {
            Model.FilteringSchemes.FilteringSchemeMenuVisible = !Model.FilteringSchemes.FilteringSchemeMenuVisible;
            AnalysisApplication.LogAction(
                AnalysisAction.FilteringSchemeMenu,
                true,
                Model.FilteringSchemes.FilteringSchemeMenuVisible ? "showFilteringSchemeMenu" : "hideFilteringSchemeMenu",
                null,
                "filteringSchemePanel");
        }

        /// <summary>
        /// Unknown ids and names that fail Validate are ignored without feedback. The action is
        /// logged before the assignment, so the log gets the old name alongside the new one.
        /// </summary>
        [Modify]
        public void Rename(Guid filterId, string newName, string origin)
        {
            var filterToRename = Model.Data.Filterings.FirstOrDefault(x => x.DocumentNodeId == filterId);
            if (filterToRename == null)
            {
                return;
            }

            if (!Validate(filterId, newName).Valid)
            {
                return;
            }

            AnalysisApplication.LogAction(AnalysisAction.RenameFilteringScheme, true, filterToRename.Name, newName, origin);
            filterToRename.Name = newName;
        }

        /// <summary>
        /// Removal is refused when only one filtering exists, so this method never empties the
        /// collection. Logging happens first, while the name is still readable.
        /// </summary>
        [Modify]
        public void Remove(Guid filterId)
        {
            var filterToRename = Model.Data.Filterings.FirstOrDefault(x => x.DocumentNodeId == filterId);
            if (filterToRename == null)
            {
                return;
            }

            if (Model.Data.Filterings.Count == 1)
            {
                return;
            }

            AnalysisApplication.LogAction(AnalysisAction.DeleteFilteringScheme, true, filterToRename.Name, null, null);
            Model.Data.Filterings.Remove(filterToRename);
        }

        private List<string> GetTakenNames()
        {
            return Model.Data.Filterings.Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Kept empty; the client is refreshed through the Update event raised by the handlers
        /// above.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        private void OnSelectedNodesChanged()
        {
            // Pending read operations are cancelled before the id array is replaced, then Update
            // prompts the client to read settings again.
            CancelAllReadOperations();
            SetSelectedVisualizations();
            OnChanged();
        }

        private void SetSelectedVisualizations()
        {
            // Only selected nodes that are IConfigurableVisualization contribute, each with its
            // visualization's node id; duplicates are not removed.
            selectedVisualizations = configurableNodesMultiSelectWebView.SelectedConfigurableNodes()
                .OfType<IConfigurableVisualization>()
                .Select(layer => layer.Visualization.DocumentNodeId)
                .ToArray();
        }
    }
}
