using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Elteno.Dxp.Data.Access.Properties
{
    /// <summary>
    /// Strongly typed access to the localized strings of this assembly.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Elteno.Dxp.Data.Access.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AdapterLibrary_EmptyLibraryDescription => ResourceManager.GetString("AdapterLibrary_EmptyLibraryDescription", resourceCulture);

        internal static string AdapterLibrary_OpenItemDescriptionFormat => ResourceManager.GetString("AdapterLibrary_OpenItemDescriptionFormat", resourceCulture);

        internal static string AdapterLibrary_SignInButtonText => ResourceManager.GetString("AdapterLibrary_SignInButtonText", resourceCulture);

        internal static string AdapterLibrary_SignInHelpLinkText => ResourceManager.GetString("AdapterLibrary_SignInHelpLinkText", resourceCulture);

        internal static string AdapterLibrary_SignInRequiredMessage => ResourceManager.GetString("AdapterLibrary_SignInRequiredMessage", resourceCulture);

        internal static string AdapterLibraryError_DefaultShortMessage => ResourceManager.GetString("AdapterLibraryError_DefaultShortMessage", resourceCulture);

        internal static string AuthenticationMethodNotSupportedMessage => ResourceManager.GetString("AuthenticationMethodNotSupportedMessage", resourceCulture);

        internal static string BasicAuthentication => ResourceManager.GetString("BasicAuthentication", resourceCulture);

        internal static string ColonWithoutSpaceStringForDisplay => ResourceManager.GetString("ColonWithoutSpaceStringForDisplay", resourceCulture);

        internal static string ColonWithSpaceStringForDisplay => ResourceManager.GetString("ColonWithSpaceStringForDisplay", resourceCulture);

        internal static string DataAdapterConnectionHostError => ResourceManager.GetString("DataAdapterConnectionHostError", resourceCulture);

        internal static string DataAdapterConnectionLoginError => ResourceManager.GetString("DataAdapterConnectionLoginError", resourceCulture);

        internal static string DataAdapterConnectionPasswordError => ResourceManager.GetString("DataAdapterConnectionPasswordError", resourceCulture);

        internal static string DataAdapterConnectionRefusedError => ResourceManager.GetString("DataAdapterConnectionRefusedError", resourceCulture);

        internal static string DataAdapterConnectionUnknownError => ResourceManager.GetString("DataAdapterConnectionUnknownError", resourceCulture);

        internal static string DataAdapterConnectionVersionError => ResourceManager.GetString("DataAdapterConnectionVersionError", resourceCulture);

        internal static string DataAdapterDataAccessServiceError => ResourceManager.GetString("DataAdapterDataAccessServiceError", resourceCulture);

        internal static string DataAdapterErrorDetailsLabel => ResourceManager.GetString("DataAdapterErrorDetailsLabel", resourceCulture);

        internal static string DataAdapterExternalError_ExternalErrorLabel => ResourceManager.GetString("DataAdapterExternalError_ExternalErrorLabel", resourceCulture);

        internal static string DataAdapterExternalQueryError_SubmittedQueryLabel => ResourceManager.GetString("DataAdapterExternalQueryError_SubmittedQueryLabel", resourceCulture);

        internal static string DataAdapterGenericInternalError => ResourceManager.GetString("DataAdapterGenericInternalError", resourceCulture);

        internal static string DataAdapterImpersonationError => ResourceManager.GetString("DataAdapterImpersonationError", resourceCulture);

        internal static string DataAdapterImpersonationError_Win32ErrorLabel => ResourceManager.GetString("DataAdapterImpersonationError_Win32ErrorLabel", resourceCulture);

        internal static string DataAdapterInternalError_InternalErrorLabel => ResourceManager.GetString("DataAdapterInternalError_InternalErrorLabel", resourceCulture);

        internal static string DataAdapterInternalError_NullValueReturned => ResourceManager.GetString("DataAdapterInternalError_NullValueReturned", resourceCulture);

        internal static string DataAdapterLimitExceededError => ResourceManager.GetString("DataAdapterLimitExceededError", resourceCulture);

        internal static string DataAdapterLimitExceededErrorHint => ResourceManager.GetString("DataAdapterLimitExceededErrorHint", resourceCulture);

        internal static string DataAdapterQueryTimeoutError => ResourceManager.GetString("DataAdapterQueryTimeoutError", resourceCulture);

        internal static string DataAdapterQueryTransformationComplexityError => ResourceManager.GetString("DataAdapterQueryTransformationComplexityError", resourceCulture);

        internal static string DataAdapterQueryTransformationError => ResourceManager.GetString("DataAdapterQueryTransformationError", resourceCulture);

        internal static string DataAdapterQueryTransformationError_TransformationErrorLabel => ResourceManager.GetString("DataAdapterQueryTransformationError_TransformationErrorLabel", resourceCulture);

        internal static string DataAdapterTokenError => ResourceManager.GetString("DataAdapterTokenError", resourceCulture);

        internal static string DataAdapterTokenError_CouldNotFindUnusedPort => ResourceManager.GetString("DataAdapterTokenError_CouldNotFindUnusedPort", resourceCulture);

        internal static string DataAdapterTokenError_CouldNotFindUnusedPortInRangeFormat => ResourceManager.GetString("DataAdapterTokenError_CouldNotFindUnusedPortInRangeFormat", resourceCulture);

        internal static string DataAdapterTokenError_InternalError => ResourceManager.GetString("DataAdapterTokenError_InternalError", resourceCulture);

        internal static string DataAdapterTokenError_InvalidSettingFormat => ResourceManager.GetString("DataAdapterTokenError_InvalidSettingFormat", resourceCulture);

        internal static string DataAdapterTokenError_MissingSettingFormat => ResourceManager.GetString("DataAdapterTokenError_MissingSettingFormat", resourceCulture);

        internal static string DataAdapterTokenRefreshError => ResourceManager.GetString("DataAdapterTokenRefreshError", resourceCulture);

        internal static string DataAdapterTokenRefreshError_InvalidCredentialsProfileFormat => ResourceManager.GetString("DataAdapterTokenRefreshError_InvalidCredentialsProfileFormat", resourceCulture);

        internal static string DataAdapterTokenRefreshError_TokenRefreshIsNotSupported => ResourceManager.GetString("DataAdapterTokenRefreshError_TokenRefreshIsNotSupported", resourceCulture);

        internal static string DataAdapterTokenRefreshError_UnknownError => ResourceManager.GetString("DataAdapterTokenRefreshError_UnknownError", resourceCulture);

        internal static string DataAdapterTooComplexExternalQueryError => ResourceManager.GetString("DataAdapterTooComplexExternalQueryError", resourceCulture);

        internal static string DataAdapterUnknownExternalError => ResourceManager.GetString("DataAdapterUnknownExternalError", resourceCulture);

        internal static string DataAdapterUnknownExternalQueryError => ResourceManager.GetString("DataAdapterUnknownExternalQueryError", resourceCulture);

        internal static string DataAdapterUnsupportedExternalQueryError => ResourceManager.GetString("DataAdapterUnsupportedExternalQueryError", resourceCulture);

        internal static string DataConnectionNameLabel => ResourceManager.GetString("DataConnectionNameLabel", resourceCulture);

        internal static string DriverUnavailableDueToBitnessMismatch => ResourceManager.GetString("DriverUnavailableDueToBitnessMismatch", resourceCulture);

        internal static string LogInToNameLabel => ResourceManager.GetString("LogInToNameLabel", resourceCulture);

        internal static string NoAuthentication => ResourceManager.GetString("NoAuthentication", resourceCulture);

        internal static string OAuth2CredentialsControl_AuthProviderRedirectText => ResourceManager.GetString("OAuth2CredentialsControl_AuthProviderRedirectText", resourceCulture);

        internal static string OAuth2CredentialsControl_ConnectionDetailsText => ResourceManager.GetString("OAuth2CredentialsControl_ConnectionDetailsText", resourceCulture);

        internal static string OAuth2CredentialsControl_LoginDialogTitle => ResourceManager.GetString("OAuth2CredentialsControl_LoginDialogTitle", resourceCulture);

        internal static string OAuth2CredentialsControl_LoginToDataSourceText => ResourceManager.GetString("OAuth2CredentialsControl_LoginToDataSourceText", resourceCulture);

        internal static string OAuth2DataSourceConsent => ResourceManager.GetString("OAuth2DataSourceConsent", resourceCulture);

        internal static string OAuth2DataSourceConsentHeadline => ResourceManager.GetString("OAuth2DataSourceConsentHeadline", resourceCulture);

        internal static string OAuth2Login_ConnectErrorDetailsTitle => ResourceManager.GetString("OAuth2Login_ConnectErrorDetailsTitle", resourceCulture);

        internal static string OAuth2PromptModel_AuthenticationError => ResourceManager.GetString("OAuth2PromptModel_AuthenticationError", resourceCulture);

        internal static string OAuth2PromptModel_SignInButtonText => ResourceManager.GetString("OAuth2PromptModel_SignInButtonText", resourceCulture);

        internal static string OAuth2PromptModelInformationServices_AuthenticationError => ResourceManager.GetString("OAuth2PromptModelInformationServices_AuthenticationError", resourceCulture);

        internal static string PromptType_FreeText => ResourceManager.GetString("PromptType_FreeText", resourceCulture);

        internal static string PromptType_Hierarchical => ResourceManager.GetString("PromptType_Hierarchical", resourceCulture);

        internal static string PromptType_Multiple => ResourceManager.GetString("PromptType_Multiple", resourceCulture);

        internal static string PromptType_Range => ResourceManager.GetString("PromptType_Range", resourceCulture);

        internal static string PromptType_Single => ResourceManager.GetString("PromptType_Single", resourceCulture);

        internal static string Section_BinningFunctions => ResourceManager.GetString("Section_BinningFunctions", resourceCulture);

        internal static string Section_ConversionFunctions => ResourceManager.GetString("Section_ConversionFunctions", resourceCulture);

        internal static string Section_DateTimeFunctions => ResourceManager.GetString("Section_DateTimeFunctions", resourceCulture);

        internal static string Section_LogicalFunctions => ResourceManager.GetString("Section_LogicalFunctions", resourceCulture);

        internal static string Section_MathFunctions => ResourceManager.GetString("Section_MathFunctions", resourceCulture);

        internal static string Section_Operators => ResourceManager.GetString("Section_Operators", resourceCulture);

        internal static string Section_PropertyFunctions => ResourceManager.GetString("Section_PropertyFunctions", resourceCulture);

        internal static string Section_RankingFunctions => ResourceManager.GetString("Section_RankingFunctions", resourceCulture);

        internal static string Section_SpatialFunctions => ResourceManager.GetString("Section_SpatialFunctions", resourceCulture);

        internal static string Section_StatisticalFunctions => ResourceManager.GetString("Section_StatisticalFunctions", resourceCulture);

        internal static string Section_TextFunctions => ResourceManager.GetString("Section_TextFunctions", resourceCulture);

        internal static string Skip => ResourceManager.GetString("Skip", resourceCulture);

        internal static string TibcoCloudPromptModel_SignInButtonText => ResourceManager.GetString("TibcoCloudPromptModel_SignInButtonText", resourceCulture);

        internal static string TibcoCloudSignIn_NoRegionsDetails => ResourceManager.GetString("TibcoCloudSignIn_NoRegionsDetails", resourceCulture);

        internal static string TibcoCloudSignIn_NoRegionsMessage => ResourceManager.GetString("TibcoCloudSignIn_NoRegionsMessage", resourceCulture);

        internal static string TibcoCloudSignIn_RegionNotAvailableDetails => ResourceManager.GetString("TibcoCloudSignIn_RegionNotAvailableDetails", resourceCulture);

        internal static string TibcoCloudSignIn_RegionNotAvailableMessage => ResourceManager.GetString("TibcoCloudSignIn_RegionNotAvailableMessage", resourceCulture);

        internal static string UseCachedData => ResourceManager.GetString("UseCachedData", resourceCulture);

        internal static string WindowsAuthentication => ResourceManager.GetString("WindowsAuthentication", resourceCulture);
    }
}
