/*
 * Builds the "other data" panel of the add-data web view and turns clicks in that panel into
 * add-data actions. The panel lists three kinds of entry: fixed menu-backed entries, licensed data
 * source factories that support authoring, and tool items taken from the open-tools submenu. It
 * also lists the tables already in the current document. Each entry's JSON carries a "method"
 * name, and the script sends that name back to InvokeModifyCore with the entry id as args. Menu
 * polling and document-table events push refreshed lists to the script through Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Web
{
    internal class OtherDataContentWebView : NonDocumentWebView
    {
        /// <summary>
        /// Decides whether an entry is listed before or after the data source factories in
        /// GetAvailableSourcesJson.
        /// </summary>
        enum Position
        {
            BeforeCustomDataSources,
            AfterCustomDataSources
        }

        /// <summary>
        /// Entry whose JSON routes back through "InvokeMenuItem". Identifier must be unique within
        /// otherSources, because InvokeModifyCore picks the entry with Single.
        /// </summary>
        abstract class OtherSource
        {
            protected OtherSource(Position position)
            {
                this.Position = position;
            }

            public Position Position { get; }

            public abstract string Identifier { get; }

            protected abstract string DisplayName { get; }

            public abstract void Execute();

            public abstract bool IsVisible();

            public abstract bool IsEnabled();

            public abstract void UpdateEnabled();

            public abstract bool IsCustomTool();

            /// <summary>
            /// "enabled" comes from IsEnabled. For a MenuItemSource this is a cached flag, so it
            /// reads false until UpdateEnabled has run.
            /// </summary>
            public JsonBundle ToJson()
            {
                return new JsonBundle()
                {
                    ["id"] = Identifier,
                    ["title"] = DisplayName,
                    ["method"] = "InvokeMenuItem",
                    ["enabled"] = IsEnabled(),
                    ["isCustomTool"] = IsCustomTool()
                };
            }
        }
        
        /// <summary>
        /// Shown only when an EditPaste handler is registered and licensed. It is always enabled
        /// and pastes through the AddDataController instead of invoking the menu handler.
        /// </summary>
        class PasteDataSource : OtherSource
        {
            private readonly MenuItemRegistry registry;
            private readonly AddDataEngine addDataEngine;
            private readonly AddDataController controller;

            public PasteDataSource(Position position, MenuItemRegistry registry, AddDataEngine addDataEngine) : base(position)
            {
                this.registry = registry;
                this.addDataEngine = addDataEngine;
                // The controller is read from the engine's context once, at construction.
                this.controller = addDataEngine.Context.AddDataController;
            }

            public override string Identifier => "PasteData";

            protected override string DisplayName => WebControlResources.OtherData_PasteFromClipboard;

            public override void Execute()
            {
                this.controller.PasteData(this.addDataEngine);
            }

            public override bool IsVisible()
            {
                return this.registry.TryGetHandler(MenuItemIdentifiers.EditPaste, out var handler) && handler.IsLicensed();
            }

            public override bool IsEnabled()
            {
                return true;
            }

            public override void UpdateEnabled()
            {
            }

            public override bool IsCustomTool()
            {
                return false;
            }
        }

        /// <summary>
        /// Wraps a registered menu item by identifier. Visibility follows the handler's licensing,
        /// and the enabled state is cached until UpdateEnabled is called.
        /// </summary>
        class MenuItemSource : OtherSource
        {
            private readonly MenuItemRegistry registry;
            private readonly MenuItemIdentifier identifier;
            private readonly bool isCustomTool;
            /// <summary>
            /// Stays false until the first UpdateEnabled call.
            /// </summary>
            private bool enabled;


            public MenuItemSource(Position position, MenuItemRegistry registry, MenuItemIdentifier identifier, string displayName, bool isCustomTool) : base(position)
            {
                this.registry = registry;
                this.identifier = identifier;
                this.isCustomTool = isCustomTool;
                this.DisplayName = displayName;
            }

            public override string Identifier => this.identifier.Identifier;


            protected override string DisplayName { get; }

            /// <summary>
            /// Checks the live handler state again instead of the cached flag, so a click on an
            /// entry that has since become disabled does nothing.
            /// </summary>
            public override void Execute()
            {
                if (this.registry.TryGetHandler(this.identifier, out var handler) && handler.IsEnabled())
                {
                    handler.Execute();
                }
            }

            public override bool IsVisible()
            {
                return this.registry.TryGetHandler(this.identifier, out var handler) && handler.IsLicensed();
            }

            public override void UpdateEnabled()
            {
                this.enabled = this.registry.TryGetHandler(this.identifier, out var handler) && handler.IsEnabled();
            }

            public override bool IsEnabled()
            {
                return this.enabled;
            }

            public override bool IsCustomTool()
            {
                return this.isCustomTool;
            }
        }
        
        private readonly AddDataEngine addDataEngine;
        private readonly AddDataController addDataController;
        private readonly LicensedDataSourceRegistry licensedDataSourceRegistry;
        private readonly IReadOnlyList<OtherSource> otherSources;
        private readonly CurrentDocumentDataTables existingDataTables;
        private List<MenuItemSource> toolSources;
        private MenuItemRegistry pollingRegistry;

        /// <summary>
        /// The three fixed entries are added first and the tool entries are appended after them.
        /// Both the toolSources field and the polling subscription are set only when the open-tools
        /// submenu has children.
        /// </summary>
        public OtherDataContentWebView(AnalysisApplication analysisApplication, AddDataEngine addDataEngine, AddDataController addDataController): base(analysisApplication)
        {
            // This local is copied to the field only inside the branch below, so the field stays
            // null when there are no tool items.
            List<MenuItemSource> toolSources;

            this.addDataEngine = addDataEngine;
            this.addDataController = addDataController;
            this.licensedDataSourceRegistry = this.RequireService<LicensedDataSourceRegistry>();

            var menuItemRegistry = this.RequireService<MenuItemRegistry>();

            var sources = new List<OtherSource>()
            {
                new PasteDataSource(Position.BeforeCustomDataSources, menuItemRegistry, addDataEngine),
                new MenuItemSource(Position.BeforeCustomDataSources, menuItemRegistry, MenuItemIdentifiers.ToolsEditDataAccessConnectionsAndDataSources, WebControlResources.OtherData_ManageDataConnections, false),
                new MenuItemSource(Position.BeforeCustomDataSources, menuItemRegistry, MenuItemIdentifiers.ToolsCreateInformationLink, WebControlResources.OtherData_InformationDesigner, false)
            };


            // A missing submenu, null children or an empty list all skip tool entries and polling
            // entirely.
            if (menuItemRegistry.TryGetItem(MenuItemIdentifiers.FileOpenToolsSubMenu, out var openToolsMenu) && openToolsMenu.Children != null && openToolsMenu.Children.Any())
            {
                toolSources = new List<MenuItemSource>();
                foreach (var item in openToolsMenu.Children)
                {
                    var toolSource = new MenuItemSource(Position.AfterCustomDataSources, menuItemRegistry, item.Identifier, item.DisplayName, true);
                    toolSources.Add(toolSource);
                    sources.Add(toolSource);
                    // Registering each item makes the registry poll its enabled state and raise
                    // PollEnabledChanged, which OnPollEnabledChanged handles.
                    menuItemRegistry.RegisterForPolling(item.Identifier);
                }

                this.toolSources = toolSources;
                this.pollingRegistry = menuItemRegistry;
                menuItemRegistry.PollEnabledChanged += this.OnPollEnabledChanged;
            }

            this.otherSources = sources;

            this.existingDataTables = new CurrentDocumentDataTables(analysisApplication);
            // Pushes a new table list to the script whenever the document's data changes.
            this.existingDataTables.DataInDocumentUpdated += this.UpdateExistingUI;
        }

        /// <summary>
        /// Refreshes the cached enabled flag of every entry. For PasteDataSource this call does
        /// nothing.
        /// </summary>
        public void UpdateMenuItems()
        {
            this.otherSources.ForEach(x => x.UpdateEnabled());
        }

        /// <summary>
        /// pollingRegistry is non-null only when tool items were found, so the unsubscribe runs
        /// exactly when the constructor subscribed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.pollingRegistry != null)
            {
                this.pollingRegistry.PollEnabledChanged -= this.OnPollEnabledChanged;
            }

            base.Dispose(disposing);
            this.existingDataTables.Dispose();
        }

        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            var availableSources = this.GetAvailableSourcesJson();
            var existingTables = this.GetExistingTables();
            // Both JSON arguments are produced here, at serialization time, so visibility and
            // licensing are evaluated at that moment.
            scriptBuilder.AppendFormat("Elteno.Application.OtherDataContent.initialize('{0}', {1}, {2});", this.Id, JsonSerializer.Serialize(availableSources), JsonSerializer.Serialize(existingTables));
        }

        protected override void InvokeModifyCore(string method, string args)
        {
            // args is the factory's TypeId.Name, as written by ToJson(factory). Single throws if
            // that factory is no longer available, for example because it is no longer licensed,
            // or if two factories share the name.
            if (method.EqualsOrdinal("OpenDataSource"))
            {
                var databaseDataSourceFactory = this.GetAvailableDataSourceFactories().Single(ds => ds.TypeId.Name == args);
                var dataSource = databaseDataSourceFactory.Create();
                var addDataFlow = DataSourceAddDataFlow.FromDataSources(new DataSource[] { dataSource });
                this.addDataEngine.StartFlow(addDataFlow);
            }
            else if (method.EqualsOrdinal("InvokeMenuItem"))
            {
                // args is the entry's Identifier, as written by OtherSource.ToJson.
                this.otherSources.Single(i => i.Identifier == args).Execute();
            }
            else if (method.EqualsOrdinal("OpenFromExistingTable"))
            {
                // args must be a Guid string, and Guid.Parse throws on a malformed one. An id that
                // matches no table is silently ignored.
                if (this.existingDataTables.TryGetExistingTable(Guid.Parse(args), out var dataTable))
                {
                    var dataTableSource = new DataTableDataSource(dataTable);
                    var addDataFlow = DataSourceAddDataFlow.FromDataSources(new DataSource[] { dataTableSource });
                    this.addDataEngine.StartFlow(addDataFlow);
                }
            }
        }

        /// <summary>
        /// Only "GetExistingTables" is answered on the background thread. Every other method
        /// returns null.
        /// </summary>
        protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
        {
            if (method.EqualsOrdinal("GetExistingTables"))
            {
                return this.GetExistingTables().AsReadResult();
            }
            
            return null;
        }

        /// <summary>
        /// Yields the list in panel order. For example, with paste visible, two factories and one
        /// tool, the order is paste, any other visible fixed entries, factory A, factory B, then
        /// the tool. The iterator is lazy, so every enumeration checks visibility again.
        /// </summary>
        private IEnumerable<JsonBundle> GetAvailableSourcesJson()
        {
            foreach (var source in this.otherSources.Where(i => i.IsVisible() && i.Position == Position.BeforeCustomDataSources))
            {
                yield return source.ToJson();
            }
            
            foreach (var factory in this.GetAvailableDataSourceFactories())
            {
                yield return ToJson(factory);
            }

            foreach (var source in this.otherSources.Where(i => i.IsVisible() && i.Position == Position.AfterCustomDataSources))
            {
                yield return source.ToJson();
            }
        }

        /// <summary>
        /// Keeps only factories that are licensed under the current LicenseManager and that the
        /// controller can author. The license manager is resolved again on each enumeration.
        /// </summary>
        private IEnumerable<DataSourceFactory> GetAvailableDataSourceFactories()
        {
            var licenseManager = this.RequireService<LicenseManager>();
            
            foreach (var factory in this.licensedDataSourceRegistry.DataSources)
            {
                if (factory.IsLicensed(licenseManager) && this.addDataController.SupportsAuthoring(factory))
                {
                    yield return factory;
                }
            }
        }

        /// <summary>
        /// Returns an empty list while the engine reports FileOpen. Otherwise the document tables
        /// are listed.
        /// </summary>
        private IEnumerable<JsonBundle> GetExistingTables()
        {
            return this.addDataEngine.FileOpen ? Enumerable.Empty<JsonBundle>() : this.existingDataTables.GetExistingTablesJson();
        }

        /// <summary>
        /// The id is TypeId.Name, which OpenDataSource later matches. Factory entries are always
        /// marked enabled.
        /// </summary>
        private static JsonBundle ToJson(DataSourceFactory factory)
        {
            return new JsonBundle
            {
                ["id"] = factory.TypeId.Name,
                ["title"] = GetDisplayName(factory),
                ["method"] = "OpenDataSource",
                ["enabled"] = true
            };
        }

        private static string GetDisplayName(DataSourceFactory factory)
        {
            // The database factory gets its own resource label instead of its DisplayName.
            if (factory.TypeId == DataSourceTypeIdentifiers.DatabaseDataSource)
            {
                return WebControlResources.AddData_FromDatabase;
            }

            return factory.DisplayName;
        }

        /// <summary>
        /// Only tool entries are refreshed, because only they are registered for polling. The whole
        /// source list is then re-sent so the script can replace it.
        /// </summary>
        private void OnPollEnabledChanged()
        {
            this.toolSources.ForEach(s => s.UpdateEnabled());
            this.Update("Elteno.Application.OtherDataContent.updateOtherSources({0});", JsonSerializer.Serialize(this.GetAvailableSourcesJson()));
        }

        /// <summary>
        /// Serializes the current table list, applying the FileOpen rule of GetExistingTables, and
        /// sends it to the script.
        /// </summary>
        private void UpdateExistingUI(object sender, EventArgs args)
        {
            this.Update("Elteno.Application.OtherDataContent.updateExistingTables({0});",  JsonSerializer.Serialize(GetExistingTables()));
        }
    }
}
