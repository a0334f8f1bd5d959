using Elteno.Dxp.Framework.License;
// ReSharper disable once CheckNamespace

namespace Elteno.Dxp.Framework.Licenses
{
    /// <summary>
    /// Provides access to the Professional license and platform APIs.
    /// </summary>
    internal sealed class Professional : Framework.License.License
    {
        /// <summary>
        /// the instance id of this license
        /// </summary>
        static string LicenseId = "Elteno.Dxp.Professional";

        /// <summary>
        /// The name of this license
        /// </summary>
        static string LicenseName = Framework.Properties.Resources.LicenseNameProfessional;

        /// <summary>
        /// Constructs a license instance with the correct ID and name.
        /// </summary>
        public Professional()
            : base(LicenseId, LicenseName, string.Empty)
        {
        }

        /// <summary>
        /// Gets a license id that identifies a product with Professional capabilities.
        /// </summary>
        public static string InstanceId
        {
            // This returns the same string the constructor passes to the base class. A caller that
            // compares this id against a license instance's id therefore matches a constructed
            // Professional license. Changing LicenseId changes both sides together. It also
            // changes the owner id on every Professional function, because the Functions helper
            // reads the same field.
            get { return Professional.LicenseId; }
        }

        /// <summary>
        /// Helper method to check a number of license capabilities typically relevant in Visualization only scenarios.
        /// </summary>
        public static bool AnyEnabled(LicenseManager licenseManager)
        { 
            return licenseManager.IsEnabled(Functions.AdvancedFilterPanelProperties)
                   || licenseManager.IsEnabled(Functions.AdvancedDocumentProperties)
                   || licenseManager.IsEnabled(Functions.RecordTagPanel)
                   || licenseManager.IsEnabled(Functions.CreateInformationLink)
                   || licenseManager.IsEnabled(Functions.CreateTextArea)
                   || licenseManager.IsEnabled(Functions.CreateGraphicalTable)
                   || licenseManager.IsEnabled(Functions.OpenDatabaseData)
                   || licenseManager.IsEnabled(Functions.SimpleDataProperties)
                   || licenseManager.IsEnabled(Functions.CreateSummaryTable)
                   || licenseManager.IsEnabled(Functions.LoadDataOnDemand)
                   || licenseManager.IsEnabled(Functions.Exportability)
                   || licenseManager.IsEnabled(Functions.CreateScatterPlot3d)
                   || licenseManager.IsEnabled(Functions.CreateHeatMap)
                   || licenseManager.IsEnabled(Functions.Lists)
                   || licenseManager.IsEnabled(Functions.CustomQuery)
                   || licenseManager.IsEnabled(Functions.LaunchAlertUi)
                   || licenseManager.IsEnabled(Functions.ConfigureExternalActions)
                   || licenseManager.IsEnabled(Functions.AuthorScripts)
                   || licenseManager.IsEnabled(Functions.JobBuilder)
                   || licenseManager.IsEnabled(Functions.OpenShapeCollections)
                   || licenseManager.IsEnabled(Functions.SaveShapeCollections);
        }

        /// <summary>
        /// Provides access to the Professional license functions.
        /// </summary>
        public new class Functions : Framework.License.License.Functions
        {
            /// <summary>
            /// This helper mirrors the one in the other license classes. A three-argument call from
            /// a field initializer binds here, and the Professional id and name are added as the
            /// owner. Every function below uses it, so each one reports Professional as its owning
            /// license even when its resource key, such as LicenseNameLists or
            /// JobBuilderLicenseName, does not carry the Professional prefix.
            /// </summary>
            static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                // Using this nested class's initializers reads the outer static LicenseId and
                // LicenseName, which forces Professional's static initialization to run first.
                // Because of that, LicenseName already holds the resource text when each function
                // is created. Both fields are mutable statics. Any assignment to them would take
                // effect only for functions created afterwards, so every function's owner id and
                // name stay equal to the values the license instance reports only while the fields
                // stay unchanged.
                return CreateLicensedFunction(id, name, description, LicenseId, LicenseName);
            }

            /// <summary>
            /// License function for Advanced Filter Panel Properties.
            /// </summary>
            public static readonly LicensedFunction AdvancedFilterPanelProperties = CreateLicensedFunction("advancedFilterPanelProperties", Framework.Properties.Resources.LicenseFeatureNameProfessionalAdvancedFilterPanelProperties, Framework.Properties.Resources.LicenseFeatureNameProfessionalAdvancedFilterPanelPropertiesDescription);

            /// <summary>
            /// License function for Advanced Document Properties.
            /// </summary>
            public static readonly LicensedFunction AdvancedDocumentProperties = CreateLicensedFunction("advancedDocumentProperties", Framework.Properties.Resources.LicenseFeatureNameProfessionalAdvancedDocumentProperties, Framework.Properties.Resources.LicenseFeatureNameProfessionalAdvancedDocumentPropertiesDescription);

            /// <summary>
            /// License function for Record Tag Panel.
            /// </summary>
            public static readonly LicensedFunction RecordTagPanel = CreateLicensedFunction("recordTagPanel", Framework.Properties.Resources.LicenseFeatureNameProfessionalRecordTagPanel, Framework.Properties.Resources.LicenseFeatureNameProfessionalRecordTagPanelDescription);

            /// <summary>
            /// License function for Create information link.
            /// </summary>
            public static readonly LicensedFunction CreateInformationLink = CreateLicensedFunction("createInformationLink", Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateInformationLink, Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateInformationLinkDescription);

            /// <summary>
            /// License function for Create text area.
            /// </summary>
            public static readonly LicensedFunction CreateTextArea = CreateLicensedFunction("createTextArea", Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateTextArea, Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateTextAreaDescription);

            /// <summary>
            /// License function for Create Graphical Table.
            /// </summary>
            public static readonly LicensedFunction CreateGraphicalTable = CreateLicensedFunction("createGraphicalTable ", Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateGraphicalTable, Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateGraphicalTableDescription);

            /// <summary>
            /// License function for Open database data.
            /// </summary>
            public static readonly LicensedFunction OpenDatabaseData = CreateLicensedFunction("openDatabaseData", Framework.Properties.Resources.LicenseFeatureNameProfessionalOpenDatabaseData, Framework.Properties.Resources.LicenseFeatureNameProfessionalOpenDatabaseDataDescription);

            /// <summary>
            /// License function for Simple data properties.
            /// </summary>
            public static readonly LicensedFunction SimpleDataProperties = CreateLicensedFunction("SimpleDataProperties", Framework.Properties.Resources.LicenseFeatureNameProfessionalSimpleDataProperties, Framework.Properties.Resources.LicenseFeatureNameProfessionalSimpleDataPropertiesDescription);

            /// <summary>
            /// License function for Create summary table.
            /// </summary>
            public static readonly LicensedFunction CreateSummaryTable = CreateLicensedFunction("createSummaryTable", Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateSummaryTable, Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateSummaryTableDescription);

            /// <summary>
            /// License function for Load data on demand.
            /// </summary>
            public static readonly LicensedFunction LoadDataOnDemand = CreateLicensedFunction("loadDataOnDemand", Framework.Properties.Resources.LicenseFeatureNameProfessionalLoadDataOnDemand, Framework.Properties.Resources.LicenseFeatureNameProfessionalLoadDataOnDemandDescription);

            /// <summary>
            /// License function for Exportability.
            /// </summary>
            public static readonly LicensedFunction Exportability = CreateLicensedFunction("exportability", Framework.Properties.Resources.LicenseFeatureNameProfessionalExportability, Framework.Properties.Resources.LicenseFeatureNameProfessionalExportabilityDescription);

            /// <summary>
            /// License function for Create scatter plot 3d.
            /// </summary>
            public static readonly LicensedFunction CreateScatterPlot3d = CreateLicensedFunction("createScatterPlot3d", Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateScatterPlot3d, Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateScatterPlot3dDescription);

            /// <summary>
            /// License function for Create heat map.
            /// </summary>
            public static readonly LicensedFunction CreateHeatMap = CreateLicensedFunction("createHeatMap", Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateHeatMap, Framework.Properties.Resources.LicenseFeatureNameProfessionalCreateHeatMapDescription);

            /// <summary>
            /// License function for Lists.
            /// </summary>
            public static readonly LicensedFunction Lists = CreateLicensedFunction("Elteno.Lists", Framework.Properties.Resources.LicenseNameLists, Framework.Properties.Resources.LicenseNameListsDescription);

            /// <summary>
            /// License function for Custom Query.
            /// </summary>
            public static readonly LicensedFunction CustomQuery = CreateLicensedFunction("customQuery", Framework.Properties.Resources.LicenseFeatureNameCustomQuery, Framework.Properties.Resources.LicenseFeatureDescriptionAuthorCustomQuery);

            /// <summary>
            /// License function for alert user-interface features.
            /// </summary>
            public static readonly LicensedFunction LaunchAlertUi = CreateLicensedFunction("launchAlertUi", Framework.Properties.Resources.LicenseFeatureNameLaunchAlertUi, Framework.Properties.Resources.LicenseFeatureNameLaunchAlertUiDescription);

            /// <summary>
            /// License function to configure external actions.
            /// </summary>
            public static readonly LicensedFunction ConfigureExternalActions = CreateLicensedFunction("configureExternalActions", Framework.Properties.Resources.LicenseFeatureNameConfigureExternalActions, Framework.Properties.Resources.LicenseFeatureNameConfigureExternalActionsDescription);

            /// <summary>
            /// License function to author scripts.
            /// </summary>
            public static readonly LicensedFunction AuthorScripts = CreateLicensedFunction("author_script", Framework.Properties.Resources.LicenseFeatureNameAuthorScripts, Framework.Properties.Resources.LicenseFeatureDescriptionAuthorScripts);

            /// <summary>
            /// <see cref="LicensedFunction"/> for the Elteno Automation Services (Job Builder).
            /// </summary>
            public static readonly LicensedFunction JobBuilder = CreateLicensedFunction("Elteno.Automation.JobBuilder", Framework.Properties.Resources.JobBuilderLicenseName, Framework.Properties.Resources.JobBuilderLicenseDescription);

            /// <summary>
            /// <see cref="LicensedFunction"/> for opening shape collections.
            /// </summary>
            public static readonly LicensedFunction OpenShapeCollections = CreateLicensedFunction("openShapeCollections", Framework.Properties.Resources.LicenseFeatureNameProfessionalOpenShapeCollections, Framework.Properties.Resources.LicenseFeatureNameProfessionalOpenShapeCollectionsDescription);

            /// <summary>
            /// <see cref="LicensedFunction"/> for saving shape collections.
            /// </summary>
            public static readonly LicensedFunction SaveShapeCollections = CreateLicensedFunction("saveShapeCollections", Framework.Properties.Resources.LicenseFeatureNameProfessionalSaveShapeCollections, Framework.Properties.Resources.LicenseFeatureNameProfessionalSaveShapeCollectionsDescription);

            /// <summary>
            /// <see cref="LicensedFunction"/> for the Active Spaces feature (<see cref="ActiveSpacesLicense"/>).
            /// </summary>
            public static readonly LicensedFunction ActiveSpaces = CreateLicensedFunction("activeSpaces", Framework.Properties.Resources.LicenseFeatureNameProfessionalActiveSpaces, Framework.Properties.Resources.LicenseFeatureNameProfessionalActiveSpacesDescription);
        }
    }
}
