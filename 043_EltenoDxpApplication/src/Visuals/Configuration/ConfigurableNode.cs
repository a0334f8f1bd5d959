using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;

#pragma warning disable CS0108 // Disable warning for shadowing inherited members (needed for the factory components where it's not known if the TypeScriptDto attribute will be applied to the component)

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Configurable Node Properties
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "ConfigurableNodeMetadata")]
    internal class ConfigurableNodeListMetadata : IJsonable
    {
        /// <summary>
        /// Creates a new instance of ConfigurableNodeMetadata
        /// </summary>
        /// <param name="webViewId"></param>
        /// <param name="key"></param>
        /// <param name="type"></param>
        /// <param name="title"></param>
        /// <param name="useMultiline"></param>
        /// <param name="hideTitle"></param>
        /// <param name="hideSelectButton"></param>
        /// <param name="disableEditTitle"></param>
        /// <param name="disableActive"></param>
        public ConfigurableNodeListMetadata(Guid webViewId, Guid key, ConfigurableNodeType type, string title, bool useMultiline = false, bool hideTitle = false, bool hideSelectButton = false, bool disableEditTitle = false, bool? disableActive = null)
        {
            // Newtonsoft fills this type by calling this constructor, because it has no
            // parameterless one. JSON keys are matched to parameter names without regard to case,
            // so renaming a parameter away from its JSON key leaves that value at its default on
            // the way in.
            WebViewId = webViewId;
            Key = key;
            Type = type;
            Title = title;
            UseMultiline = useMultiline;
            // The C# name and the JSON key differ here. The web side reads and writes
            // "hideActiveButton", so that key has to stay as it is even if the property is
            // renamed.
            HideSelectButton = hideSelectButton;
            HideTitle = hideTitle;
            DisableEditTitle = disableEditTitle;
            // This is nullable and has no NullValueHandling.Ignore, so when it is unset the JSON
            // always carries "disableActive": null rather than leaving the key out. The web side
            // has to accept null as well as true and false.
            DisableActive = disableActive;
        }

        /// <summary>
        /// WebView Id.
        /// </summary>
        [JsonProperty("webViewId")]
        public Guid WebViewId { get; set; }
        
        /// <summary>
        /// A unique identifier.
        /// </summary>
        [JsonProperty("key")]
        public Guid Key { get; set; }
        
        /// <summary>
        /// The type of tool.
        /// </summary>
        [JsonProperty("type")]
        public ConfigurableNodeType Type { get; set; }
        
        /// <summary>
        /// Text on the node.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }
        
        /// <summary>
        /// If multiline-support is enabled.
        /// </summary>
        [JsonProperty("useMultiline")]
        public bool UseMultiline { get; set; }
        
        /// <summary>
        /// If the title should be hidden on node.
        /// </summary>
        [JsonProperty("hideTitle")]
        public bool HideTitle { get; set; }
        
        /// <summary>
        /// If the active select button should be hidden from the node.
        /// </summary>
        [JsonProperty("hideActiveButton")]
        public bool HideSelectButton { get; set; }
        
        /// <summary>
        /// If editing the title should be disabled.
        /// </summary>
        [JsonProperty("disableEditTitle")]
        public bool DisableEditTitle { get; set; }
        
        /// <summary>
        /// If the active select button should be disabled.
        /// </summary>
        [JsonProperty("disableActive")]
        public bool? DisableActive { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Enum values such as Type are written as integers, because no StringEnumConverter is
            // applied. Reordering or renumbering ConfigurableNodeType changes what the web side
            // receives. Guids are written as their hyphenated string form.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ConfigurableNodeListMetadata FromJson(string json)
        {
            // A JSON text of "null" gives back null, and a null string throws
            // ArgumentNullException. Keys the JSON leaves out keep the constructor defaults, for
            // example useMultiline false and disableActive null.
            return JsonConvert.DeserializeObject<ConfigurableNodeListMetadata>(json);
        }
    }
    
    /// <summary>
    /// A context menu item.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "ConfigurableNodeMenu")]
    internal class ConfigurableNodeMenu : IJsonable
    {
        /// <summary>
        /// Creates a new instance of ConfigurableNodeMenu
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="icon"></param>
        public ConfigurableNodeMenu(string displayName, IconIdentifier icon)
        {
            // Newtonsoft uses this constructor when it deserializes the class, so the parameter
            // names have to keep matching the "displayName" and "icon" keys.
            DisplayName = displayName;
            // Icon has no NullValueHandling.Ignore, so a null icon is written as "icon": null
            // instead of being left out.
            Icon = icon;
        }

        /// <summary>
        /// Text on the node menu item.
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Icon for the node menu item.
        /// </summary>
        [JsonProperty("icon")]
        public IconIdentifier Icon { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // SerializeObject uses the runtime type of this. Called through a ConfigurableNodeMenu
            // reference on a derived item, it still writes the derived properties too, such as
            // "type" and "toggled" or "id" and "children".
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ConfigurableNodeMenu FromJson(string json)
        {
            // This only ever builds a plain ConfigurableNodeMenu. Keys belonging to derived items
            // are ignored, so the concrete item type has to be chosen by the caller.
            return JsonConvert.DeserializeObject<ConfigurableNodeMenu>(json);
        }
    }
    
    /// <summary>
    /// A context menu item for nodes.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "ConfigurableNodeMenuItem")]
    internal class ConfigurableNodeMenuItem : ConfigurableNodeMenu, IJsonable
    {
        /// <summary>
        /// Creates a new instance of ConfigurableNodeMenuItem
        /// </summary>
        /// <param name="type"></param>
        /// <param name="toggled"></param>
        /// <param name="displayName"></param>
        /// <param name="icon"></param>
        public ConfigurableNodeMenuItem(MenuIdentifier type, bool toggled, string displayName, IconIdentifier icon) : base(displayName, icon)
        {
            // The base constructor has already set DisplayName and Icon by the time these two are
            // assigned.
            Type = type;
            Toggled = toggled;
        }

        /// <summary>
        /// Identifier which corresponds to context menu action.
        /// </summary>
        [JsonProperty("type")]
        public MenuIdentifier Type { get; set; }

        /// <summary>
        /// Shows if contect menu item is toggled or not (e.g. mabe.mab.editTitle)
        /// </summary>
        [JsonProperty("toggled")]
        public bool Toggled { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static new ConfigurableNodeMenuItem FromJson(string json)
        {
            // This shadows the base FromJson, so calling it by this type name deserializes all
            // four keys: type, toggled, displayName and icon.
            return JsonConvert.DeserializeObject<ConfigurableNodeMenuItem>(json);
        }
    }

    /// <summary>
    /// A context menu add node item for add node menu item.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "ConfigurableNodeAddItem")]
    internal class ConfigurableNodeAddItem : ConfigurableNodeMenu, IJsonable
    {
        /// <summary>
        /// Creates a new instance of ConfigurableNodeAddItem
        /// </summary>
        /// <param name="id"></param>
        /// <param name="displayName"></param>
        /// <param name="icon"></param>
        /// <param name="children"></param>
        public ConfigurableNodeAddItem(string id, string displayName, IconIdentifier icon, ConfigurableNodeAddItem[] children = null) : base(displayName, icon)
        {
            // Children is stored as given, with no copy and no check for cycles. An item that
            // lists itself among its own descendants would make serialization fail with a
            // self-referencing loop error.
            Id = id;
            // A null Children is left out of the JSON completely, because of
            // NullValueHandling.Ignore. An empty array is still written as "children": [], so the
            // web side sees two different shapes for "no children".
            Children = children;
        }

        /// <summary>
        /// Identifier which corresponds to context menu action.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Representing available child nodes e.g. add if/else, + else/else if (optional).
        /// </summary>
        [JsonProperty("children", NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurableNodeAddItem[] Children { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Nested Children are written recursively, each one with the same rules: id,
            // displayName and icon, plus children only when not null.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public new static ConfigurableNodeAddItem FromJson(string json)
        {
            // If "children" is missing, the constructor default applies and Children stays null
            // rather than becoming an empty array.
            return JsonConvert.DeserializeObject<ConfigurableNodeAddItem>(json);
        }
    }
    
    /// <summary>
    /// Settings for configurable node and its children.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "ConfigurableNodeSettings")]
    internal class ConfigurableNodeSettings : IJsonable
    {
        /// <summary>
        /// Creates a new instance of ConfigurableNodeSettings
        /// </summary>
        /// <param name="metadata"></param>
        /// <param name="menuItems"></param>
        /// <param name="addItems"></param>
        public ConfigurableNodeSettings(ConfigurableNodeMetadata metadata, ConfigurableNodeMenuItem[] menuItems, ConfigurableNodeAddItem[] addItems = null)
        {
            // Metadata is written with no null handling, so a null metadata comes out as
            // "metadata": null.
            Metadata = metadata;
            // MenuItems has no NullValueHandling.Ignore either, so a null array is written as
            // "menuItems": null, while a null addItems is left out. Pass an empty array when a
            // node has no menu items but the key must still be an array.
            MenuItems = menuItems;
            // The objects passed in are stored by reference, so changing them after construction
            // changes what ToJson produces.
            AddItems = addItems;
        }

        /// <summary>
        /// Contains various properties for the a node.
        /// </summary>
        [JsonProperty("metadata")]
        public ConfigurableNodeMetadata Metadata { get; set; }
        
        /// <summary>
        /// Representing available context menu items for a node e.g. Insert tool, Remove Tool.
        /// </summary>
        [JsonProperty("menuItems")]
        public ConfigurableNodeMenuItem[] MenuItems { get; set; }
        
        /// <summary>
        /// Representing available add items/child nodes e.g. add if/else, + else/else if (optional).
        /// </summary>
        [JsonProperty("addItems", NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurableNodeAddItem[] AddItems { get; set; }
        
        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Each element of menuItems is written with its ConfigurableNodeMenuItem properties,
            // nested metadata and icon objects included.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ConfigurableNodeSettings FromJson(string json)
        {
            // Deserializing gives a ConfigurableNodeMenuItem for every element of menuItems and a
            // ConfigurableNodeAddItem for every element of addItems, each built through its own
            // constructor.
            return JsonConvert.DeserializeObject<ConfigurableNodeSettings>(json);
        }
    }
    
    /// <summary>
    /// Identifier for selected node and optional parent id if it is a child node.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "SelectedNodeIdentifier")]
    internal class SelectedNodeIdentifier : IJsonable
    {
        /// <summary>
        /// Creates a new instance of SelectedNode
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parentId"></param>
        public SelectedNodeIdentifier(Guid id, Guid? parentId = null)
        {
            // Guid.Empty is not rejected here. It would be sent as the all-zero Guid string.
            Id = id;
            // A null parentId means a top-level node. The key is then left out of the JSON instead
            // of being written as null.
            ParentId = parentId;
        }

        /// <summary>
        /// Node key.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }
        
        /// <summary>
        /// Parent node key if node with <see cref="Id"/> is a child node.
        /// </summary>
        [JsonProperty("parentId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ParentId { get; set; }
        
        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Example: id only gives {"id":"<guid>"}, and with a parent it gives
            // {"id":"<guid>","parentId":"<guid>"}.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static SelectedNodeIdentifier FromJson(string json)
        {
            // If "parentId" is missing, the constructor default applies and ParentId comes back as
            // null.
            return JsonConvert.DeserializeObject<SelectedNodeIdentifier>(json);
        }
    }
    
    /// <summary>
    /// Data for Edit Title dialog.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "IEditTitleDialogData")]
    internal class IEditTitleDialogData : IJsonable
    {
        /// <summary>
        /// Creates a new instance of IEditTitleDialogData
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="parentId"></param>
        public IEditTitleDialogData(Guid nodeId, Guid? parentId = null)
        {
            // This has the same shape as SelectedNodeIdentifier, but the key is "nodeId" instead
            // of "id". The two are not interchangeable on the wire.
            NodeId = nodeId;
            // A null parentId is left out of the JSON, because of NullValueHandling.Ignore on
            // ParentId.
            ParentId = parentId;
        }
        
        /// <summary>
        /// Node id to edit.
        /// </summary>
        [JsonProperty("nodeId")]
        public Guid NodeId { get; set; }
        
        /// <summary>
        /// Parent node id if node is child node.
        /// </summary>
        [JsonProperty("parentId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ParentId { get; set; }
        
        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static IEditTitleDialogData FromJson(string json)
        {
            // Deserialization goes through the constructor, so the JSON key "nodeId" has to match
            // the parameter nodeId, ignoring case.
            return JsonConvert.DeserializeObject<IEditTitleDialogData>(json);
        }
    }
}
