/*
 * Keeps a selection of visuals on the document's active page in step with the model and a web
 * client. The constructor seeds a MultiSelectSet with the active visual and wires triggers for the
 * active visual, the active page's maximized toggle, the page's visual collection, and the
 * document's styles and panels. Clicks from the client go through HandleMultiSelect into the set.
 * When the set changes, OnMultiSelectSetChanged writes the set's active visual back to the page,
 * tells the client to update and raises OnMultiSelectSetChange. GetSettings is what the client
 * reads: metadata for each selected visual, the outline style, and whether multi-select is
 * allowed.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;


using Elteno.Dxp.Web.Typed;
using Document = Elteno.Dxp.Application.Document;

#pragma warning disable CS1591

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Web.Forms.Visuals.Configuration {
    internal sealed class ConfigurableMultiSelectWebView : TypedWebView<Document, ConfigurableMultiSelectWebView.InitArgs>  {
        /// <summary>
        /// Fallback outline width, used by GetSettings when the style's bottom border width is zero
        /// or less.
        /// </summary>
        const int ActiveVisualOutlineWidth = 2;

        /// <summary>
        /// Argument handed to the client initialization function, carrying this view's Id.
        /// </summary>
        internal class InitArgs {
            public InitArgs(Guid webViewId) {
                WebViewId = webViewId;
            }

            public Guid WebViewId { get; }
        } 


        [TypedEvents]
        public static class Events {
            public static readonly TypedEvent Update = new TypedEvent("Update");
        }

        public override string InitializationFunction => 
            $"Elteno.Visuals.Configuration.MultiSelect.initialize";

        public override InitArgs InitializationArg =>
            new InitArgs(Id);

        /// <summary>
        /// Invoked on every Update and GetSettings call, so the answer can change while the view
        /// lives.
        /// </summary>
        private readonly Func<bool> allowMultiSelect;

        /// <summary>
        /// The set starts with the document's active chart. It follows the active chart, the
        /// maximized toggle of the active page and the charts on the active page, and the client
        /// is updated when the styles or panels change. <paramref name="allowMultiSelect"/> tells
        /// whether more than the active chart may be selected.
        /// </summary>
        public ConfigurableMultiSelectWebView(Document document, Func<bool> allowMultiSelect) : base(document) {
            this.allowMultiSelect = allowMultiSelect;
            // Guid.Empty stands in when the document has no active visual; OnMultiSelectSetChanged
            // is the set's change callback.
            multiSelectSet = new MultiSelectSet(OnMultiSelectSetChanged, document.ActiveVisualReference?.Id ?? Guid.Empty);
            AddEventHandler(ActiveVisualChanged, Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActiveVisualReference));
            // The mutable trigger rebinds to the new page's property whenever the active page
            // changes, so only the current page is watched.
            AddEventHandler(OnShowActiveVisualMaximizedChanged, Trigger.CreateMutablePropertyTrigger(document, Document.PropertyNames.ActivePageReference,
                (Page page) => Trigger.CreatePropertyTrigger(page, Page.PropertyNames.ShowActiveVisualMaximized)));
            AddEventHandler(OnVisualCollectionChanged, Trigger.CreateMutablePropertyTrigger(document, Document.PropertyNames.ActivePageReference,
                (Page page) => CreateVisualCollectionTrigger(page)));
            AddEventHandler(Update, CreateDocumentTrigger(document));
        }

        /// <summary>
        /// A set of MultiSelect items.
        /// </summary>
        public MultiSelectSet SelectSet => multiSelectSet;

        private readonly MultiSelectSet multiSelectSet;
        /// <summary>
        /// True while OnVisualCollectionChanged edits the set, so set callbacks don't raise
        /// OnMultiSelectSetChange; that method raises it at most once itself.
        /// </summary>
        private bool internallyUpdating;

        /// <summary>
        /// When multi-select is disallowed, the set's own active visual is passed back to
        /// SetActiveVisual with false before the client is told to update.
        /// </summary>
        internal void Update() {
            if (!allowMultiSelect.Invoke()) {
                multiSelectSet.SetActiveVisual(multiSelectSet.ActiveVisual, false);
            }
            TriggerEvent(Events.Update);
        }

        [Modify]
        public void HandleMultiSelect(MultiSelection multiSelectSettings) {
            // The Ctrl and Shift flags are passed through unchanged; the set decides how the click
            // alters the selection.
            multiSelectSet.HandleClick(multiSelectSettings.Id, multiSelectSettings.CtrlKey, multiSelectSettings.ShiftKey);
        }
        

        internal IConfigurable[] SelectedConfigurables() {
            // Ids that no longer resolve to a configurable visual on the active page are dropped,
            // so the array can be shorter than the set.
            return multiSelectSet.Select(GetConfigurableVisual).Where(c => c != null).ToArray();

        }



        protected override void OnUpdateRequired(bool isStreaming) {
        }

        /// <summary>
        /// Raised when the multi-select set changes.
        /// </summary>
        public event Action OnMultiSelectSetChange;

        /// <summary>
        /// Searches only the active page; returns null when there is no active page or the id is
        /// not on it.
        /// </summary>
        private static Visual GetVisual(Document document, Guid id) {
            var page = document.ActivePageReference;
            return page?.Visuals.FirstOrDefault(vis => vis.Id == id);
        }

        private void ActiveVisualChanged() {
            // Differs from OnShowActiveVisualMaximizedChanged only in passing true as the second
            // argument.
            multiSelectSet.SetActiveVisual(Model.ActiveVisualReference?.Id ?? Guid.Empty, true);
        }

        private void OnShowActiveVisualMaximizedChanged() {
            multiSelectSet.SetActiveVisual(Model.ActiveVisualReference?.Id ?? Guid.Empty, false);
        }
        
        /// <summary>
        /// Reconciles the set with the active page after visuals are added or removed, or after the
        /// page itself changes.
        /// </summary>
        private void OnVisualCollectionChanged() {
            internallyUpdating = true;
            var page = Model.ActivePageReference;

            // Used when there is no active page; it reports a change only if the set held any ids.
            bool ClearAll() {
                var selectionChanged = multiSelectSet.Count() > 0;
                multiSelectSet.SetActiveVisual(Guid.Empty, false);
                return selectionChanged;
            }

            bool ClearRemovedVisuals() {
                var activeVisual = page.ActiveVisualReference;
                // A page without an active visual leaves the set untouched and reports no change.
                if (activeVisual == null) {
                    return false;
                }
                var activeVisualId = activeVisual.Id;
                var selection = multiSelectSet.ToArray();
                var visualIds =
                    page.Visuals
                        .Select(visual => visual.Id)
                        .ToHashSet();

                // Example: selection {A,B}, page visuals {A,B,C}, page active C, set active A;
                // every id is still present but the active one differs, so the set becomes C alone
                // and true is returned.
                if (selection.All(visualIds.Contains) && activeVisualId != multiSelectSet.ActiveVisual) {
                    multiSelectSet.Set(activeVisualId, Array.Empty<Guid>(), false);
                    return true;
                }

                // Example: selection {A,B} with B deleted gives {A}; the lengths 1 and 2 differ,
                // so a change is reported.
                var recompiledSelection = selection.Where(visualIds.Contains).ToArray();
                multiSelectSet.Set(activeVisualId, recompiledSelection, false);
                return recompiledSelection.Length != selection.Length;
            }

            var selectionCleared = page == null ? ClearAll() : ClearRemovedVisuals();
            internallyUpdating = false;

            if (selectionCleared) {
                TriggerMultiSelectSetChange();
            } 
        }

        private void OnMultiSelectSetChanged() {
            // Writes back only when the set has an active visual that differs from the document's;
            // if that id is not on the active page, nothing is written.
            if (multiSelectSet.ActiveVisual != Guid.Empty && Model.ActiveVisualReference?.Id != multiSelectSet.ActiveVisual ) {
                var page = Model.ActivePageReference;
                var activeVisual = GetVisual(Model, multiSelectSet.ActiveVisual);
                if (activeVisual != null) {
                    page.ActiveVisualReference = activeVisual;
                }
            }
           
            // The client update runs before listeners are notified.
            Update();
            TriggerMultiSelectSetChange();
        }

        private void TriggerMultiSelectSetChange() {
            if (internallyUpdating) {
                return;
            }
            OnMultiSelectSetChange?.Invoke();
        }

        [Read]
        public MultiSelectSettings GetSettings() {
            // Derives the outline colour and width the client draws around the active visual.
            ActiveVisualStyle GetActiveVisualStyle() {
                var style = Box.CreatePath(ContainmentModel.Visual, Model);
                var borderBottomColorWithoutActiveVisual = style.BorderBottomColor.ToCssColor();  // If the border is transparent the color will be visible anyway.
                style.AddPseudoClass("active");
                var borderBottomColorWithActiveVisual = style.BorderBottomColor.ToCssColor();

                // If the border color with active is the same as before active is added then VisualOutlineStyle is propably
                // unset, meaning the default color (which is hardcoded in JavaScript) will be use to get a nice outline.
                string borderBottomColor;
                // Equal colours with and without the "active" pseudo-class mean the style defines
                // no active colour, so the stylesheet's accent3 variable is used, or the given
                // default colour when that variable is absent.
                if (borderBottomColorWithoutActiveVisual.Equals(borderBottomColorWithActiveVisual)) {
                    var styleSheet = Model.StyleManager.StyleSheet;
                    var environment = new StyleExpressionEnvironment(styleSheet, null);
                    borderBottomColor = StyleManager.GetStylesheetVariableValue(styleSheet, environment, "accent3", new ColorInfo(38, 162, 237)).ToCssColor();
                }
                else {
                    borderBottomColor = borderBottomColorWithActiveVisual;
                }
                
                // Example: a bottom border width of 0 gives an outline width of 2.
                var borderBottomWidth =
                    style.BorderBottomWidth > 0
                        ? style.BorderBottomWidth
                        : ActiveVisualOutlineWidth;
                return new ActiveVisualStyle(borderBottomColor, borderBottomWidth);

            }
            
            return new MultiSelectSettings(
                multiSelectSet.ToList().Select(id => {
                    var visual = GetVisual(Model, id);
                    if (visual == null) {
                        return null;
                    }
                    var icon = new IconIdentifier(visual.TypeId.Name, null);
                    // Mod visualizations add their mod id to the icon, which stays null when the
                    // mod reference is missing.
                    if (visual.As<VisualContent>() is ModVisualization modVisualization) {
                        icon.ModId = modVisualization.ModReference?.Id;
                    }

                    return new ConfigurableNodeMetadata(id, visual.Title, visual.TitleExpression, icon);
                }).ToArray(),
                GetActiveVisualStyle(),
                allowMultiSelect.Invoke()
            );
        }

        /// <summary>
        /// Fires when the document styles change or the active page's visual panel list changes,
        /// which drives Update.
        /// </summary>
        private static Trigger CreateDocumentTrigger(Document document) {
            return Trigger.CreateCompositeTrigger(new Trigger[] {
                Trigger.CreatePropertyTrigger(document, Document.PropertyNames.Styles),
        
                // Active page / visual changed
                Trigger.CreateMutablePropertyTrigger(document, Document.PropertyNames.ActivePageReference,
                    (Page page) => Trigger.CreatePropertyTrigger(page.VisualPanels,
                        DocumentNodeListBase<VisualPanel>.PropertyNames.Items))
            });
        }
        


        /// <summary>
        /// Fires when the page's visual items change, which drives OnVisualCollectionChanged.
        /// </summary>
        private Trigger CreateVisualCollectionTrigger(Page page) {
            return Trigger.CreatePropertyTrigger(page.Visuals, VisualCollection.PropertyNames.Items);
        }

        /// <summary>
        /// Returns null when there is no active page, the id is missing, or the visual does not
        /// convert to IConfigurable.
        /// </summary>
        private IConfigurable GetConfigurableVisual(Guid id) {
            var page = Model.ActivePageReference;
            return page?.Visuals.FirstOrDefault(vis => vis.Id == id)?.As<IConfigurable>();
        }
    }
}
