namespace Elteno.Dxp.Loader.Properties {
    /// <summary>
    ///   En strongly-typed resursklass, för att söka efter lokaliserade strängar osv.
    /// </summary>
    // Den här klassen har genererats automatiskt av klassen StronglyTypedResourceBuilder
    // -klass genom ett verktyg som ResGen eller Visual Studio.
    // För att lägga till eller ta bort ett medlem, redigera .ResX-filen och kör ResGen
    // igen med /str-alternativet, eller skapa om ditt VS-projekt.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returnerar cachelagrad ResourceManager-instans som används av den här klassen.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Loader.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Åsidosätter den aktuella trådens CurrentUICulture-egenskap för alla
        ///   resurshämtningar via den här strongly typed resursklassen.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AddServerFormText {
            get {
                return ResourceManager.GetString("AddServerFormText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad resurs av typen System.Drawing.Icon som liknar (ikon).
        /// </summary>
        internal static System.Drawing.Icon Application {
            get {
                object obj = ResourceManager.GetObject("Application", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string ClientCertificateLoginStepsMessage {
            get {
                return ResourceManager.GetString("ClientCertificateLoginStepsMessage", resourceCulture);
            }
        }
        
        internal static string ClientVersionToLowForServer {
            get {
                return ResourceManager.GetString("ClientVersionToLowForServer", resourceCulture);
            }
        }
        
        internal static string CommandLineIncorrectServerArgument {
            get {
                return ResourceManager.GetString("CommandLineIncorrectServerArgument", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchAcceptUpdates {
            get {
                return ResourceManager.GetString("CommandLineSwitchAcceptUpdates", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchApplicationProfiler {
            get {
                return ResourceManager.GetString("CommandLineSwitchApplicationProfiler", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchCulture {
            get {
                return ResourceManager.GetString("CommandLineSwitchCulture", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchDebug {
            get {
                return ResourceManager.GetString("CommandLineSwitchDebug", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchDebugLogging {
            get {
                return ResourceManager.GetString("CommandLineSwitchDebugLogging", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchDisableUpdate {
            get {
                return ResourceManager.GetString("CommandLineSwitchDisableUpdate", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchEnablePerformanceCounters {
            get {
                return ResourceManager.GetString("CommandLineSwitchEnablePerformanceCounters", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchExecutingBootstrapLoader {
            get {
                return ResourceManager.GetString("CommandLineSwitchExecutingBootstrapLoader", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchFile {
            get {
                return ResourceManager.GetString("CommandLineSwitchFile", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchForceShowLoginDialog {
            get {
                return ResourceManager.GetString("CommandLineSwitchForceShowLoginDialog", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchHelpDescription {
            get {
                return ResourceManager.GetString("CommandLineSwitchHelpDescription", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchHighDpiSupport {
            get {
                return ResourceManager.GetString("CommandLineSwitchHighDpiSupport", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchLoadAllModules {
            get {
                return ResourceManager.GetString("CommandLineSwitchLoadAllModules", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchOffline {
            get {
                return ResourceManager.GetString("CommandLineSwitchOffline", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchPassword {
            get {
                return ResourceManager.GetString("CommandLineSwitchPassword", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchQualificationExport {
            get {
                return ResourceManager.GetString("CommandLineSwitchQualificationExport", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchServer {
            get {
                return ResourceManager.GetString("CommandLineSwitchServer", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchServerArea {
            get {
                return ResourceManager.GetString("CommandLineSwitchServerArea", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchServerless {
            get {
                return ResourceManager.GetString("CommandLineSwitchServerless", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchTicket {
            get {
                return ResourceManager.GetString("CommandLineSwitchTicket", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchTraceLogging {
            get {
                return ResourceManager.GetString("CommandLineSwitchTraceLogging", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchUri {
            get {
                return ResourceManager.GetString("CommandLineSwitchUri", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchUsageDescription {
            get {
                return ResourceManager.GetString("CommandLineSwitchUsageDescription", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchUsername {
            get {
                return ResourceManager.GetString("CommandLineSwitchUsername", resourceCulture);
            }
        }
        
        internal static string CopyrightPreamble {
            get {
                return ResourceManager.GetString("CopyrightPreamble", resourceCulture);
            }
        }
        
        internal static string DefaultCancelButtonText {
            get {
                return ResourceManager.GetString("DefaultCancelButtonText", resourceCulture);
            }
        }
        
        internal static string DefaultErrorMessage {
            get {
                return ResourceManager.GetString("DefaultErrorMessage", resourceCulture);
            }
        }
        
        internal static string EditServerForm_NoDeploymentAreaRemembered {
            get {
                return ResourceManager.GetString("EditServerForm_NoDeploymentAreaRemembered", resourceCulture);
            }
        }
        
        internal static string EditServerForm_UsePublicAddress {
            get {
                return ResourceManager.GetString("EditServerForm_UsePublicAddress", resourceCulture);
            }
        }
        
        internal static string EditServerFormText {
            get {
                return ResourceManager.GetString("EditServerFormText", resourceCulture);
            }
        }
        
        internal static string EmptyPasswordText {
            get {
                return ResourceManager.GetString("EmptyPasswordText", resourceCulture);
            }
        }
        
        internal static string EmptyUsernameText {
            get {
                return ResourceManager.GetString("EmptyUsernameText", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_32BitProcess {
            get {
                return ResourceManager.GetString("ErrorCaption_32BitProcess", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_CommunicationError {
            get {
                return ResourceManager.GetString("ErrorCaption_CommunicationError", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_FolderCreationError {
            get {
                return ResourceManager.GetString("ErrorCaption_FolderCreationError", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_IncorrectAddress {
            get {
                return ResourceManager.GetString("ErrorCaption_IncorrectAddress", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_InvalidConfiguration {
            get {
                return ResourceManager.GetString("ErrorCaption_InvalidConfiguration", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_InvalidManifestXml {
            get {
                return ResourceManager.GetString("ErrorCaption_InvalidManifestXml", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_InvalidParameters {
            get {
                return ResourceManager.GetString("ErrorCaption_InvalidParameters", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_LicenseExpired {
            get {
                return ResourceManager.GetString("ErrorCaption_LicenseExpired", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_Net48NotInstalled {
            get {
                return ResourceManager.GetString("ErrorCaption_Net48NotInstalled", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_StarterVersionMismatch {
            get {
                return ResourceManager.GetString("ErrorCaption_StarterVersionMismatch", resourceCulture);
            }
        }
        
        internal static string ErrorCaption_UnknownError {
            get {
                return ResourceManager.GetString("ErrorCaption_UnknownError", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_32BitProcess {
            get {
                return ResourceManager.GetString("ErrorMessage_32BitProcess", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_AddServer {
            get {
                return ResourceManager.GetString("ErrorMessage_AddServer", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_BadCredentials {
            get {
                return ResourceManager.GetString("ErrorMessage_BadCredentials", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_CancelledUpdatesInBootstrapMode {
            get {
                return ResourceManager.GetString("ErrorMessage_CancelledUpdatesInBootstrapMode", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_CommunicationError {
            get {
                return ResourceManager.GetString("ErrorMessage_CommunicationError", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_EmptyCredentials {
            get {
                return ResourceManager.GetString("ErrorMessage_EmptyCredentials", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_FolderCreationError {
            get {
                return ResourceManager.GetString("ErrorMessage_FolderCreationError", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_GeneralError {
            get {
                return ResourceManager.GetString("ErrorMessage_GeneralError", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_InvalidManifestXml {
            get {
                return ResourceManager.GetString("ErrorMessage_InvalidManifestXml", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_InvalidParameters {
            get {
                return ResourceManager.GetString("ErrorMessage_InvalidParameters", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_InvalidUri {
            get {
                return ResourceManager.GetString("ErrorMessage_InvalidUri", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_Net48NotInstalled {
            get {
                return ResourceManager.GetString("ErrorMessage_Net48NotInstalled", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_OfflineAndBootstrap {
            get {
                return ResourceManager.GetString("ErrorMessage_OfflineAndBootstrap", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_OfflineAndUri {
            get {
                return ResourceManager.GetString("ErrorMessage_OfflineAndUri", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_OfflineLicenseExpired2 {
            get {
                return ResourceManager.GetString("ErrorMessage_OfflineLicenseExpired2", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_OfflineLicenseExpiredInfo {
            get {
                return ResourceManager.GetString("ErrorMessage_OfflineLicenseExpiredInfo", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_PleaseLoginInfo {
            get {
                return ResourceManager.GetString("ErrorMessage_PleaseLoginInfo", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_StarterVersionMismatch {
            get {
                return ResourceManager.GetString("ErrorMessage_StarterVersionMismatch", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_UnknownError {
            get {
                return ResourceManager.GetString("ErrorMessage_UnknownError", resourceCulture);
            }
        }
        
        internal static string FailedToShowHelp {
            get {
                return ResourceManager.GetString("FailedToShowHelp", resourceCulture);
            }
        }
        
        internal static string FailedToShowHelpTitle {
            get {
                return ResourceManager.GetString("FailedToShowHelpTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad resurs av typen System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Gradient {
            get {
                object obj = ResourceManager.GetObject("Gradient", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad resurs av typen System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Info16x16 {
            get {
                object obj = ResourceManager.GetObject("Info16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string IntegratedLoginPasswordMessage {
            get {
                return ResourceManager.GetString("IntegratedLoginPasswordMessage", resourceCulture);
            }
        }
        
        internal static string InvalidServerDeploymentMessage {
            get {
                return ResourceManager.GetString("InvalidServerDeploymentMessage", resourceCulture);
            }
        }
        
        internal static string LoginButtonDefaultText {
            get {
                return ResourceManager.GetString("LoginButtonDefaultText", resourceCulture);
            }
        }
        
        internal static string LoginButtonServerlessText {
            get {
                return ResourceManager.GetString("LoginButtonServerlessText", resourceCulture);
            }
        }
        
        internal static string LoginButtonServerlessTooltip {
            get {
                return ResourceManager.GetString("LoginButtonServerlessTooltip", resourceCulture);
            }
        }
        
        internal static string LoginButtonText {
            get {
                return ResourceManager.GetString("LoginButtonText", resourceCulture);
            }
        }
        
        internal static string LoginHeaderDoYouWantToConnectToServer {
            get {
                return ResourceManager.GetString("LoginHeaderDoYouWantToConnectToServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad resurs av typen System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap LoginScreen_336x432 {
            get {
                object obj = ResourceManager.GetObject("LoginScreen_336x432", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string LoginText {
            get {
                return ResourceManager.GetString("LoginText", resourceCulture);
            }
        }
        
        internal static string LoginToolTipText {
            get {
                return ResourceManager.GetString("LoginToolTipText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad resurs av typen System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Logo {
            get {
                object obj = ResourceManager.GetObject("Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string NoNetFrameworkModulesErrorMessage {
            get {
                return ResourceManager.GetString("NoNetFrameworkModulesErrorMessage", resourceCulture);
            }
        }
        
        internal static string OAuth2CancelButtonText {
            get {
                return ResourceManager.GetString("OAuth2CancelButtonText", resourceCulture);
            }
        }
        
        internal static string OAuth2LoginPasswordMessage {
            get {
                return ResourceManager.GetString("OAuth2LoginPasswordMessage", resourceCulture);
            }
        }
        
        internal static string OkButtonText {
            get {
                return ResourceManager.GetString("OkButtonText", resourceCulture);
            }
        }
        
        internal static string Progress_Canceled {
            get {
                return ResourceManager.GetString("Progress_Canceled", resourceCulture);
            }
        }
        
        internal static string Progress_DownloadingModule {
            get {
                return ResourceManager.GetString("Progress_DownloadingModule", resourceCulture);
            }
        }
        
        internal static string Progress_DownloadingSetupLauncher {
            get {
                return ResourceManager.GetString("Progress_DownloadingSetupLauncher", resourceCulture);
            }
        }
        
        internal static string Progress_DownloadingSetupLauncherLocalization {
            get {
                return ResourceManager.GetString("Progress_DownloadingSetupLauncherLocalization", resourceCulture);
            }
        }
        
        internal static string Progress_LoginSuccessful {
            get {
                return ResourceManager.GetString("Progress_LoginSuccessful", resourceCulture);
            }
        }
        
        internal static string Progress_LookingForUpdates {
            get {
                return ResourceManager.GetString("Progress_LookingForUpdates", resourceCulture);
            }
        }
        
        internal static string Progress_NoUpdates {
            get {
                return ResourceManager.GetString("Progress_NoUpdates", resourceCulture);
            }
        }
        
        internal static string Progress_OfflineMode {
            get {
                return ResourceManager.GetString("Progress_OfflineMode", resourceCulture);
            }
        }
        
        internal static string Progress_ParsingArguments {
            get {
                return ResourceManager.GetString("Progress_ParsingArguments", resourceCulture);
            }
        }
        
        internal static string Progress_StartingApplication {
            get {
                return ResourceManager.GetString("Progress_StartingApplication", resourceCulture);
            }
        }
        
        internal static string Progress_StartingLogin {
            get {
                return ResourceManager.GetString("Progress_StartingLogin", resourceCulture);
            }
        }
        
        internal static string Progress_UpdateAvailableProgress {
            get {
                return ResourceManager.GetString("Progress_UpdateAvailableProgress", resourceCulture);
            }
        }
        
        internal static string RequiredServerVersion {
            get {
                return ResourceManager.GetString("RequiredServerVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad resurs av typen System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap rss_16x16 {
            get {
                object obj = ResourceManager.GetObject("rss_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad resurs av typen System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Rss_border {
            get {
                object obj = ResourceManager.GetObject("Rss_border", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ServerAuthentication_Basic {
            get {
                return ResourceManager.GetString("ServerAuthentication_Basic", resourceCulture);
            }
        }
        
        internal static string ServerAuthentication_ClientCertificate {
            get {
                return ResourceManager.GetString("ServerAuthentication_ClientCertificate", resourceCulture);
            }
        }
        
        internal static string ServerAuthentication_Integrated {
            get {
                return ResourceManager.GetString("ServerAuthentication_Integrated", resourceCulture);
            }
        }
        
        internal static string ServerAuthentication_OAuth2Password {
            get {
                return ResourceManager.GetString("ServerAuthentication_OAuth2Password", resourceCulture);
            }
        }
        
        internal static string ServerAuthentication_EltenoWeb {
            get {
                return ResourceManager.GetString("ServerAuthentication_EltenoWeb", resourceCulture);
            }
        }
        
        internal static string ServerAuthentication_Unknown {
            get {
                return ResourceManager.GetString("ServerAuthentication_Unknown", resourceCulture);
            }
        }
        
        internal static string ServerDeploymentEmptyErrorMessage {
            get {
                return ResourceManager.GetString("ServerDeploymentEmptyErrorMessage", resourceCulture);
            }
        }
        
        internal static string ServerDetails_Address {
            get {
                return ResourceManager.GetString("ServerDetails_Address", resourceCulture);
            }
        }
        
        internal static string ServerDetails_Area {
            get {
                return ResourceManager.GetString("ServerDetails_Area", resourceCulture);
            }
        }
        
        internal static string ServerDetails_Authentication {
            get {
                return ResourceManager.GetString("ServerDetails_Authentication", resourceCulture);
            }
        }
        
        internal static string ServerDetails_Inaccessible {
            get {
                return ResourceManager.GetString("ServerDetails_Inaccessible", resourceCulture);
            }
        }
        
        internal static string ServerDetails_IncompatibleVersion {
            get {
                return ResourceManager.GetString("ServerDetails_IncompatibleVersion", resourceCulture);
            }
        }
        
        internal static string ServerDetails_Version {
            get {
                return ResourceManager.GetString("ServerDetails_Version", resourceCulture);
            }
        }
        
        internal static string ServerlessLoginMessage {
            get {
                return ResourceManager.GetString("ServerlessLoginMessage", resourceCulture);
            }
        }
        
        internal static string ServerlessServerTooltip {
            get {
                return ResourceManager.GetString("ServerlessServerTooltip", resourceCulture);
            }
        }
        
        internal static string ShutdownButtonText {
            get {
                return ResourceManager.GetString("ShutdownButtonText", resourceCulture);
            }
        }
        
        internal static string SplashInfo {
            get {
                return ResourceManager.GetString("SplashInfo", resourceCulture);
            }
        }
        
        internal static string StartMain_Failed_to_install_performance_counters_ {
            get {
                return ResourceManager.GetString("StartMain_Failed_to_install_performance_counters_", resourceCulture);
            }
        }
        
        internal static string StartMain_Failed_to_uninstall_performance_counters_ {
            get {
                return ResourceManager.GetString("StartMain_Failed_to_uninstall_performance_counters_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Söker efter en lokaliserad resurs av typen System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Transparent_12x12 {
            get {
                object obj = ResourceManager.GetObject("Transparent_12x12", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string Update_StartingSetupLauncher {
            get {
                return ResourceManager.GetString("Update_StartingSetupLauncher", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap Update {
            get {
                object obj = ResourceManager.GetObject("Update", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string UpdateExplanation_Available {
            get {
                return ResourceManager.GetString("UpdateExplanation_Available", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_Bootstrap {
            get {
                return ResourceManager.GetString("UpdateExplanation_Bootstrap", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_CurrentRunningVersion {
            get {
                return ResourceManager.GetString("UpdateExplanation_CurrentRunningVersion", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_Forced {
            get {
                return ResourceManager.GetString("UpdateExplanation_Forced", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_Forced_Update {
            get {
                return ResourceManager.GetString("UpdateExplanation_Forced_Update", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_InstallOrOffline {
            get {
                return ResourceManager.GetString("UpdateExplanation_InstallOrOffline", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_NewerMajorMinorAvailable {
            get {
                return ResourceManager.GetString("UpdateExplanation_NewerMajorMinorAvailable", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_NewerRunningSameMajorMinorAvailable {
            get {
                return ResourceManager.GetString("UpdateExplanation_NewerRunningSameMajorMinorAvailable", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_NewerVersion {
            get {
                return ResourceManager.GetString("UpdateExplanation_NewerVersion", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_NewerVersionAvilableFor {
            get {
                return ResourceManager.GetString("UpdateExplanation_NewerVersionAvilableFor", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_NewerVersionSentence2 {
            get {
                return ResourceManager.GetString("UpdateExplanation_NewerVersionSentence2", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_OlderMajorMinorAvailable {
            get {
                return ResourceManager.GetString("UpdateExplanation_OlderMajorMinorAvailable", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_OlderRunningSameMajorMinorAvailable {
            get {
                return ResourceManager.GetString("UpdateExplanation_OlderRunningSameMajorMinorAvailable", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_OlderVersion {
            get {
                return ResourceManager.GetString("UpdateExplanation_OlderVersion", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_OlderVersionAvilableFor {
            get {
                return ResourceManager.GetString("UpdateExplanation_OlderVersionAvilableFor", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_OtherInstalledVersions {
            get {
                return ResourceManager.GetString("UpdateExplanation_OtherInstalledVersions", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_OtherInstalledVersionsIncludesUnknown {
            get {
                return ResourceManager.GetString("UpdateExplanation_OtherInstalledVersionsIncludesUnknown", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_SameEltenoVersion {
            get {
                return ResourceManager.GetString("UpdateExplanation_SameEltenoVersion", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_SelectLanguage {
            get {
                return ResourceManager.GetString("UpdateExplanation_SelectLanguage", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_VersionWillBecome {
            get {
                return ResourceManager.GetString("UpdateExplanation_VersionWillBecome", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_VersionWillBecomeUnknownVersion {
            get {
                return ResourceManager.GetString("UpdateExplanation_VersionWillBecomeUnknownVersion", resourceCulture);
            }
        }
        
        internal static string UpdateExplanation_WhatToDo {
            get {
                return ResourceManager.GetString("UpdateExplanation_WhatToDo", resourceCulture);
            }
        }
        
        internal static string WorkofflineButtonText {
            get {
                return ResourceManager.GetString("WorkofflineButtonText", resourceCulture);
            }
        }
    }
}
