/*
 * Carries two sets of boolean switches as JSON. LicensedFeatures holds twenty-five named
 * capability flags and FeatureToggles holds one. In both classes the JSON keys repeat the
 * PascalCase property names, unlike the camelCase keys used by most other classes in this
 * namespace tree. Each class serializes with default Newtonsoft settings and is rebuilt by
 * FromJson through its all-argument constructor.
 */
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

namespace Elteno.Dxp.Web.Controls {
    [TypeScriptDto("Framework/Licenses", "LicensedFeatures")]
    internal class LicensedFeatures : IJsonable {

        /// <summary>
        /// All twenty-five parameters are bool and positional, so swapping two of them still
        /// compiles and silently moves a flag. Named arguments at call sites keep the mapping
        /// visible. Keep the parameter names equal to the property names apart from case, because
        /// FromJson matches JSON keys to these parameters by name.
        /// </summary>
        public LicensedFeatures(bool administrate, bool saveToLibrary, bool openInformationLinks, bool openFileData, bool manageDataTables, bool replaceData, bool mergeData, bool undoRedo, bool createPage, bool advancedVisualizationProperties, bool showDOD, bool bookmarkPanel, bool dataPanel, bool createAnnotations, bool viewCollaborationConversations, bool find, bool modsDevelopment, bool modsLocalFile, bool modsOpenFromLibrary, bool modsSaveToLibrary, bool pinDataFunctions, bool executeDataFunctions, bool registerDataFunctions, bool configureExternalActions, bool useExternalActions) {
            Administrate = administrate;
            SaveToLibrary = saveToLibrary;
            OpenInformationLinks = openInformationLinks;
            OpenFileData = openFileData;
            ManageDataTables = manageDataTables;
            ReplaceData = replaceData;
            MergeData = mergeData;
            UndoRedo = undoRedo;
            CreatePage = createPage;
            AdvancedVisualizationProperties = advancedVisualizationProperties;
            ShowDOD = showDOD;
            BookmarkPanel = bookmarkPanel;
            DataPanel = dataPanel;
            CreateAnnotations = createAnnotations;
            ViewCollaborationConversations = viewCollaborationConversations;
            Find = find;
            ModsDevelopment = modsDevelopment;
            ModsLocalFile = modsLocalFile;
            ModsOpenFromLibrary = modsOpenFromLibrary;
            ModsSaveToLibrary = modsSaveToLibrary;
            PinDataFunctions = pinDataFunctions;
            ExecuteDataFunctions = executeDataFunctions;
            RegisterDataFunctions = registerDataFunctions;
            ConfigureExternalActions = configureExternalActions;
            UseExternalActions = useExternalActions;
        }

        /// <summary>
        /// The key equals the property name. Renaming the C# property alone leaves the JSON
        /// unchanged, but editing this string changes what readers of the JSON see.
        /// </summary>
        [JsonProperty("Administrate")]
        public bool Administrate { get; set; }

        [JsonProperty("SaveToLibrary")]
        public bool SaveToLibrary { get; set; }

        [JsonProperty("OpenInformationLinks")]
        public bool OpenInformationLinks { get; set; }

        [JsonProperty("OpenFileData")]
        public bool OpenFileData { get; set; }

        [JsonProperty("ManageDataTables")]
        public bool ManageDataTables { get; set; }

        [JsonProperty("ReplaceData")]
        public bool ReplaceData { get; set; }

        [JsonProperty("MergeData")]
        public bool MergeData { get; set; }

        [JsonProperty("UndoRedo")]
        public bool UndoRedo { get; set; }

        [JsonProperty("CreatePage")]
        public bool CreatePage { get; set; }

        [JsonProperty("AdvancedVisualizationProperties")]
        public bool AdvancedVisualizationProperties { get; set; }

        /// <summary>
        /// The key keeps the capitals "ShowDOD" while the parameter is showDOD. Newtonsoft matches
        /// constructor parameters without regard to case, so the two still line up.
        /// </summary>
        [JsonProperty("ShowDOD")]
        public bool ShowDOD { get; set; }

        [JsonProperty("BookmarkPanel")]
        public bool BookmarkPanel { get; set; }

        [JsonProperty("DataPanel")]
        public bool DataPanel { get; set; }

        [JsonProperty("CreateAnnotations")]
        public bool CreateAnnotations { get; set; }

        [JsonProperty("ViewCollaborationConversations")]
        public bool ViewCollaborationConversations { get; set; }

        [JsonProperty("Find")]
        public bool Find { get; set; }

        [JsonProperty("ModsDevelopment")]
        public bool ModsDevelopment { get; set; }

        [JsonProperty("ModsLocalFile")]
        public bool ModsLocalFile { get; set; }

        [JsonProperty("ModsOpenFromLibrary")]
        public bool ModsOpenFromLibrary { get; set; }

        [JsonProperty("ModsSaveToLibrary")]
        public bool ModsSaveToLibrary { get; set; }

        [JsonProperty("PinDataFunctions")]
        public bool PinDataFunctions { get; set; }

        [JsonProperty("ExecuteDataFunctions")]
        public bool ExecuteDataFunctions { get; set; }

        [JsonProperty("RegisterDataFunctions")]
        public bool RegisterDataFunctions { get; set; }

        [JsonProperty("ConfigureExternalActions")]
        public bool ConfigureExternalActions { get; set; }

        [JsonProperty("UseExternalActions")]
        public bool UseExternalActions { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Any flag absent from the JSON reads back as false. For example, {"Administrate":true}
        /// yields Administrate true and the other twenty-four false. Malformed JSON throws a
        /// Newtonsoft JsonException subtype.
        /// </summary>
        public static LicensedFeatures FromJson(string json) {
            return JsonConvert.DeserializeObject<LicensedFeatures>(json);
        }

    }
    /// <summary>
    /// Holds a single switch under the key "ActionsFlyout". Like LicensedFeatures, it uses a
    /// PascalCase key.
    /// </summary>
    [TypeScriptDto("Framework/FeatureToggles", "FeatureToggles")]
    internal class FeatureToggles : IJsonable {

        public FeatureToggles(bool actionsFlyout) {
            ActionsFlyout = actionsFlyout;
        }

        [JsonProperty("ActionsFlyout")]
        public bool ActionsFlyout { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// When the key is absent, ActionsFlyout reads back as false.
        /// </summary>
        public static FeatureToggles FromJson(string json) {
            return JsonConvert.DeserializeObject<FeatureToggles>(json);
        }

    }
}
