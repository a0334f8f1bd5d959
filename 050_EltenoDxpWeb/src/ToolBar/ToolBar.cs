/*
 * Builds and maintains the list of toolbar entries sent to the web client: whitelisted and
 * licensed visualizations, panels, menu items and tools, licensed mods, and divider placeholders.
 * The constructor builds a fixed static set once, seeds a per-entry enabled/visible state from it,
 * and takes positions from the shortcut service's visible order. UpdateAvailableTools must run
 * before Tools returns anything but null; it lays licensed mods over a copy of the static set and
 * swaps the reference under a lock. UpdateToolPositions and UpdateToolState then change positions
 * and states in place, and ToolBarTool.ToBundle turns each entry into JSON.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Mods;
using static Elteno.Dxp.Application.PreferenceIds;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Menus;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Utilities = Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.ToolBar
{
    /// <summary>
    /// Represents the interaction layer between the backend and the javascript side of the toolbar.
    /// </summary>
    internal sealed class ToolBar
    {
        /// <summary>
        /// Kept so UpdateAvailableTools can check each installed mod's license.
        /// </summary>
        private readonly LicenseManager licenseManager;

        /// <summary>
        /// Built once in the constructor and copied as the base of every mod refresh, so a mod that
        /// is no longer installed or licensed drops out of the next available set.
        /// </summary>
        private readonly Dictionary<InternalId, ToolBarTool> staticTools;
        /// <summary>
        /// Keyed like the tool dictionaries. Mod entries added here by UpdateAvailableTools are
        /// never removed, even after the mod leaves the available set.
        /// </summary>
        private readonly ConcurrentDictionary<InternalId, ToolState> toolStates; //Enabled/Visible

        /// <summary>
        /// Null until UpdateAvailableTools first runs, and afterwards only ever replaced as a whole
        /// dictionary.
        /// </summary>
        private Dictionary<InternalId, ToolBarTool> availableTools;

        public ToolBar(ToolRegistry toolRegistry, PanelRegistry panelRegistry, MenuItemRegistry menuItemRegistry,
            VisualRegistry visualRegistry, IEnumerable<TypeIdentifier> supportedVisuals, LicenseManager licenseManager,
            ToolbarShortcutsService toolbarShortcutsService, bool isAuthor)
        {
            this.licenseManager = Dxp.Internal.Utilities.Robustness.ValidateNotNull(licenseManager);

            staticTools = CreateTools(toolRegistry, panelRegistry, menuItemRegistry, visualRegistry, supportedVisuals, licenseManager,
                toolbarShortcutsService, isAuthor);
            // Dividers take their positions from the same visible order that CreateTools uses for
            // tool positions, so both share one index space.
            Dividers = CreateDividers(toolbarShortcutsService.GetVisibleTools()).ToList();
            toolStates = new ConcurrentDictionary<InternalId, ToolState>(staticTools.ToDictionary(kv => kv.Key,
                kv =>
                {
                    ToolBarTool tool = kv.Value;
                    // A missing flag becomes disabled but visible. Visualization entries never set
                    // Enabled or Visible, so they start as (false, true).
                    return new ToolState(tool.Id, tool.Enabled ?? false, tool.Visible ?? true);
                }
                ));
        }
        
        public List<ToolBarTool> Dividers { get; set; }

        public Dictionary<InternalId, ToolBarTool> Tools
        {
            get
            {
                // Reads the reference under the same lock as the swap in UpdateAvailableTools.
                // Callers then use the returned dictionary without the lock.
                lock (this) //reference swaps must be protected
                {
                    return availableTools;
                }
            }
        }

        public Dictionary<InternalId, ToolState> ToolStates
        {
            get
            {
                // Returns a snapshot copy, and ToolState is a struct, so later changes to
                // toolStates do not show through it.
                return toolStates.ToDictionary(kv => kv.Key, kv => kv.Value);
            }
        }

        /// <summary>
        /// Updates the available tools.
        /// </summary>
        /// <param name="installedMods"></param>
        public void UpdateAvailableTools(InstalledMods installedMods)
        {
            // The copy is shallow: static ToolBarTool objects are shared, so positions set on them
            // survive later refreshes, while mod entries are rebuilt and lose theirs.
            var newAvailableTools = new Dictionary<InternalId, ToolBarTool>(staticTools);
            var licensedMods = installedMods.GetInstalledMods(false).Where(im => im.Origin.IsLicensedToOpen(licenseManager));
            foreach (InstalledMod mod in licensedMods)
            {
                ToolBarTool modTool = new ToolBarTool(mod);
                // Licensed mods are always reported as enabled and visible, and this overwrites
                // any earlier state for the same id.
                ToolState enabledAndVisibleState = new ToolState(modTool.Id, true, true);
                newAvailableTools[modTool.Id] = modTool;
                toolStates.AddOrUpdate(
                        modTool.Id,
                    enabledAndVisibleState,
                    (key, oldValue) => enabledAndVisibleState);
            }

            // The new dictionary is fully built before the swap, so readers see either the old set
            // or the complete new one.
            lock (this) //reference swaps must be protected
            {
                availableTools = newAvailableTools;
            }
        }

        /// <summary>
        /// Updates the tool positions.
        /// </summary>
        /// <param name="ids"></param>
        public void UpdateToolPositions(List<InternalId> ids)
        {
            //update dividers
            Dividers = CreateDividers(ids).ToList();

            //update tools
            foreach (KeyValuePair<InternalId, ToolBarTool> kv in Tools)
            {
                // Positions are indexes into the full id list, dividers included. For ids [A,
                // divider, B], A gets 0 and B gets 2, and the divider gets 1 from CreateDividers.
                // Tools.Iterating Tools requires UpdateAvailableTools to have run.
                if (ids.Contains(kv.Key))
                {
                    kv.Value.Position = ids.IndexOf(kv.Key);
                }
                else
                {
                    // A tool missing from the list loses its position, so ToBundle leaves out its
                    // "position" field.
                    kv.Value.Position = null;
                }
            }
        }

        /// <summary>
        /// Updates the tool state.
        /// </summary>
        /// <param name="menuItemRegistry"></param>
        /// <param name="toolRegistry"></param>
        /// <param name="panelRegistry"></param>
        /// <param name="isAuthor"></param>
        /// <returns></returns>
        public Dictionary<InternalId, ToolState> UpdateToolState(MenuItemRegistry menuItemRegistry, ToolRegistry toolRegistry, PanelRegistry panelRegistry, bool isAuthor)
        {
            // Returns empty when no state has ever been recorded, without querying the registries.
            if (toolStates.IsEmpty)
            {
                return new Dictionary<InternalId, ToolState>();
            }

            // States are recomputed for panels, whitelisted menu items and registry tools only.
            // Visualization and mod states are never refreshed here.
            IEnumerable<ToolState> newStates =
                    panelRegistry.Factories.Select(pf => new ToolState(pf, menuItemRegistry, isAuthor))
                .Concat(ToolBarWhitelist.MenuItems.Select(mi => new ToolState(mi, menuItemRegistry, isAuthor)))
                .Concat(toolRegistry.AllTools.Select(t => new ToolState(t, menuItemRegistry, isAuthor)));

            var updatedStates = new Dictionary<InternalId, ToolState>();
            foreach (ToolState newState in newStates)
            {
                // Only ids already present are updated, so items left out at construction (not
                // whitelisted or not licensed) never gain a state. Unchanged states are skipped,
                // so the result holds just the differences.
                if (toolStates.TryGetValue(newState.Id, out ToolState oldState)
                    && oldState != newState)
                {
                    toolStates[newState.Id] = newState;
                    updatedStates[newState.Id] = newState;
                }
            }

            return updatedStates;
        }

        /// <summary>
        /// Dividers are matched by their raw id against the whitelist because they are never stored
        /// in the tool dictionaries.
        /// </summary>
        internal bool HasToolWithId(InternalId id)
        {
            return ToolBarWhitelist.Dividers.Contains(id.Id) ||
                   Tools.ContainsKey(id);
        }

        private static IEnumerable<ToolBarTool> CreateDividers(IEnumerable<InternalId> visibleTools)
        {
            // The index is taken before filtering, so each divider keeps its place among all
            // visible ids. For [A, divider, B], the divider gets position 1.
            return visibleTools.Select((id, i) => new { Id = id, Position = i })
                .Where(d => ToolBarWhitelist.Dividers.Contains(d.Id.Id))
                .Select(d => ToolBarTool.Divider(d.Id, d.Position));
        }

        private static Dictionary<InternalId, ToolBarTool> CreateTools(ToolRegistry toolRegistry, PanelRegistry panelRegistry,
            MenuItemRegistry menuItemRegistry, VisualRegistry visualRegistry, IEnumerable<TypeIdentifier> supportedVisuals,
            LicenseManager licenseManager, ToolbarShortcutsService toolbarShortcutsService, bool isAuthor)
        {
            // Intersect also removes duplicate type ids. LookupFactory may give null, which the
            // Where drops. Custom factories skip the whitelist but still need a license.
            IEnumerable<ToolBarTool> visualizations = supportedVisuals.Intersect(ToolBarWhitelist.Visualizations)
                    .Select(visualRegistry.LookupFactory)
                .Concat(visualRegistry.CustomFactories)
                    .Where((VisualFactory vf) => vf != null && vf.IsLicensed(licenseManager))
                    .Select(vf => new ToolBarTool(vf));

            IEnumerable<ToolBarTool> panels =
                    panelRegistry.Factories.Where(f => ToolBarWhitelist.IsPanelWhitelisted(f) && f.IsLicensed(licenseManager))
                    .Select(p =>
                    {
                        MenuItemIdentifier m = new MenuItemIdentifier(p);
                        return new ToolBarTool(p, menuItemRegistry.IsItemEnabled(m, isAuthor), menuItemRegistry.IsItemVisible(m, isAuthor));
                    });

            IEnumerable<ToolBarTool> menus =
                    ToolBarWhitelist.MenuItems.Where(menuItemRegistry.IsItemLicensed)
                    .Select(m => new ToolBarTool(m, menuItemRegistry.IsItemEnabled(m, isAuthor), menuItemRegistry.IsItemVisible(m, isAuthor)));

            IEnumerable<ToolBarTool> tools =
                    toolRegistry.AllTools.Where(t => ToolBarWhitelist.IsToolWhitelisted(t) && t.IsLicensed(licenseManager))
                    .Select(t =>
                    {
                        MenuItemIdentifier m = new MenuItemIdentifier(t);
                        return new ToolBarTool(t, menuItemRegistry.IsItemEnabled(m, isAuthor), menuItemRegistry.IsItemVisible(m, isAuthor));
                    });

            // The order matters: on duplicate ids, the later entry overwrites the earlier one, so
            // tools beat panels, panels beat visualizations, and visualizations beat menu items.
            IEnumerable<ToolBarTool> allItems = menus
                .Concat(visualizations)
                .Concat(panels)
                .Concat(tools);

            var results = new Dictionary<InternalId, ToolBarTool>();
            foreach (ToolBarTool tool in allItems)
            {
                results[tool.Id] = tool;
            }
            // Visible ids with no static entry, such as dividers or mods, are skipped here.
            foreach (var shortcut in toolbarShortcutsService.GetVisibleTools().Select((t, i) => new { Id = t, Position = i })) //add positions to tools
            {
                if (results.TryGetValue(shortcut.Id, out ToolBarTool tool))
                {
                    tool.Position = shortcut.Position;
                }
            }

            return results;
        }

        /// <summary>
        /// Equality compares Id, Enabled and Visible by value. UpdateToolState uses it to report
        /// only real changes.
        /// </summary>
        public readonly struct ToolState : IEquatable<ToolState>
        {
            public readonly bool Enabled;
            public readonly bool Visible;
            public readonly InternalId Id;

            public ToolState(InternalId id, bool enabled, bool visible)
            {
                Id = id;
                Enabled = enabled;
                Visible = visible;
            }

            public ToolState(PanelFactory panelFactory, MenuItemRegistry menuItemRegistry, bool isAuthor)
            {
                // Only states whose Id already exists in toolStates are applied by
                // UpdateToolState, so this key decides whether the panel's changes reach the
                // client.
                Id = InternalId.FromInternalString(panelFactory.TypeId.Name);
                MenuItemIdentifier panelId = new MenuItemIdentifier(panelFactory);
                Enabled = menuItemRegistry.IsItemEnabled(panelId, isAuthor);
                Visible = menuItemRegistry.IsItemVisible(panelId, isAuthor);
            }

            public ToolState(MenuItemIdentifier menuItemIdentifier, MenuItemRegistry menuItemRegistry, bool isAuthor)
            {
                Id = InternalId.FromInternalString(menuItemIdentifier.Identifier);
                Enabled = menuItemRegistry.IsItemEnabled(menuItemIdentifier, isAuthor);
                Visible = menuItemRegistry.IsItemVisible(menuItemIdentifier, isAuthor);
            }

            public ToolState(Tool tool, MenuItemRegistry menuItemRegistry, bool isAuthor)
            {
                Id = tool.ToolbarId;
                MenuItemIdentifier toolId = new MenuItemIdentifier(tool);
                Enabled = menuItemRegistry.IsItemEnabled(toolId, isAuthor);
                Visible = menuItemRegistry.IsItemVisible(toolId, isAuthor);
            }

            public override bool Equals(object obj)
            {
                if (obj is ToolState s)
                {
                    return this == s;
                }
                else
                {
                    return false;
                }
            }

            public bool Equals(ToolState ts)
            {
                return this == ts;
            }

            public override int GetHashCode()
            {
                // Combines the same three fields that == compares, so equal states always hash
                // alike.
                const int multiplier = 37;
                int hashCode = 23;
                hashCode = hashCode * multiplier + Enabled.GetHashCode();
                hashCode = hashCode * multiplier + Visible.GetHashCode();
                hashCode = hashCode * multiplier + Id.GetHashCode();
                return hashCode;
            }

            public static bool operator ==(ToolState ts1, ToolState ts2)
            {
                return ts1.Id == ts2.Id
                    && ts1.Enabled == ts2.Enabled
                    && ts1.Visible == ts2.Visible;
            }

            public static bool operator !=(ToolState ts1, ToolState ts2)
            {
                return !(ts1 == ts2);
            }
        }

        /// <summary>
        /// Holds one entry's display data. Position and Image can change after construction, while
        /// other fields are fixed by the constructor used.
        /// </summary>
        internal sealed class ToolBarTool
        {
            private readonly string actionId;
            private readonly string category;
            private readonly string name;
            private readonly string svgPath; // svg path of the icon
            private readonly ToolType type;
            private readonly string typeId;

            private string modId;
            private string modLocation;
            private string modHash;

            /// <summary>
            /// Used only by Divider. It leaves actionId, Enabled and Visible null, so ToBundle
            /// writes no action fields for dividers.
            /// </summary>
            private ToolBarTool(string name, InternalId id, ToolType type, string category)
            {
                this.name = name;
                Id = id;
                this.type = type;
                this.category = category;
            }

            public ToolBarTool(Tool tool, bool isEnabled, bool isVisible)
            {
                MenuItemIdentifier toolId = new MenuItemIdentifier(tool);

                type = ToolType.Tool;
                Enabled = isEnabled;
                Visible = isVisible;
                actionId = toolId.Identifier;

                // A resource map entry takes priority and supplies label, category and icon path.
                // Otherwise one special case is checked, then a generic custom-tool fallback is
                // used.
                if (ToolBarResourceMap.TryGetResource(tool.ToolbarId, out ToolBarResourceMap.ToolResource res))
                {
                    Id = tool.ToolbarId;
                    name = res.Label;
                    category = res.Category;
                    svgPath = res.SvgPath;
                }
                else
                {
                    // When both ordinal checks pass, the entry is given a fixed id, a localized
                    // label and a bundled icon file instead of the tool's own toolbar id.
                    if (StringExtensions.EqualsOrdinal("DALDATROTools", tool.ToolbarId.Id)
                        && StringExtensions.StartsWithOrdinal(tool.GetType().FullName, "Elteno.Dxp.DALDATROTools"))
                    {
                        Id = InternalId.FromInternalString("Elteno.DALDATROTools");
                        name = WebControlResources.Toolbar_DaldatroTools;
                        category = WebControlResources.Toolbar_Tools;
                        svgPath = "DaldatroTools.svg";
                    }
                    else
                    {
                        Id = tool.ToolbarId;
                        // Custom tools have no svg icon, so their only icon comes from MenuImage
                        // below, and the label is the menu text with access-key markers removed.
                        name = tool.MenuText.StripAccessKeys();
                        category = WebControlResources.Toolbar_CustomTools;
                    }
                }

                if (tool.MenuImage is { } image)
                {
                    Image = image;
                }
            }

            public ToolBarTool(InstalledMod installedMod)
            {
                // Uses the definition name when there is one, otherwise the public form of the
                // mod's id.
                name = installedMod.Definition?.Name ?? installedMod.InternalId.ToPublic().Id;
                Id = installedMod.InternalId;
                type = ToolType.Tool;
                category = WebControlResources.Toolbar_Visualizations;
                // Setting typeId lets ToBundle emit the mod fields. actionId and Visible stay
                // null, so no action, enabled or visible fields are sent for mods.
                typeId = VisualTypeIdentifiers.Mod.Name;
                modId = installedMod.Id;
                // Stores the enum member's name as text, not its numeric value.
                modLocation = nameof(ModLocation.PackageFolder);
                modHash = installedMod.Hash;
                Enabled = true;
            }

            public ToolBarTool(MenuItemIdentifier menuItemIdentifier, bool isEnabled, bool isVisible)
            {
                // Unlike the tool and panel constructors, this one looks the resource up without a
                // fallback, so every whitelisted menu item relies on having a map entry.
                ToolBarResourceMap.ToolResource res = ToolBarResourceMap.GetResource(menuItemIdentifier.InternalId);
                Id = menuItemIdentifier.InternalId;
                name = res.Label;
                type = ToolType.Tool;
                category = res.Category;
                Enabled = isEnabled;
                Visible = isVisible;
                svgPath = res.SvgPath;
                actionId = menuItemIdentifier.Identifier;
            }

            public ToolBarTool(PanelFactory factory, bool isEnabled, bool isVisible)
            {
                MenuItemIdentifier panelId = new MenuItemIdentifier(factory);

                Id = factory.InternalId;
                Enabled = isEnabled;
                Visible = isVisible;
                actionId = panelId.Identifier;

                type = ToolType.Tool;

                if (ToolBarResourceMap.TryGetResource(factory.InternalId, out ToolBarResourceMap.ToolResource res))
                {
                    name = res.Label;
                    category = res.Category;
                    svgPath = res.SvgPath;
                }
                else
                {
                    // Panels with no map entry use their menu text and are grouped as custom
                    // panels.
                    name = factory.MenuText.StripAccessKeys();
                    category = WebControlResources.Toolbar_CustomPanels;
                }

                if (factory.Image is { } image)
                {
                    Image = image;
                }
            }

            public ToolBarTool(VisualFactory vf)
            {
                name = vf.DisplayName;
                Id = vf.InternalId;
                type = ToolType.Tool;
                // Only whitelisted visual types go in the standard visualization category. Custom
                // factories go in the custom category.
                category = ToolBarWhitelist.Visualizations.Contains(vf.TypeId) ? WebControlResources.Toolbar_Visualizations : WebControlResources.Toolbar_CustomVisualizations;
                typeId = vf.TypeId.Name;

                if (vf.Image is { } image)
                {
                    Image = image;
                }
            }

            public bool? Enabled { get; }

            public InternalId Id { get; }

            public SfImage Image { get; set; }

            public int? Position { get; set; }

            public bool? Visible { get; }

            public static ToolBarTool Divider(InternalId id, int position)
            {
                // Dividers have an empty name and a fixed category, and always carry a position.
                return new ToolBarTool(string.Empty, id, ToolType.Divider, WebControlResources.Toolbar_Dividers) { Position = position };
            }

            public JsonBundle ToBundle(UrlGenerator urlGenerator)
            {
                var bundle = new JsonBundle();
                bundle["name"] = name;
                bundle["id"] = Id.ToPublic().Id;
                bundle["type"] = ToolTypeToString(type);
                bundle["category"] = category;
                if (Image != null)
                {
                    // The URL is built from the internal id string, while the "id" field above
                    // holds the public form.
                    bundle["url"] = urlGenerator(Id.Id);
                }
                if (Position.HasValue)
                {
                    bundle["position"] = Position;
                }
                if (typeId != null)
                {
                    bundle["typeId"] = typeId;
                    // Mod fields are written only when all three are set, which only the
                    // InstalledMod constructor does.
                    if (modId != null && modLocation != null && modHash != null)
                    {
                        bundle["modId"] = modId;
                        bundle["modLocation"] = modLocation;
                        bundle["modHash"] = modHash;
                    }
                }
                // Only tool, panel and menu-item entries set actionId and both flags.
                // Visualizations, mods and dividers skip this whole block.
                if (actionId != null && Enabled.HasValue && Visible.HasValue)
                {
                    bundle["actionId"] = actionId;
                    bundle["enabled"] = Enabled;
                    bundle["visible"] = Visible;
                    if (svgPath != null)
                    {
                        bundle["svgPath"] = svgPath;
                    }
                }
                return bundle;
            }

            private static string ToolTypeToString(ToolType toolType)
            {
                switch (toolType)
                {
                    case ToolType.Tool:
                        return "tool";
                    case ToolType.Divider:
                        return "divider";
                    default:
                        // Any other enum value is sent as an empty type string.
                        return string.Empty;
                }
            }
        }

        internal enum ToolType { Tool, Divider }
    }
}
