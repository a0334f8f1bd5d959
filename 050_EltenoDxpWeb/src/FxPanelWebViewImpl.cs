/*
 * Builds the contents of the web-based function flyout for a document and runs the tools chosen in
 * it. The constructor subscribes to the enabled state of every visible tool and to changes in the
 * document's data tables, and any change schedules a refresh that runs a client script. Read
 * requests for "GetContents" return pinned data functions and licensed tools as JSON, and
 * "ExecuteTool" requests run a tool's menu handler. GetFxTools chooses the tool set in both paths,
 * so the ids sent to the client match the ids accepted back.
 */
namespace Elteno.Dxp.Web {
    using Elteno.Dxp.Shared;
    using System;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Calculations;
    using Elteno.Dxp.Application.WebView;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.License;
    using Elteno.Dxp.Framework.Licenses;
    using Elteno.Dxp.Framework.Services;
    using System.Collections.Generic;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.DataFunctions;
    using Elteno.Dxp.Json;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Services;
    using Elteno.Dxp.Web.Menus;
    using System.Linq;
    internal abstract class FxPanelWebViewImpl : WebView<Document> {
        private readonly IAnalysisWebView implSpecificView;
        private readonly ToolRegistry toolRegistry;
        private readonly LicenseManager licenseManager;
        private readonly PinnedFunctionDefinitions pinnedFunctions;
        protected FxPanelWebViewImpl(Document document, IAnalysisWebView implSpecificView) : base(document) {
            this.implSpecificView = implSpecificView;
            toolRegistry = this.RequireService<ToolRegistry>();
            licenseManager = this.RequireService<LicenseManager>();
            pinnedFunctions = this.RequireService<PinnedFunctionDefinitions>();
            // One composite trigger covers each flyout tool's enabled trigger, so toggling any of
            // them refreshes the panel.
            Trigger toolsTrigger = Trigger.CreateCompositeTrigger(GetFxTools(implSpecificView, toolRegistry, licenseManager).Select<IFxVisibleTool, Trigger>(t => t.GetEnabledTrigger(document)).ToArray<Trigger>());
            // Fires when tables are added or removed, or when any table's IsExternal property
            // changes; both can change pinned-function enablement.
            Trigger tablesTrigger = Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(document.Data.Tables, DataTableCollection.PropertyNames.Items), Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataTable), DataTable.PropertyNames.IsExternal));
            AddEventHandler(new ExternalEventHandler(() => {
                this.ScheduleUpdate();
                return;
            }), toolsTrigger, tablesTrigger);
        }
        public Document Document {
            get {
                return this.Model;
            }
        }

        /// <summary>
        /// isStreaming is ignored; every update request re-runs the same client-side refresh
        /// script.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming) {
            this.Update("Elteno.Application.FxFlyout.update();", new object[0]);
        }

        protected override void InvokeModifyImpl(string method, string args) {
            if ("ExecuteTool".Equals(method, StringComparison.Ordinal)) {
                string text = JsonBundle.Deserialize(args).GetString("id", null);
                MenuItemHandler handler;
                // A missing "id" or an id with no handler is ignored. IsEnabled is checked again
                // because the tool's state may have changed since the client last read the
                // contents.
                if (this.implSpecificView.TryGetMenuItemHandler(new MenuItemIdentifier(text, true), out handler) && handler.IsEnabled()) {
                    // The handler runs through the view's asynchronous UI operation, not inline in
                    // the modify call.
                    this.implSpecificView.PerformAsynchronousUiOperation(handler.Execute);
                }
            } else {
                base.InvokeModifyImpl(method, args);
            }
        }

        protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext) {
            if ("GetContents".Equals(method, StringComparison.Ordinal)) {
                return GetContentsBundle(snapshotNode, this.implSpecificView, toolRegistry, licenseManager, pinnedFunctions).AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        internal static JsonBundle GetContentsBundle(Document documentSnapshot, IAnalysisWebView analysisWebView, ToolRegistry toolRegistry, LicenseManager licenseManager, PinnedFunctionDefinitions pinnedFunctions) {
            // Pinned functions keep the order in which the registry returns them. Tools are sorted
            // by their cleaned display name.
            JsonBundle[] pinnedBundles = (from pfd in pinnedFunctions.GetPinnedFunctions() select GetFunctionDefinitionBundle(pfd, licenseManager, documentSnapshot)).ToArray();
            JsonBundle[] toolBundles = (from json in GetFxTools(analysisWebView, toolRegistry, licenseManager).Select(t => GetToolBundle(t, documentSnapshot))
                orderby json["name"]
                select json).ToArray();
            return new JsonBundle {
                ["pinnedFunctions"] = pinnedBundles,
                ["tools"] = toolBundles
            };
        }

        internal static IEnumerable<IFxVisibleTool> GetFxTools(IAnalysisWebView analysisWebView, ToolRegistry toolRegistry, LicenseManager licenseManager) {
            // Keeps licensed Default-category tools for Document that the view has a handler for.
            // OfType then drops any that do not implement IFxVisibleTool.
            return (from t in toolRegistry.GetLicensedTools(licenseManager, typeof(Document), new MenuCategory[]{ MenuCategory.Default })
                where analysisWebView.TryGetMenuItemHandler(new MenuItemIdentifier(t), out MenuItemHandler _)
                select t).OfType<IFxVisibleTool>();
        }

        private static JsonBundle GetToolBundle(IFxVisibleTool fxTool, Document context) {
            // Assumes every flyout tool is also a Tool; anything else throws InvalidCastException
            // here.
            Tool t = (Tool)fxTool;
            return new JsonBundle {
                ["name"] = t.MenuText.StripAccessKeys().ReplaceOrdinal("...", string.Empty).ReplaceOrdinal("…", string.Empty),
                ["id"] = new MenuItemIdentifier(t).Identifier,
                ["enabled"] = (object)context != null && t.InternalIsEnabled(context),
                ["icon"] = fxTool.SvgIconPath
            };
        }

        private static JsonBundle GetFunctionDefinitionBundle(PinnedFunctionDefinition pfd, LicenseManager licenseManager, Document document) {

            string msg = null;
            // A function needs IsStandIn false and both the data-function and table-management
            // licenses; failing any of these skips the load check.
            bool enabled = !pfd.IsStandIn && licenseManager.IsEnabled(LicensedFeatures.ExecuteDataFunctions) && licenseManager.IsEnabled(LicensedFeatures.ManageDataTables);
            if (enabled) {
                bool dataTableExists = false;
                bool externalTableExists = false;
                // dataTableExists is true for any non-null document, even one with no tables; the
                // second flag is true only when at least one table is not external.
                if ((object)document != null) {
                    dataTableExists = true;
                    externalTableExists = document.Data.Tables.Any(t => !t.IsExternal);
                }
                // The load check may set msg with the reason it refused.
                enabled = pfd.FunctionDefinition.IsUsableForLoad(externalTableExists, false, dataTableExists, out msg);
            }
            JsonBundle bundle = new JsonBundle {
                ["displayName"] = pfd.DisplayName,
                ["libraryId"] = GuidConverter.Convert(pfd.LibraryIdentifier),
                ["enabled"] = enabled,
                ["isStandIn"] = pfd.IsStandIn,
                ["tooltip"] = GetToolTip()
            };

            // A reason is sent only when the load check produced one, so license-disabled entries
            // carry no disabledReason.
            if (!string.IsNullOrEmpty(msg)) {
                bundle["disabledReason"] = msg;
            }

            // FunctionDefinition is read only when IsStandIn is false, both here and in the
            // tooltip.
            if (!pfd.IsStandIn) {
                string iconPathRelative = pfd.FunctionDefinition.Category.IconPathRelative;
                if (!string.IsNullOrEmpty(iconPathRelative)) {
                    bundle["icon"] = iconPathRelative;
                }
            }

            return bundle;

            // Local functions
            string GetToolTip() {
                // Entries with IsStandIn set get a localized tooltip built from the display name
                // alone.
                if (pfd.IsStandIn) {
                    return Localization.Format(WebControlResources.FxFlyout_StandInTooltip, pfd.DisplayName);
                }

                // Otherwise the tooltip is the name, followed by a blank line and the description
                // when there is one.
                string tip = pfd.DisplayName;
                if (!string.IsNullOrEmpty(pfd.FunctionDefinition.Description)) {
                    tip += "\n\n" + pfd.FunctionDefinition.Description;
                }

                return tip;
            }
        }
    }
}
