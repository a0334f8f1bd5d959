/*
 * Maps each application feature to the license function that gates it, as static ILicensedFeature
 * fields that callers check with a LicenseManager and log usage through. Most fields reuse a
 * function from a license package unchanged. Some wrap a function in
 * LicensedOnDesktopUnavailableInWeb, which pairs it with a fixed web-side function and lets the
 * license manager choose between the two on every check. Others combine several functions in
 * AnyLicensedFeature, which counts as enabled when any of its parts is. Static initializers run in
 * textual order, so a composite may only reference fields declared above it.
 */
using System;
using System.Linq;
using System.Text;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Logging;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Licenses
{
	/// <summary>
	/// Only static fields and private nested types, so the class is a lookup table rather than
	/// something to instantiate. Every field is typed ILicensedFeature, which is what lets callers
	/// reach the explicitly implemented IsEnabled and GetDisplayString of the private wrappers.
	/// </summary>
	internal class LicensedFeatures
	{
		#region OpenFile
		/// <summary>
		/// The three open entries are the View package's functions themselves, with no wrapper, so
		/// they report exactly what that package reports.
		/// </summary>
		internal static readonly ILicensedFeature OpenFile = View.Functions.OpenFile;
		internal static readonly ILicensedFeature OpenFromLibrary = View.Functions.OpenFromLibrary;
		internal static readonly ILicensedFeature OpenLinkedData = View.Functions.OpenLinkedData;
		#endregion

		internal static readonly ILicensedFeature CreateMultipleViews = View.Functions.CreateMultipleViews;

		/// <summary>
		/// The field name differs from its source: this is the View package's OpenWebPlayer
		/// function, so checks through LogInToWebClient and through OpenWebPlayer share one license
		/// state.
		/// </summary>
		internal static readonly ILicensedFeature LogInToWebClient = View.Functions.OpenWebPlayer;

		#region Enterprise Player

        /// <summary>
        /// The license package is fully qualified here because inside this class the simple name
        /// EnterprisePlayer would resolve to this field. The same applies to the Diagnostics and
        /// WebAuthor fields further down, while Professional, Metrics and the other packages have
        /// no same-named field and are written unqualified.
        /// </summary>
        internal static readonly ILicensedFeature EnterprisePlayer = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.EnterprisePlayer;

		internal static readonly ILicensedFeature SaveDxpFile = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.SaveDxpFile;
		internal static readonly ILicensedFeature SaveToLibrary = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.SaveToLibrary;
		internal static readonly ILicensedFeature ExportToPowerPoint = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ExportToPowerPoint;
		internal static readonly ILicensedFeature ExportToPdf = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ExportToPdf;
		internal static readonly ILicensedFeature ExportImage = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ExportImage;
		internal static readonly ILicensedFeature ExportData = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ExportData;
		internal static readonly ILicensedFeature Print = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.Print;
		internal static readonly ILicensedFeature Find = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.Find;
		internal static readonly ILicensedFeature ShowDoD = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ShowDoD;
		internal static readonly ILicensedFeature UndoRedo = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.UndoRedo;
        internal static readonly ILicensedFeature BookmarkPanel = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.BookmarkPanel;

		/// <summary>
		/// Private and public bookmarks stay separate here so callers can gate each kind on its
		/// own, and the combined field below serves callers that need only one of them.
		/// </summary>
		internal static readonly ILicensedFeature BookmarksPrivate = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.BookmarksPrivate;
		internal static readonly ILicensedFeature BookmarksPublic = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.BookmarksPublic;
		/// <summary>
		/// Enabled when either bookmark function is enabled. BookmarksPublic is read through the
		/// field declared just above, which is already assigned because static initializers run top
		/// to bottom. A field declared lower down would still be null at this point and would fail
		/// later inside IsEnabled.
		/// </summary>
		internal static readonly ILicensedFeature BookmarksPrivateOrPublic = new AnyLicensedFeature(Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.BookmarksPrivate, BookmarksPublic);
		internal static readonly ILicensedFeature ChangePassword = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ChangePassword;
		internal static readonly ILicensedFeature ShareLink = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ShareLink;
		internal static readonly ILicensedFeature WebPagePanel = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.WebPagePanel;
		internal static readonly ILicensedFeature FilterPanel = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.FilterPanel;
		/// <summary>
		/// This field's name shadows the Diagnostics license package, which is why the
		/// ApplicationProfiler entry near the end uses the full namespace.
		/// </summary>
		internal static readonly ILicensedFeature Diagnostics = new LicensedOnDesktopUnavailableInWeb(Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.Diagnostics);
		internal static readonly ILicensedFeature UseExternalActions = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.UseExternalActions;
		internal static readonly ILicensedFeature CreateCollaborationConversations = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.CreateCollaborationConversations;
		internal static readonly ILicensedFeature ViewCollaborationConversations = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ViewCollaborationConversations;
		internal static readonly ILicensedFeature AccessToExtensions = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.AccessToExtensions;

		internal static readonly ILicensedFeature ModsUseTrust = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ModsUseTrust;

		internal static readonly ILicensedFeature ExternalActionUseTrust = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.ExternalActionUseTrust;

        /// <summary>
        /// Although it sits in the Enterprise Player region, this entry comes from the WebAuthor
        /// package.
        /// </summary>
        internal static readonly ILicensedFeature ViewAddOnsBrowser = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.ViewAddOnsBrowser;

        internal static readonly ILicensedFeature DynamicWelcomeScreen = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.DynamicWelcomeScreen;

        internal static readonly ILicensedFeature LearnAndDiscover = Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions.LearnAndDiscover;

        #endregion

        internal static readonly ILicensedFeature OpenFileData = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.OpenFileData;
		internal static readonly ILicensedFeature OpenLibraryData = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.OpenLibraryData;
		internal static readonly ILicensedFeature OpenLibraryDataConnection = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.OpenLibraryDataConnection;
		/// <summary>
		/// Desktop-only wrappers like this keep the Professional function for the desktop side and
		/// pair it with the fixed web-side function. Which of the two decides the result is left to
		/// LicenseManager.ChooseLicensedFeature on each check.
		/// </summary>
		internal static readonly ILicensedFeature OpenDatabaseData = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.OpenDatabaseData);
		internal static readonly ILicensedFeature OpenInformationLinks = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.OpenInformationLinks;
		internal static readonly ILicensedFeature ReplaceData = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.ReplaceData;
		internal static readonly ILicensedFeature OpenEmptyData = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.OpenEmptyData;
		internal static readonly ILicensedFeature InsertNewColumn = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.InsertNewColumn;
		internal static readonly ILicensedFeature MergeData = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.MergeData;
		internal static readonly ILicensedFeature ManageDataTables = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.ManageDataTables;
		internal static readonly ILicensedFeature LoadDataOnDemand = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.LoadDataOnDemand);

		internal static readonly ILicensedFeature CreateInformationLink = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.CreateInformationLink);

		internal static readonly ILicensedFeature InformationModelElementAdministrate = InformationModeler.Functions.InformationModelElementAdministrate;
		internal static readonly ILicensedFeature InformationModelAdministrate = InformationModeler.Functions.InformationModelAdministrate;

		// Visualizations
		internal static readonly ILicensedFeature CreatePage = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreatePage;
        internal static readonly ILicensedFeature CreateTable = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateTable;
        /// <summary>
        /// The graphical table is wrapped desktop-only, while the plain table and cross table
        /// beside it come unwrapped from WebAuthor.
        /// </summary>
        internal static readonly ILicensedFeature CreateGraphicalTable = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.CreateGraphicalTable);
        internal static readonly ILicensedFeature CreateCrossTable = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateCrossTable;
        internal static readonly ILicensedFeature CreateBarChart = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateBarChart;
		internal static readonly ILicensedFeature CreateWaterfallChart = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateWaterfallChart;
		internal static readonly ILicensedFeature CreateLineChart = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateLineChart;
		internal static readonly ILicensedFeature CreateCombinationChart = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateCombinationChart;
		internal static readonly ILicensedFeature CreatePieChart = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreatePieChart;
		internal static readonly ILicensedFeature CreateScatterPlot = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateScatterPlot;
		internal static readonly ILicensedFeature CreateScatterPlot3d = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.CreateScatterPlot3d);
		internal static readonly ILicensedFeature CreateMapChart = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateMapChart;
		internal static readonly ILicensedFeature CreateTreemap = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateTreemap;
		/// <summary>
		/// Unlike the wrapped 3D scatter plot above, the heat map uses the Professional function
		/// directly, so both clients get the same check.
		/// </summary>
		internal static readonly ILicensedFeature CreateHeatMap = Professional.Functions.CreateHeatMap;
		internal static readonly ILicensedFeature CreateParallelPlot = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateParallelPlot;

		#region Preels
		/// <summary>
		/// The summary table is unwrapped, but the text area below is desktop-only, although both
		/// come from Professional.
		/// </summary>
		internal static readonly ILicensedFeature CreateSummaryTable = Professional.Functions.CreateSummaryTable;
		internal static readonly ILicensedFeature CreateTextArea = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.CreateTextArea);
		#endregion

		// Visualization properties
		internal static readonly ILicensedFeature AdvancedVisualizationProperties = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.AdvancedVisualizationProperties;
		internal static readonly ILicensedFeature SimpleVisualizationProperties = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.SimpleVisualizationProperties;
		internal static readonly ILicensedFeature ChangeColumnSelector = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.ChangeColumnSelector;
		/// <summary>
		/// Enabled with either simple or advanced visualization properties. This composite is
		/// itself a part of the next field and of ViewDocumentProperties, so it must stay declared
		/// above both.
		/// </summary>
		internal static readonly ILicensedFeature SimpleOrAdvancedVisualizationProperties = new AnyLicensedFeature(AdvancedVisualizationProperties, Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.SimpleVisualizationProperties);
		/// <summary>
		/// Nested composite that is enabled if any of three underlying functions is. Its display
		/// string puts the inner composite's joined text and the column selector's text together
		/// with the same separator, which gives one flat string of three parts.
		/// </summary>
		internal static readonly ILicensedFeature ChangeColumnSelectorOrSimpleOrAdvancedVisualizationProperties = new AnyLicensedFeature(SimpleOrAdvancedVisualizationProperties, Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.ChangeColumnSelector);
		internal static readonly ILicensedFeature ErrorBars = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.ErrorBars;

		internal static readonly ILicensedFeature SimpleFilterPanelProperties = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.SimpleFilterPanelProperties;
		internal static readonly ILicensedFeature AdvancedFilterPanelProperties = Professional.Functions.AdvancedFilterPanelProperties;

		/// <summary>
		/// Filtering schemes are allowed with either advanced visualization properties or advanced
		/// filter panel properties. Both parts are declared above, so neither is null here.
		/// </summary>
		internal static readonly ILicensedFeature FilteringSchemes = new AnyLicensedFeature(AdvancedVisualizationProperties, AdvancedFilterPanelProperties);
		
		/// <summary>
		/// Simple data properties are a desktop-only Professional function, while advanced data
		/// properties below come unwrapped from WebAuthor.
		/// </summary>
		internal static readonly ILicensedFeature SimpleDataProperties = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.SimpleDataProperties);
		internal static readonly ILicensedFeature AdvancedDataProperties = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.AdvancedDataProperties;
		internal static readonly ILicensedFeature AdvancedDocumentProperties = Professional.Functions.AdvancedDocumentProperties;

		internal static readonly ILicensedFeature DataPanel = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.DataPanel;
		internal static readonly ILicensedFeature RecordTagPanel = Professional.Functions.RecordTagPanel;

		internal static readonly ILicensedFeature Exportability = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.Exportability);
		internal static readonly ILicensedFeature Lists = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.Lists);
		internal static readonly ILicensedFeature CustomQuery = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.CustomQuery);
		internal static readonly ILicensedFeature CreateAnnotations = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateAnnotations;
		internal static readonly ILicensedFeature CreateKpiChart = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CreateKpiChart;
		internal static readonly ILicensedFeature ReplaceValuesInVisualizations = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.ReplaceValuesInVisualizations;

		internal static readonly ILicensedFeature LaunchAlertUi = new LicensedOnDesktopUnavailableInWeb(Professional.Functions.LaunchAlertUi);

		internal static readonly ILicensedFeature CustomizeQuickAccessToolbar = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CustomizeQuickAccessToolbar;

		internal static readonly ILicensedFeature DataActionRecommendations = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.DataActionRecommendations;

		internal static readonly ILicensedFeature ConfigureExternalActions = Professional.Functions.ConfigureExternalActions;
		/// <summary>
		/// Either the open or the save shape-collection function enables opening, so a license
		/// holding only the save function can also open. The next field checks the save function
		/// alone.
		/// </summary>
		internal static readonly ILicensedFeature OpenShapeCollections = new AnyLicensedFeature(Professional.Functions.OpenShapeCollections, Professional.Functions.SaveShapeCollections);
		internal static readonly ILicensedFeature SaveShapeCollections = Professional.Functions.SaveShapeCollections;
		internal static readonly ILicensedFeature AuthorScripts = Professional.Functions.AuthorScripts;
		internal static readonly ILicensedFeature JobBuilder = Professional.Functions.JobBuilder;

		/// <summary>
		/// These entries come from the DataScience package and are not wrapped, so both clients
		/// check them the same way.
		/// </summary>
		internal static readonly ILicensedFeature CreateAndConfigureDataScienceMods = DataScience.Functions.CreateAndConfigureDataScienceMods;
		internal static readonly ILicensedFeature AddAndConfigureBuiltInDataFunctions = DataScience.Functions.AddAndConfigureBuiltInDataFunctions;
		internal static readonly ILicensedFeature ConfigureViolin = DataScience.Functions.ConfigureViolin;
		internal static readonly ILicensedFeature AdvancedAggregationMethods = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.AdvancedAggregationMethods;
		internal static readonly ILicensedFeature CustomExpressions = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.CustomExpressions;

		internal static readonly ILicensedFeature ExecuteDataFunctions = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.ExecuteDataFunctions;

		internal static readonly ILicensedFeature PinDataFunctions = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.PinDataFunctions;

		internal static readonly ILicensedFeature FxFlyout = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.FxFlyout;

		internal static readonly ILicensedFeature AddAndConfigureReferenceLayers = DataScience.Functions.AddAndConfigureReferenceLayers;

		#region Metrics
		/// <summary>
		/// The Metrics region reuses that package's functions one to one, including the
		/// curve-fitting entries, and nothing here combines or wraps them.
		/// </summary>
		internal static readonly ILicensedFeature CreateBoxPlot = Metrics.Functions.CreateBoxPlot;
		internal static readonly ILicensedFeature SetColumnFromMarked = Metrics.Functions.SetColumnFromMarked;
		internal static readonly ILicensedFeature LineSimilarity = Metrics.Functions.LineSimilarity;
		internal static readonly ILicensedFeature KMeansClustering = Metrics.Functions.KMeansClustering;
		internal static readonly ILicensedFeature HierarchicalClustering = Metrics.Functions.HierarchicalClustering;
		internal static readonly ILicensedFeature DataRelationships = Metrics.Functions.DataRelationships;
		internal static readonly ILicensedFeature CurveDraw = Metrics.Functions.CurveDraw;
		internal static readonly ILicensedFeature CurveFromDataTable = Metrics.Functions.CurveFromDataTable;
		internal static readonly ILicensedFeature StraightLine = Metrics.Functions.StraightLine;
		internal static readonly ILicensedFeature PolynomialCurve = Metrics.Functions.PolynomialCurve;
		internal static readonly ILicensedFeature LogisticRegressionCurve = Metrics.Functions.LogisticRegressionCurve;
		internal static readonly ILicensedFeature PowerCurve = Metrics.Functions.PowerCurve;
		internal static readonly ILicensedFeature GaussianCurve = Metrics.Functions.GaussianCurve;
		internal static readonly ILicensedFeature LogarithmicCurve = Metrics.Functions.LogarithmicCurve;
		internal static readonly ILicensedFeature ExponentialCurve = Metrics.Functions.ExponentialCurve;

		internal static readonly ILicensedFeature RegisterDataFunctions = Metrics.Functions.RegisterDataFunctions;
		internal static readonly ILicensedFeature PredictiveModeling = Metrics.Functions.PredictiveModeling;
        internal static readonly ILicensedFeature InsertPredictedColumn = Metrics.Functions.InsertPredictedColumn;
		#endregion

		#region WEB
		/// <summary>
		/// Only these two entries come from the WebPlayer package.
		/// </summary>
		internal static readonly ILicensedFeature FavoriteCounter = WebPlayer.Functions.FavoriteCounter;

		internal static readonly ILicensedFeature ExternalUpdate = WebPlayer.Functions.ExternalUpdate;
		#endregion

		/// <summary>
		/// Declaring a field named WebAuthor is what forces every earlier use of the WebAuthor
		/// package in this class to carry its full namespace.
		/// </summary>
		internal static readonly ILicensedFeature WebAuthor = Elteno.Dxp.Framework.Licenses.WebAuthor.Functions.WebAuthor;

		internal static readonly ILicensedFeature Administrate = Administrator.Functions.Administrate;

		#region Diagnostics
		internal static readonly ILicensedFeature ApplicationProfiler = Elteno.Dxp.Framework.Licenses.Diagnostics.Functions.ApplicationProfiler;
		#endregion

		#region Aggregates to simplify checking.
		/// <summary>
		/// Enabled by any of three parts, one of which is itself a composite. Example: with only
		/// ExecuteDataFunctions enabled, IsEnabled is true, and LogUsage forwards only to
		/// ExecuteDataFunctions, because the nested composite reports as disabled and is filtered
		/// out.
		/// </summary>
		internal static readonly ILicensedFeature ViewDocumentProperties = new AnyLicensedFeature(AdvancedDocumentProperties, SimpleOrAdvancedVisualizationProperties, ExecuteDataFunctions);
		#endregion


		/// <summary>
		/// Specifies a different license for when the desktop client is used as compared to using the web client.
		/// </summary>
		[Serializable]
		[NotPersisted]
		private class LicensedOnDesktopUnavailableInWeb : ILicensedFeature
		{
			/// <summary>
			/// Source of the desktop-side decision and the only target of usage logging, whichever
			/// client is running.
			/// </summary>
			private readonly ILicensedFeature desktopLicense;

			/// <summary>
			/// Fixed in the field initializer instead of being passed in, so every wrapper of this
			/// type shares the same web-side function.
			/// </summary>
			private readonly ILicensedFeature webLicense = License.License.Functions.AlwaysDisabled;


			internal LicensedOnDesktopUnavailableInWeb(ILicensedFeature desktopLicense)
			{
				this.desktopLicense = desktopLicense;
			}


			/// <summary>
			/// The headings use AppendLine but the licenses use Append, so the web heading follows
			/// directly after the desktop license's text unless that text ends with a line break.
			/// </summary>
			public override string ToString()
			{
				StringBuilder result = new StringBuilder();
				result.AppendLine("Desktop client:");
				result.Append(desktopLicense);
				result.AppendLine("License in web client:");
				result.Append(webLicense);
				return result.ToString();
			}


			/// <summary>
			/// The manager chooses between the desktop and web functions, and the chosen one is
			/// then evaluated against the same manager, so the wrapper holds no client logic of its
			/// own.
			/// </summary>
			bool ILicensedFeature.IsEnabled(LicenseManager licenseManager)
			{
				return licenseManager.ChooseLicensedFeature(desktopLicense, webLicense).IsEnabled(licenseManager);
			}

			/// <summary>
			/// Usage is always logged against the desktop function, even when the web-side function
			/// decided the check.
			/// </summary>
			public void LogUsage(params SupplementaryInfo[] supplementaryInfo)
			{
				desktopLicense.LogUsage(supplementaryInfo);
			}

			/// <summary>
			/// Supplementary usage follows the same rule and goes to the desktop function only.
			/// </summary>
			public void LogSupplementaryUsage(params SupplementaryInfo[] info)
			{
				desktopLicense.LogSupplementaryUsage(info);
			}


			/// <summary>
			/// Uses the same choice as IsEnabled, so the text shown matches the function that
			/// actually decided the check.
			/// </summary>
			string ILicensedFeature.GetDisplayString(LicenseManager licenseManager)
			{
				return licenseManager.ChooseLicensedFeature(desktopLicense, webLicense).GetDisplayString(licenseManager);
			}
		}


		/// <summary>
		/// Composite that is enabled when any of its parts is. The parts may themselves be
		/// composites or desktop-only wrappers, so checks and display strings work recursively.
		/// </summary>
		private class AnyLicensedFeature: ILicensedFeature
		{
			/// <summary>
			/// Holds the params array as passed, in declaration order. That order decides the order
			/// of the display string and the order in which parts are checked.
			/// </summary>
			private readonly ILicensedFeature[] features;


			public AnyLicensedFeature(params ILicensedFeature[] features)
			{
				this.features = features;
			}


			/// <summary>
			/// Any stops at the first enabled part, so later parts are not evaluated once one
			/// passes. An empty list yields false.
			/// </summary>
			bool ILicensedFeature.IsEnabled(LicenseManager licenseManager)
			{
				return features.Any(f => f.IsEnabled(licenseManager));
			}


			/// <summary>
			/// LogUsage receives no LicenseManager, so this helper fetches one from
			/// AnalysisServices in order to filter the parts. Because Where is lazy, each part's
			/// IsEnabled runs while the actions are applied, one part at a time.
			/// </summary>
			private void ForEachEnabledFeatureDo(Action<ILicensedFeature> logAction)
			{
				LicenseManager licenseManager = AnalysisServices.GetService<LicenseManager>();
				features.Where(f => f.IsEnabled(licenseManager)).ForEach(logAction);
			}


			/// <summary>
			/// Usage is logged only against the parts that are enabled. Example: in
			/// BookmarksPrivateOrPublic with only the public function enabled, just BookmarksPublic
			/// logs, and if both are enabled, both log.
			/// </summary>
			public void LogUsage(params SupplementaryInfo[] supplementaryInfo)
			{
				ForEachEnabledFeatureDo(f => f.LogUsage(supplementaryInfo));
			}


			/// <summary>
			/// Unlike LogUsage, supplementary usage goes to every part whether enabled or not, and
			/// it needs no license manager.
			/// </summary>
			public void LogSupplementaryUsage(params SupplementaryInfo[] info)
			{
				features.ForEach(f => f.LogSupplementaryUsage(info));
			}


			/// <summary>
			/// Joins each part's display string with " | " in declaration order, so two parts show
			/// as "A | B". A nested composite contributes its own already joined text.
			/// </summary>
			string ILicensedFeature.GetDisplayString(LicenseManager licenseManager)
			{
				return string.Join(" | ", features.Select(f => f.GetDisplayString(licenseManager)));
			}
		}
	}
}
