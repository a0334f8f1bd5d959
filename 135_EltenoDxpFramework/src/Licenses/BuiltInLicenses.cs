/*
 * Declares four built-in licenses, each a License subclass with a fixed id and display name, and a
 * nested Functions catalogue listing the licensed functions that license grants. Every Functions
 * class builds its entries through a private three-argument helper. That helper forwards to the
 * five-argument factory with the outer license's id and name, so each function is tagged with the
 * license that owns it. The entries are static readonly fields, created when the nested type
 * initializes. Each constructor passes the same id and name to the base License with an empty
 * third argument, and InstanceId exposes the id without needing an instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Licenses
{
    /// <summary>
    /// Represents the Data Science license
    /// </summary>
    [EltenoInternal]
    public sealed class DataScience : License.License
    {
        /// <summary>
        /// This one field feeds the license object, its InstanceId and every function in Functions,
        /// so changing it changes the owning id of all of them together.
        /// </summary>
        private static readonly string LicenseId = "Elteno.Dxp.DataScience";
        /// <summary>
        /// A literal rather than a Resources entry, so this license name is the same in every
        /// culture, unlike the names of the other three licenses.
        /// </summary>
        private static readonly string LicenseName = "Elteno Data Science";

        /// <summary>
        /// Represents the functions included in Data Science
        /// </summary>
        public class Functions : License.License.Functions
        {
            /// <summary>
            /// The first two entries pass literal name and description strings, while the next
            /// three take them from Resources; both forms go through the same helper and differ
            /// only in where the text comes from.
            /// </summary>
            public static readonly LicensedFunction DataScienceExtensions =
                CreateLicensedFunction("dataScienceExtensions", "Data science extensions", "Use extensions classified as data science extensions.");

            public static readonly LicensedFunction CreateAndConfigureDataScienceMods =
                CreateLicensedFunction("createAndConfigureDataScienceMods", "Configure data science add-ons", "Configure functionality classified as data science add-ons. For example, visualization mods and action mods supported by Elteno.");

            public static readonly LicensedFunction AddAndConfigureBuiltInDataFunctions =
                CreateLicensedFunction("addAndConfigureBuiltInDataFunctions", Resources.LicenseFeatureNameDataScienceAddAndConfigureBuiltInDataFunctions, Resources.LicenseFeatureNameDataScienceAddAndConfigureBuiltInDataFunctionsDescription);

            public static readonly LicensedFunction ConfigureViolin =
                CreateLicensedFunction("configureViolin", Resources.LicenseFeatureNameDataScienceConfigureViolin, Resources.LicenseFeatureDataScienceConfigureViolinDescription);

            /// <summary>
            /// The id passed on is "configureReferenceLayers", not a form of the field name; only
            /// the id string reaches the factory, so renaming the field leaves the registered id
            /// unchanged.
            /// </summary>
            public static readonly LicensedFunction AddAndConfigureReferenceLayers =
                CreateLicensedFunction("configureReferenceLayers", Resources.LicenseFeatureNameDataScienceAddAndConfigureReferenceLayers, Resources.LicenseFeatureNameDataScienceAddAndConfigureReferenceLayersDescription);
                                    
            /// <summary>
            /// Adds DataScience.LicenseId and DataScience.LicenseName to the three given values;
            /// the inner call resolves to the five-argument overload rather than back to this
            /// method, because overloads are chosen by argument count. Reading the outer static
            /// fields runs DataScience's static initializer first, so they are set by then.
            /// </summary>
            private static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                return CreateLicensedFunction(id, name, description, DataScience.LicenseId, DataScience.LicenseName);
            }
        }
        
        /// <summary>
        /// The id and name match the values stamped onto every function in Functions, so a
        /// function's owning license and this object agree.
        /// </summary>
        public DataScience()
            : base(DataScience.LicenseId, DataScience.LicenseName, String.Empty)
        {
        }

        /// <summary>
        /// Internal here, while the other three licenses expose InstanceId publicly, so only code
        /// with internal access can read the Data Science id through this property.
        /// </summary>
        internal static string InstanceId => LicenseId;
    }

    /// <summary>
    /// Represents the Diagnostics License. 
    /// </summary>
#pragma warning disable CA1052 // Type Elteno.Dxp.Framework.Licenses.Diagnostics is a static holder type but is neither static nor NotInheritable 
    internal class Diagnostics : License.License
#pragma warning restore CA1052 // Type Elteno.Dxp.Framework.Licenses.Diagnostics is a static holder type but is neither static nor NotInheritable 
    {
#pragma warning disable CA1303
        /// <summary>
        /// Read from Resources once, when this type's static fields initialize; a later culture
        /// change does not alter the stored name or the name already passed to the functions.
        /// </summary>
        private static readonly string LicenseName = Resources.LicenseNameDiagnostics;
#pragma warning restore CA1303
        /// <summary>
        /// A const, so its value is substituted at compile time and reading it never triggers this
        /// type's static initialization.
        /// </summary>
        private const string LicenseId = "Elteno.Dxp.Diagnostics";

        /// <summary>
        /// Represents the functions included in Diagnostics
        /// </summary>
        public class Functions : License.License.Functions
        {
            /// <summary>
            /// The only function in this license; its id "applicationProfiler" reaches the factory
            /// together with the Diagnostics id and name.
            /// </summary>
            public static readonly LicensedFunction ApplicationProfiler =
                CreateLicensedFunction("applicationProfiler", Resources.LicenseFeatureNameDiagnosticsApplicationProfiler, Resources.LicenseFeatureNameDiagnosticsApplicationProfilerDescription);

            private static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                // LicenseId is the const above, while Diagnostics.LicenseName is the outer static
                // field; reading it first runs the outer type's initializer, so the name is
                // already assigned here.
                return CreateLicensedFunction(id, name, description, LicenseId, Diagnostics.LicenseName);
            }
        }
        
        /// <summary>
        /// Uses the same id and name as the functions, so every Diagnostics function reports this
        /// license as its owner.
        /// </summary>
        public Diagnostics()
            : base(LicenseId, LicenseName, String.Empty)
        {
        }

        /// <summary>
        /// Static, so callers can get the id without constructing a Diagnostics instance.
        /// </summary>
        public static string InstanceId => LicenseId;
    }

    /// <summary>
    /// Represents the Enterprise Player license
    /// </summary>
#pragma warning disable CA1052 // Type Elteno.Dxp.Framework.Licenses.EnterprisePlayer is a static holder type but is neither static nor NotInheritable 
    internal class EnterprisePlayer : License.License
#pragma warning restore CA1052 // Type Elteno.Dxp.Framework.Licenses.EnterprisePlayer is a static holder type but is neither static nor NotInheritable 
    {
#pragma warning disable CA1303
        private static readonly string LicenseName = Resources.LicenseNameEnterprisePlayer;
#pragma warning restore CA1303
        private const string LicenseId = "Elteno.Dxp.EnterprisePlayer";

        /// <summary>
        /// Represents the functions included in EnterprisePlayer
        /// </summary>
        public class Functions : License.License.Functions
        {
            /// <summary>
            /// This field has the same name as the enclosing type, so inside Functions the simple
            /// name EnterprisePlayer now means this field; the helper below qualifies the type
            /// through the namespace for that reason.
            /// </summary>
            public static readonly LicensedFunction EnterprisePlayer = CreateLicensedFunction("enterprisePlayer", Resources.LicenseFeatureNameEnterprisePlayer, Resources.LicenseFeatureNameEnterprisePlayerDescription);
            public static readonly LicensedFunction Print = CreateLicensedFunction("print", Resources.LicenseFeatureNameProfessionalPrint, Resources.LicenseFeatureNameProfessionalPrintDescription);
            public static readonly LicensedFunction Find = CreateLicensedFunction("find", Resources.LicenseFeatureNameFind, Resources.LicenseFeatureNameFindDescription);
            public static readonly LicensedFunction SaveDxpFile = CreateLicensedFunction("saveDXPFile", Resources.LicenseFeatureNameSaveEltenoAnalysisFile, Resources.LicenseFeatureNameSaveEltenoAnalysisFileDescription);
            public static readonly LicensedFunction SaveToLibrary = CreateLicensedFunction("saveToLibrary", Resources.LicenseFeatureNameSaveToLibrary, Resources.LicenseFeatureNameSaveToLibraryDescription);
            public static readonly LicensedFunction ExportToPowerPoint = CreateLicensedFunction("exportToPowerPoint", Resources.LicenseFeatureNameExportToPowerPoint, Resources.LicenseFeatureNameExportToPowerPointDescription);
            public static readonly LicensedFunction ExportToPdf = CreateLicensedFunction("exportToPdf", Resources.LicenseFeatureNameExportToPdf, Resources.LicenseFeatureNameExportToPdfDescription);
            public static readonly LicensedFunction ExportImage = CreateLicensedFunction("exportImage", Resources.LicenseFeatureNameExportImage, Resources.LicenseFeatureNameExportImageDescription);
            public static readonly LicensedFunction ExportData = CreateLicensedFunction("exportData", Resources.LicenseFeatureNameExportData, Resources.LicenseFeatureNameExportDataDescription);
            public static readonly LicensedFunction UndoRedo = CreateLicensedFunction("undoRedo", Resources.LicenseFeatureNameUndoRedo, Resources.LicenseFeatureNameUndoRedoDescription);
            public static readonly LicensedFunction ShowDoD = CreateLicensedFunction("showDoD", Resources.LicenseFeatureNameShowDoD, Resources.LicenseFeatureNameShowDoDDescription);
            public static readonly LicensedFunction ChangePassword = CreateLicensedFunction("changePassword", Resources.LicenseFeatureNameChangePassword, Resources.LicenseFeatureNameChangePasswordDescription);
            public static readonly LicensedFunction BookmarkPanel = CreateLicensedFunction("bookmarkPanel", Resources.LicenseFeatureNameProfessionalBookmarkPanel, Resources.LicenseFeatureNameProfessionalBookmarkPanelDescription);
            public static readonly LicensedFunction BookmarksPrivate = CreateLicensedFunction("bookmarksPrivate", Resources.LicenseFeaturePrivateBookmarks, Resources.LicenseFeaturePrivateBookmarksDescription);

            /// <summary>
            /// Separate from the private bookmarks entry above, with its own id and the
            /// private-and-public resource strings; granting one does not imply the other at this
            /// level.
            /// </summary>
            public static readonly LicensedFunction BookmarksPublic = CreateLicensedFunction("bookmarksPublic", Resources.LicenseFeaturePrivateAndPublicBookmarks, Resources.LicenseFeaturePrivateAndPublicBookmarksDescription);
            public static readonly LicensedFunction ShareLink = CreateLicensedFunction("shareLink", Resources.LicenseFeatureShareLink, Resources.LicenseFeatureShareLinkDescription);
            /// <summary>
            /// The field is WebPagePanel, but the id passed on is "collaborationPanel"; code that
            /// finds this function by id must use that string.
            /// </summary>
            public static readonly LicensedFunction WebPagePanel = CreateLicensedFunction("collaborationPanel", Resources.LicenseFeatureNameWebPagePanel, Resources.LicenseFeatureNameWebPagePanelDescription);
            public static readonly LicensedFunction CreateCollaborationConversations = CreateLicensedFunction("createCollaborationConversations", Resources.LicenseFeatureNameProfessionalCreateCollaborationConversations, Resources.LicenseFeatureNameProfessionalCreateCollaborationConversationsDescription);
            public static readonly LicensedFunction ViewCollaborationConversations = CreateLicensedFunction("viewCollaborationConversations", Resources.LicenseFeatureNameProfessionalViewCollaborationConversation, Resources.LicenseFeatureNameProfessionalViewCollaborationConversationDescription);
            /// <summary>
            /// Named Diagnostics, so inside this nested class it hides the Diagnostics license
            /// type; reach that type here as Licenses.Diagnostics.
            /// </summary>
            public static readonly LicensedFunction Diagnostics = CreateLicensedFunction("diagnostics", Resources.LicenseFeatureNameDiagnostics, Resources.LicenseFeatureNameDiagnosticsDescription);

            public static readonly LicensedFunction FilterPanel = CreateLicensedFunction("filterPanel", Resources.LicenseFeatureNameWebPlayerFilterPanel, Resources.LicenseFeatureNameWebPlayerFilterPanelDescription);

            public static readonly LicensedFunction UseExternalActions = CreateLicensedFunction("useExternalActions", Resources.LicenseFeatureNameUseExternalActions, Resources.LicenseFeatureNameUseExternalActionsDescription);

            /// <summary>
            /// These two trust ids use snake_case, unlike most ids in this list; ids are passed on
            /// verbatim, so their exact spelling is what any lookup by id must match.
            /// </summary>
            public static readonly LicensedFunction ModsUseTrust = CreateLicensedFunction("mods_use_trust", Resources.LicenseFeatureNameModsUseTrust, Resources.LicenseFeatureDescriptionModsUseTrust);

            public static readonly LicensedFunction ExternalActionUseTrust = CreateLicensedFunction("external_actions_use_trust", Resources.LicenseFeatureNameExternalActionUseTrust, Resources.LicenseFeatureDescriptionExternalActionUseTrust);

            /// <summary>
            /// Name and description are literals rather than Resources, so this entry's text stays
            /// in English in every culture.
            /// </summary>
            public static readonly LicensedFunction AccessToExtensions = CreateLicensedFunction("access_to_extensions", "Access to Extensions", "Provides access to the following extensions: AddIn, CustomVisual (including JSViz), CustomTool, CustomshareTool, CustomExportTool, CustomPanel, CustomValueRendered, CustomFittingModel, CustomCalculation");

            /// <summary>
            /// Gets the dynamic welcome screen licensed function.
            /// </summary>
            public static readonly LicensedFunction DynamicWelcomeScreen = CreateLicensedFunction("dynamicWelcomeScreen", Resources.LicenseFeatureNameDynamicWelcomeScreen, Resources.LicenseFeatureDescriptionDynamicWelcomeScreen);

            /// <summary>
            /// Get the Learn &amp; Discover function
            /// </summary>
            public static readonly LicensedFunction LearnAndDiscover = CreateLicensedFunction("learnAndDiscover", Resources.LicenseFeatureNameLearnAndDiscover, Resources.LicenseFeatureDescriptionLearnAndDiscover);

            private static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                // The name is fully qualified because plain EnterprisePlayer would bind to the
                // LicensedFunction field declared above, which has no LicenseName member.
                return CreateLicensedFunction(
                    id,
                    name,
                    description,
                    LicenseId,
                    Licenses.EnterprisePlayer.LicenseName);
            }
        }

        /// <summary>
        /// As in the other licenses, the id and name here equal those given to every entry in
        /// Functions.
        /// </summary>
        public EnterprisePlayer()
            : base(LicenseId, LicenseName, String.Empty)
        {
        }

        public static string InstanceId => LicenseId;
    }

    /// <summary>
    /// Represents the Information Modeler license
    /// </summary>
#pragma warning disable CA1052 // Klassen Elteno.Dxp.Framework.Licenses.InformationModeler är en statisk förälderklass men inte statisk (Shared i Visual Basic) eller NotInheritable (NotOverridable i Visual Basic)
    internal class InformationModeler : License.License
#pragma warning restore CA1052 // Klassen Elteno.Dxp.Framework.Licenses.InformationModeler är en statisk förälderklass men inte statisk (Shared i Visual Basic) eller NotInheritable (NotOverridable i Visual Basic)
    {
#pragma warning disable CA1303
        /// <summary>
        /// Localized name read once at type initialization, like the Diagnostics and Enterprise
        /// Player names.
        /// </summary>
        private static readonly string LicenseName = Resources.LicenseNameInformationModeler;
#pragma warning restore CA1303
        private const string LicenseId = "Elteno.Dxp.InformationModeler";

        /// <summary>
        /// Represents the functions included in Information Modeler
        /// </summary>
        public class Functions : License.License.Functions
        {
            /// <summary>
            /// Represents the licensed function for Information Model administration
            /// </summary>
            public static readonly LicensedFunction InformationModelAdministrate = CreateLicensedFunction(
                "informationModelAdministrate",
                Resources.LicenseFeatureNameInformationModelerAdministration,
                Resources.LicenseFeatureNameInformationModelerAdministrationDescription);

            /// <summary>
            /// Represents the licensed function for Information Model element administration
            /// </summary>
            public static readonly LicensedFunction InformationModelElementAdministrate = CreateLicensedFunction(
                "informationModelElementAdministrate",
                Resources.LicenseFeatureNameInformationModelerElementAdministration,
                Resources.LicenseFeatureNameInformationModelerElementAdministrationDescription);

            /// <summary>
            /// Represents the licensed function for information model prompt parameter
            /// </summary>
            public static readonly LicensedFunction PromptForParameter = CreateLicensedFunction(
                "promptForParameter",
                Resources.LicenseFeatureNameInformationModelerPromptParameter,
                Resources.LicenseFeatureNameInformationModelerPromptParameterDescription);

            private static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                // Forwards to the five-argument overload with this license's const id and its
                // Resources-based name, so all three entries above belong to Information Modeler.
                return CreateLicensedFunction(
                    id,
                    name,
                    description,
                    LicenseId,
                    InformationModeler.LicenseName);
            }
        }

        /// <summary>
        /// Empty third argument with the same id and name the functions carry, matching the other
        /// three licenses.
        /// </summary>
        public InformationModeler()
            : base(LicenseId, LicenseName, String.Empty)
        {
        }

        /// <summary>
        /// Public static accessor for the const id; every call returns the same string.
        /// </summary>
        public static string InstanceId => LicenseId;
    }
}
