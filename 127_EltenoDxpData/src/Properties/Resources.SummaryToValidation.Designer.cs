namespace Elteno.Dxp.Data.Properties {
    using System;
    
    
    internal partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to Updating the parameter value in the data function &apos;{0}&apos;.
        /// </summary>
        internal static string SummaryView_UpdateDataFunctionParameterProgressName {
            get {
                return ResourceManager.GetString("SummaryView_UpdateDataFunctionParameterProgressName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sum.
        /// </summary>
        internal static string SumMethod_DisplayName {
            get {
                return ResourceManager.GetString("SumMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switching to manual update, to prevent multiple automatic updates for a new configuration. Click Update to update the data..
        /// </summary>
        internal static string SwitchingToManualUpdateForDataFunction {
            get {
                return ResourceManager.GetString("SwitchingToManualUpdateForDataFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TableOutput Summary.
        /// </summary>
        internal static string TableOutputSummaryDataTable {
            get {
                return ResourceManager.GetString("TableOutputSummaryDataTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color used for table representation in Elteno clients..
        /// </summary>
        internal static string TableProperties_ColorDescription {
            get {
                return ResourceManager.GetString("TableProperties_ColorDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table description..
        /// </summary>
        internal static string TableProperties_DescriptionDescription {
            get {
                return ResourceManager.GetString("TableProperties_DescriptionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The ID of the table as used for examples in external systems, such as DALDATRO..
        /// </summary>
        internal static string TableProperties_ExternalIdDescription {
            get {
                return ResourceManager.GetString("TableProperties_ExternalIdDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keywords for the table..
        /// </summary>
        internal static string TableProperties_KeywordsDescription {
            get {
                return ResourceManager.GetString("TableProperties_KeywordsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Percentage of parent table..
        /// </summary>
        internal static string TableProperties_TransformationDescription {
            get {
                return ResourceManager.GetString("TableProperties_TransformationDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table.
        /// </summary>
        internal static string TablePropertyClassDisplayName {
            get {
                return ResourceManager.GetString("TablePropertyClassDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;Untagged&gt;.
        /// </summary>
        internal static string Tags_UntaggedLabel {
            get {
                return ResourceManager.GetString("Tags_UntaggedLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Returns the tangent of the specified angle measured in radians..
        /// </summary>
        internal static string TanMethod_Description {
            get {
                return ResourceManager.GetString("TanMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tan.
        /// </summary>
        internal static string TanMethod_DisplayName {
            get {
                return ResourceManager.GetString("TanMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Returns the probability that a Student&apos;s t-distributed random variable of the given degree of freedom is less than t..
        /// </summary>
        internal static string TDistMethod_Description {
            get {
                return ResourceManager.GetString("TDistMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TDist.
        /// </summary>
        internal static string TDistMethod_DisplayName {
            get {
                return ResourceManager.GetString("TDistMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet that is an aggregation of the binary data type..
        /// </summary>
        internal static string DaldatroAggregation_Binary_Description {
            get {
                return ResourceManager.GetString("DaldatroAggregation_Binary_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet that is an aggregation of the boolean data type..
        /// </summary>
        internal static string DaldatroAggregation_Boolean_Description {
            get {
                return ResourceManager.GetString("DaldatroAggregation_Boolean_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet that is an aggregation of the date and time data type..
        /// </summary>
        internal static string DaldatroAggregation_DateTime_Description {
            get {
                return ResourceManager.GetString("DaldatroAggregation_DateTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet that is an aggregation..
        /// </summary>
        internal static string DaldatroAggregation_Description {
            get {
                return ResourceManager.GetString("DaldatroAggregation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DALDATRO Aggregation.
        /// </summary>
        internal static string DaldatroAggregation_DisplayName {
            get {
                return ResourceManager.GetString("DaldatroAggregation_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet that is an aggregation of the integer data type..
        /// </summary>
        internal static string DaldatroAggregation_Integer_Description {
            get {
                return ResourceManager.GetString("DaldatroAggregation_Integer_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet that is an aggregation of the real data type..
        /// </summary>
        internal static string DaldatroAggregation_Real_Description {
            get {
                return ResourceManager.GetString("DaldatroAggregation_Real_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet that is an aggregation of the string data type..
        /// </summary>
        internal static string DaldatroAggregation_String_Description {
            get {
                return ResourceManager.GetString("DaldatroAggregation_String_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet that is an aggregation of the string data type..
        /// </summary>
        internal static string DaldatroAggregation_TimeSpan_Description {
            get {
                return ResourceManager.GetString("DaldatroAggregation_TimeSpan_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DALDATRO error message: {0}.
        /// </summary>
        internal static string DALDATROEngineError {
            get {
                return ResourceManager.GetString("DALDATROEngineError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DALDATRO.
        /// </summary>
        internal static string DALDATROEngineName {
            get {
                return ResourceManager.GetString("DALDATROEngineName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uploading data to DALDATRO service server...
        /// </summary>
        internal static string DALDATROEngineUploadingData {
            get {
                return ResourceManager.GetString("DALDATROEngineUploadingData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DALDATRO warning message: {0}.
        /// </summary>
        internal static string DALDATROEngineWarning {
            get {
                return ResourceManager.GetString("DALDATROEngineWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A DALDATRO transformation scriptlet for binary data type..
        /// </summary>
        internal static string DaldatroMethod_Binary_Description {
            get {
                return ResourceManager.GetString("DaldatroMethod_Binary_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A DALDATRO transformation scriptlet for boolean data type..
        /// </summary>
        internal static string DaldatroMethod_Boolean_Description {
            get {
                return ResourceManager.GetString("DaldatroMethod_Boolean_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A DALDATRO transformation scriptlet for data and time data type..
        /// </summary>
        internal static string DaldatroMethod_DateTime_Description {
            get {
                return ResourceManager.GetString("DaldatroMethod_DateTime_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a DALDATRO scriptlet..
        /// </summary>
        internal static string DaldatroMethod_Description {
            get {
                return ResourceManager.GetString("DaldatroMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DALDATRO Transformation.
        /// </summary>
        internal static string DaldatroMethod_DisplayName {
            get {
                return ResourceManager.GetString("DaldatroMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A DALDATRO transformation scriptlet for integer data type..
        /// </summary>
        internal static string DaldatroMethod_Integer_Description {
            get {
                return ResourceManager.GetString("DaldatroMethod_Integer_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A DALDATRO transformation scriptlet for real data type..
        /// </summary>
        internal static string DaldatroMethod_Real_Description {
            get {
                return ResourceManager.GetString("DaldatroMethod_Real_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A DALDATRO transformation scriptlet for string data type..
        /// </summary>
        internal static string DaldatroMethod_String_Description {
            get {
                return ResourceManager.GetString("DaldatroMethod_String_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A DALDATRO transformation scriptlet for string data type..
        /// </summary>
        internal static string DaldatroMethod_TimeSpan_Description {
            get {
                return ResourceManager.GetString("DaldatroMethod_TimeSpan_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes a script by using DALDATRO into a single row data table..
        /// </summary>
        internal static string DALDATROScriptExecutor_Description {
            get {
                return ResourceManager.GetString("DALDATROScriptExecutor_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DALDATRO Script.
        /// </summary>
        internal static string DALDATROScriptExecutor_DisplayName {
            get {
                return ResourceManager.GetString("DALDATROScriptExecutor_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for an available DALDATRO Engine...
        /// </summary>
        internal static string DaldatroServiceSessionService_WaitingForEngine {
            get {
                return ResourceManager.GetString("DaldatroServiceSessionService_WaitingForEngine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sample Text.
        /// </summary>
        internal static string TextFormatterSampleText {
            get {
                return ResourceManager.GetString("TextFormatterSampleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Thens values from a set of cases, depending on the evaluated conditions..
        /// </summary>
        internal static string ThenMethod_Description {
            get {
                return ResourceManager.GetString("ThenMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Then.
        /// </summary>
        internal static string ThenMethod_DisplayName {
            get {
                return ResourceManager.GetString("ThenMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TIBCO Cloud™ authorization error: {0}.
        /// </summary>
        internal static string TibcoCloudSignIn_AuthorizationError {
            get {
                return ResourceManager.GetString("TibcoCloudSignIn_AuthorizationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authorization Error.
        /// </summary>
        internal static string TibcoCloudSignIn_AuthorizationErrorLabel {
            get {
                return ResourceManager.GetString("TibcoCloudSignIn_AuthorizationErrorLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to JWT issuer does not match the issuer {0} configured in the connector..
        /// </summary>
        internal static string TibcoCloudSignIn_IssuerMismatch {
            get {
                return ResourceManager.GetString("TibcoCloudSignIn_IssuerMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to JWT principal is missing expected scopes {0}..
        /// </summary>
        internal static string TibcoCloudSignIn_MissingScopes {
            get {
                return ResourceManager.GetString("TibcoCloudSignIn_MissingScopes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access token is missing from the URI fragment or query string..
        /// </summary>
        internal static string TibcoCloudSignIn_MissingToken {
            get {
                return ResourceManager.GetString("TibcoCloudSignIn_MissingToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extracts the Time from the values, i.e. any date or year information is removed..
        /// </summary>
        internal static string TimeMethod_Description {
            get {
                return ResourceManager.GetString("TimeMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time.
        /// </summary>
        internal static string TimeMethod_DisplayName {
            get {
                return ResourceManager.GetString("TimeMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The times...
        /// </summary>
        internal static string TimesOperator_Description {
            get {
                return ResourceManager.GetString("TimesOperator_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Times ∗ *.
        /// </summary>
        internal static string TimesOperator_DisplayName {
            get {
                return ResourceManager.GetString("TimesOperator_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Days.
        /// </summary>
        internal static string TimeSpanFormatter_LongDaysName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_LongDaysName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hours.
        /// </summary>
        internal static string TimeSpanFormatter_LongHoursName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_LongHoursName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Milliseconds.
        /// </summary>
        internal static string TimeSpanFormatter_LongMillisecondsName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_LongMillisecondsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minutes.
        /// </summary>
        internal static string TimeSpanFormatter_LongMinutesName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_LongMinutesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Seconds.
        /// </summary>
        internal static string TimeSpanFormatter_LongSecondsName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_LongSecondsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to d.
        /// </summary>
        internal static string TimeSpanFormatter_ShortDaysName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_ShortDaysName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to h.
        /// </summary>
        internal static string TimeSpanFormatter_ShortHoursName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_ShortHoursName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ms.
        /// </summary>
        internal static string TimeSpanFormatter_ShortMillisecondsName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_ShortMillisecondsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to m.
        /// </summary>
        internal static string TimeSpanFormatter_ShortMinutesName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_ShortMinutesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to s.
        /// </summary>
        internal static string TimeSpanFormatter_ShortSecondsName {
            get {
                return ResourceManager.GetString("TimeSpanFormatter_ShortSecondsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates a TimeSpan from a Date, Time, DateTime or DateTimeOffset..
        /// </summary>
        internal static string TimeSpanMethod_Description {
            get {
                return ResourceManager.GetString("TimeSpanMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TimeSpan.
        /// </summary>
        internal static string TimeSpanMethod_DisplayName {
            get {
                return ResourceManager.GetString("TimeSpanMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Convert to total days.
        /// </summary>
        internal static string TimeSpanToNumericConversion_Days {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Convert to total hours.
        /// </summary>
        internal static string TimeSpanToNumericConversion_Hours {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_Hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Convert to total milliseconds.
        /// </summary>
        internal static string TimeSpanToNumericConversion_Milliseconds {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_Milliseconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Convert to total minutes.
        /// </summary>
        internal static string TimeSpanToNumericConversion_Minutes {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Convert to total seconds.
        /// </summary>
        internal static string TimeSpanToNumericConversion_Seconds {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select which level to convert total from..
        /// </summary>
        internal static string TimeSpanToNumericConversion_SelectLevelToUse {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_SelectLevelToUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolve total days.
        /// </summary>
        internal static string TimeSpanToNumericConversion_TotalDays {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_TotalDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolve total hours.
        /// </summary>
        internal static string TimeSpanToNumericConversion_TotalHours {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_TotalHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolve total milliseconds.
        /// </summary>
        internal static string TimeSpanToNumericConversion_TotalMilliseconds {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_TotalMilliseconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolve total minutes.
        /// </summary>
        internal static string TimeSpanToNumericConversion_TotalMinutes {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_TotalMinutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolve total seconds.
        /// </summary>
        internal static string TimeSpanToNumericConversion_TotalSeconds {
            get {
                return ResourceManager.GetString("TimeSpanToNumericConversion_TotalSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select which level to convert total from..
        /// </summary>
        internal static string TimeToNumericConversion_SelectLevelToUse {
            get {
                return ResourceManager.GetString("TimeToNumericConversion_SelectLevelToUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Returns the inverse (left-tailed) of the Student&apos;s t-distribution..
        /// </summary>
        internal static string TInvMethod_Description {
            get {
                return ResourceManager.GetString("TInvMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to T Inverse.
        /// </summary>
        internal static string TInvMethod_DisplayName {
            get {
                return ResourceManager.GetString("TInvMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Returns the current Date and Time from the local computer, or the Date and Time from the Elteno Server, depending on settings..
        /// </summary>
        internal static string TodayMethod_Description {
            get {
                return ResourceManager.GetString("TodayMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today.
        /// </summary>
        internal static string TodayMethod_DisplayName {
            get {
                return ResourceManager.GetString("TodayMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates an epoch timestamps in UTC time from a provided date given in millisecond accuracy..
        /// </summary>
        internal static string ToEpochMillisecondsMethod_Description {
            get {
                return ResourceManager.GetString("ToEpochMillisecondsMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Epoch Milliseconds.
        /// </summary>
        internal static string ToEpochMillisecondsMethod_DisplayName {
            get {
                return ResourceManager.GetString("ToEpochMillisecondsMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creates an epoch timestamps in UTC time from a provided date given in second accuracy..
        /// </summary>
        internal static string ToEpochSecondsMethod_Description {
            get {
                return ResourceManager.GetString("ToEpochSecondsMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Epoch Seconds.
        /// </summary>
        internal static string ToEpochSecondsMethod_DisplayName {
            get {
                return ResourceManager.GetString("ToEpochSecondsMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;Top Category&gt;.
        /// </summary>
        internal static string TopCategory_DisplayName {
            get {
                return ResourceManager.GetString("TopCategory_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;Override Display Name for Top Category&gt;.
        /// </summary>
        internal static string TopCategory_DisplayNameOverride {
            get {
                return ResourceManager.GetString("TopCategory_DisplayNameOverride", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolves the total days of the TimeSpan..
        /// </summary>
        internal static string TotalDaysMethod_Description {
            get {
                return ResourceManager.GetString("TotalDaysMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TotalDays.
        /// </summary>
        internal static string TotalDaysMethod_DisplayName {
            get {
                return ResourceManager.GetString("TotalDaysMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolves the total hours of the TimeSpan..
        /// </summary>
        internal static string TotalHoursMethod_Description {
            get {
                return ResourceManager.GetString("TotalHoursMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TotalHours.
        /// </summary>
        internal static string TotalHoursMethod_DisplayName {
            get {
                return ResourceManager.GetString("TotalHoursMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolves the total millisecond of the TimeSpan..
        /// </summary>
        internal static string TotalMillisecondsMethod_Description {
            get {
                return ResourceManager.GetString("TotalMillisecondsMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TotalMilliseconds.
        /// </summary>
        internal static string TotalMillisecondsMethod_DisplayName {
            get {
                return ResourceManager.GetString("TotalMillisecondsMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolves the total minutes of the TimeSpan..
        /// </summary>
        internal static string TotalMinutesMethod_Description {
            get {
                return ResourceManager.GetString("TotalMinutesMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TotalMinutes.
        /// </summary>
        internal static string TotalMinutesMethod_DisplayName {
            get {
                return ResourceManager.GetString("TotalMinutesMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolves the total seconds of the TimeSpan..
        /// </summary>
        internal static string TotalSecondsMethod_Description {
            get {
                return ResourceManager.GetString("TotalSecondsMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TotalSeconds.
        /// </summary>
        internal static string TotalSecondsMethod_DisplayName {
            get {
                return ResourceManager.GetString("TotalSecondsMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The parent file &apos;{0}&apos; could not be found..
        /// </summary>
        internal static string Trail_FileNotFound {
            get {
                return ResourceManager.GetString("Trail_FileNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not fetch information link {0} from EltenoServices. Reason: {1}.
        /// </summary>
        internal static string Trail_InformationLink_FailedToLoad {
            get {
                return ResourceManager.GetString("Trail_InformationLink_FailedToLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Element service endpoint could not be found in namespace {0}. Make sure your element is compatible with the version of Elteno Server you are using and that the source repository you selected does contain the element..
        /// </summary>
        internal static string Trail_InformationLink_InvalidElement {
            get {
                return ResourceManager.GetString("Trail_InformationLink_InvalidElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not authorised to access information via the information link {0} with EltenoServices..
        /// </summary>
        internal static string Trail_InformationLink_Unauthorized {
            get {
                return ResourceManager.GetString("Trail_InformationLink_Unauthorized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Add Calculated Column&apos; inserts duplicate column names with names suffixed..
        /// </summary>
        internal static string Transformations_AddCalculatedColumn_Description {
            get {
                return ResourceManager.GetString("Transformations_AddCalculatedColumn_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Calculated Column.
        /// </summary>
        internal static string Transformations_AddCalculatedColumn_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_AddCalculatedColumn_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Change Data Type&apos; inserts duplicate column names with names suffixed.
        ///.
        /// </summary>
        internal static string Transformations_ChangeDataType_Description {
            get {
                return ResourceManager.GetString("Transformations_ChangeDataType_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Data Type.
        /// </summary>
        internal static string Transformations_ChangeDataType_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_ChangeDataType_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Change Name&apos; inserts duplicate column names names suffixed with an integer.
        ///For example &apos;mycol&apos; becomes &apos;mycol2&apos;..
        /// </summary>
        internal static string Transformations_ChangeName_Description {
            get {
                return ResourceManager.GetString("Transformations_ChangeName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Name.
        /// </summary>
        internal static string Transformations_ChangeName_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_ChangeName_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Data Function&apos; allows for loosely coupling data tables with Apply Transformation Rules..
        /// </summary>
        internal static string Transformations_DataFunction_Description {
            get {
                return ResourceManager.GetString("Transformations_DataFunction_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Exclude Columns&apos; can result in valid but empty data table..
        /// </summary>
        internal static string Transformations_ExcludeColumns_Description {
            get {
                return ResourceManager.GetString("Transformations_ExcludeColumns_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exclude Columns.
        /// </summary>
        internal static string Transformations_ExcludeColumns_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_ExcludeColumns_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compiles DSL expression for transformation rules..
        /// </summary>
        internal static string Transformations_Expression_Description {
            get {
                return ResourceManager.GetString("Transformations_Expression_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compiled Expression.
        /// </summary>
        internal static string Transformations_Expression_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_Expression_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Filter Rows&apos; can result in valid but empty data table..
        /// </summary>
        internal static string Transformations_FilterRows_Description {
            get {
                return ResourceManager.GetString("Transformations_FilterRows_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Rows.
        /// </summary>
        internal static string Transformations_FilterRows_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_FilterRows_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Normalization&apos; applies the minimum value to all null column values in data table..
        /// </summary>
        internal static string Transformations_Normalization_Description {
            get {
                return ResourceManager.GetString("Transformations_Normalization_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Normalization.
        /// </summary>
        internal static string Transformations_Normalization_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_Normalization_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pivot Transformation inserts columns with duplicate column names with names suffixed..
        /// </summary>
        internal static string Transformations_Pivot_Description {
            get {
                return ResourceManager.GetString("Transformations_Pivot_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pivot.
        /// </summary>
        internal static string Transformations_Pivot_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_Pivot_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Replace Column&apos; inserts duplicate column names with names suffixed..
        /// </summary>
        internal static string Transformations_ReplaceColumn_Description {
            get {
                return ResourceManager.GetString("Transformations_ReplaceColumn_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace Column.
        /// </summary>
        internal static string Transformations_ReplaceColumn_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_ReplaceColumn_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Replace Specific Value&apos; configuration enum setting must match type of target column and new values..
        /// </summary>
        internal static string Transformations_ReplaceSpecificValue_Description {
            get {
                return ResourceManager.GetString("Transformations_ReplaceSpecificValue_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace Specific Value.
        /// </summary>
        internal static string Transformations_ReplaceSpecificValue_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_ReplaceSpecificValue_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Replace Value&apos; configuration enum type must match type of target column and new value..
        /// </summary>
        internal static string Transformations_ReplaceValue_Description {
            get {
                return ResourceManager.GetString("Transformations_ReplaceValue_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace Value.
        /// </summary>
        internal static string Transformations_ReplaceValue_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_ReplaceValue_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Unpivot&apos; can result in indefinite number of resulting data table rows..
        /// </summary>
        internal static string Transformations_Unpivot_Description {
            get {
                return ResourceManager.GetString("Transformations_Unpivot_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unpivot.
        /// </summary>
        internal static string Transformations_Unpivot_DisplayName {
            get {
                return ResourceManager.GetString("Transformations_Unpivot_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error SP_21411: The requested transformation is not supported in this product..
        /// </summary>
        internal static string TransformationStandInError {
            get {
                return ResourceManager.GetString("TransformationStandInError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TrimmedMean is an aggregation that can be applied to integer or real columns..
        /// </summary>
        internal static string TrimmedMeanAggregation_Description {
            get {
                return ResourceManager.GetString("TrimmedMeanAggregation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trimmed Mean.
        /// </summary>
        internal static string TrimmedMeanAggregation_DisplayName {
            get {
                return ResourceManager.GetString("TrimmedMeanAggregation_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trims a text.
        /// </summary>
        internal static string TrimMethod_Description {
            get {
                return ResourceManager.GetString("TrimMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trim.
        /// </summary>
        internal static string TrimMethod_DisplayName {
            get {
                return ResourceManager.GetString("TrimMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Returns the Boolean value True..
        /// </summary>
        internal static string TrueMethod_Description {
            get {
                return ResourceManager.GetString("TrueMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to True.
        /// </summary>
        internal static string TrueMethod_DisplayName {
            get {
                return ResourceManager.GetString("TrueMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to U95 is an aggregation that can be applied to integer, real, date and time, or timespan columns..
        /// </summary>
        internal static string U95Aggregation_Description {
            get {
                return ResourceManager.GetString("U95Aggregation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to U95.
        /// </summary>
        internal static string U95Aggregation_DisplayName {
            get {
                return ResourceManager.GetString("U95Aggregation_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UAV is an aggregation that can be applied to integer, real, date and time, or timespan columns..
        /// </summary>
        internal static string UAVAggregation_Description {
            get {
                return ResourceManager.GetString("UAVAggregation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UAV.
        /// </summary>
        internal static string UAVAggregation_DisplayName {
            get {
                return ResourceManager.GetString("UAVAggregation_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UIF is an aggregation that can be applied to integer and real columns..
        /// </summary>
        internal static string UIFAggregation_Description {
            get {
                return ResourceManager.GetString("UIFAggregation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UIF.
        /// </summary>
        internal static string UIFAggregation_DisplayName {
            get {
                return ResourceManager.GetString("UIFAggregation_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unavailable adapter {0}.
        /// </summary>
        internal static string UnavailableAdapter {
            get {
                return ResourceManager.GetString("UnavailableAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unique Concat - joined multiple unique values by a separator..
        /// </summary>
        internal static string UniqueConcatAggregation_Description {
            get {
                return ResourceManager.GetString("UniqueConcatAggregation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unique Concat.
        /// </summary>
        internal static string UniqueConcatAggregation_DisplayName {
            get {
                return ResourceManager.GetString("UniqueConcatAggregation_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unique Count.
        /// </summary>
        internal static string UniqueCount_DisplayName {
            get {
                return ResourceManager.GetString("UniqueCount_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unique Count - number of unique values..
        /// </summary>
        internal static string UniqueCountAggregation_Description {
            get {
                return ResourceManager.GetString("UniqueCountAggregation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;unknown&gt;.
        /// </summary>
        internal static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown culture: {0}..
        /// </summary>
        internal static string UnknownCultureSummary {
            get {
                return ResourceManager.GetString("UnknownCultureSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown Culture.
        /// </summary>
        internal static string UnknownCultureTitle {
            get {
                return ResourceManager.GetString("UnknownCultureTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown custom comparer: {0}.
        /// </summary>
        internal static string UnknownCustomComparer {
            get {
                return ResourceManager.GetString("UnknownCustomComparer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown custom formatter: {0}.
        /// </summary>
        internal static string UnknownCustomFormatter {
            get {
                return ResourceManager.GetString("UnknownCustomFormatter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Category.
        /// </summary>
        internal static string UnpivotTransformation_DefaultCategoryName {
            get {
                return ResourceManager.GetString("UnpivotTransformation_DefaultCategoryName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value.
        /// </summary>
        internal static string UnpivotTransformation_DefaultValueName {
            get {
                return ResourceManager.GetString("UnpivotTransformation_DefaultValueName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A Range parameter object was marked unsupported for prompting because the Property.DataType value was not a numeric data type..
        /// </summary>
        internal static string UnsupportedPrompt_BoolAsRange {
            get {
                return ResourceManager.GetString("UnsupportedPrompt_BoolAsRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A parameter object was marked unsupported for prompting because it did not set the Property.Prompt value..
        /// </summary>
        internal static string UnsupportedPrompt_MissingPrompt {
            get {
                return ResourceManager.GetString("UnsupportedPrompt_MissingPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A parameter object was marked unsupported for prompting because of an unknown reason..
        /// </summary>
        internal static string UnsupportedPrompt_Unknown {
            get {
                return ResourceManager.GetString("UnsupportedPrompt_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A parameter object was marked unsupported for prompting because the Property.UIType value did not correspond to the Property.DataType value..
        /// </summary>
        internal static string UnsupportedPrompt_WrongPromptType {
            get {
                return ResourceManager.GetString("UnsupportedPrompt_WrongPromptType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are using a custom query. To extend SQL functionality, custom queries allow you to enter SQL directly. Do you trust this source and want to allow it to run on this system?.
        /// </summary>
        internal static string UntrustedCustomQueryMessage {
            get {
                return ResourceManager.GetString("UntrustedCustomQueryMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UOF is an aggregation that can be applied to integer, real, date and time, or timespan columns..
        /// </summary>
        internal static string UOFAggregation_Description {
            get {
                return ResourceManager.GetString("UOFAggregation_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UOF.
        /// </summary>
        internal static string UOFAggregation_DisplayName {
            get {
                return ResourceManager.GetString("UOFAggregation_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Never.
        /// </summary>
        internal static string UpdateSchedule_AlwaysShare {
            get {
                return ResourceManager.GetString("UpdateSchedule_AlwaysShare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Daily.
        /// </summary>
        internal static string UpdateSchedule_Daily {
            get {
                return ResourceManager.GetString("UpdateSchedule_Daily", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Day.
        /// </summary>
        internal static string UpdateSchedule_Day {
            get {
                return ResourceManager.GetString("UpdateSchedule_Day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every Hour.
        /// </summary>
        internal static string UpdateSchedule_EveryHour {
            get {
                return ResourceManager.GetString("UpdateSchedule_EveryHour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every k Hours (where k is an integer between 1 and 23, inclusive).
        /// </summary>
        internal static string UpdateSchedule_EveryKHours {
            get {
                return ResourceManager.GetString("UpdateSchedule_EveryKHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every Friday.
        /// </summary>
        internal static string UpdateSchedule_Friday {
            get {
                return ResourceManager.GetString("UpdateSchedule_Friday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every Monday.
        /// </summary>
        internal static string UpdateSchedule_Monday {
            get {
                return ResourceManager.GetString("UpdateSchedule_Monday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only when clicking the Update button.
        /// </summary>
        internal static string UpdateSchedule_NeverShare {
            get {
                return ResourceManager.GetString("UpdateSchedule_NeverShare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every Saturday.
        /// </summary>
        internal static string UpdateSchedule_Saturday {
            get {
                return ResourceManager.GetString("UpdateSchedule_Saturday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every Sunday.
        /// </summary>
        internal static string UpdateSchedule_Sunday {
            get {
                return ResourceManager.GetString("UpdateSchedule_Sunday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every Thursday.
        /// </summary>
        internal static string UpdateSchedule_Thursday {
            get {
                return ResourceManager.GetString("UpdateSchedule_Thursday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every Tuesday.
        /// </summary>
        internal static string UpdateSchedule_Tuesday {
            get {
                return ResourceManager.GetString("UpdateSchedule_Tuesday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Every Wednesday.
        /// </summary>
        internal static string UpdateSchedule_Wednesday {
            get {
                return ResourceManager.GetString("UpdateSchedule_Wednesday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Converts the String to Uppercase..
        /// </summary>
        internal static string UpperMethod_Description {
            get {
                return ResourceManager.GetString("UpperMethod_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uppercase.
        /// </summary>
        internal static string UpperMethod_DisplayName {
            get {
                return ResourceManager.GetString("UpperMethod_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Cached Data.
        /// </summary>
        internal static string UseCachedData {
            get {
                return ResourceManager.GetString("UseCachedData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Validate InformationModel.
        /// </summary>
        internal static string ValidateIMDisplayName {
            get {
                return ResourceManager.GetString("ValidateIMDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data source connection failed..
        /// </summary>
        internal static string ValidationResult_DataSourceConnectionFailed {
            get {
                return ResourceManager.GetString("ValidationResult_DataSourceConnectionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data source connection failed: {0].
        /// </summary>
        internal static string ValidationResult_DataSourceConnectionFailedEx {
            get {
                return ResourceManager.GetString("ValidationResult_DataSourceConnectionFailedEx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data source is read-only..
        /// </summary>
        internal static string ValidationResult_DataSourceReadonly {
            get {
                return ResourceManager.GetString("ValidationResult_DataSourceReadonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Both sides of a join may not be identical..
        /// </summary>
        internal static string ValidationResult_IdenticalJoinTargets {
            get {
                return ResourceManager.GetString("ValidationResult_IdenticalJoinTargets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occurred when importing these data tables..
        /// </summary>
        internal static string ValidationResult_ImportError {
            get {
                return ResourceManager.GetString("ValidationResult_ImportError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Incomplete join path, i.e. all columns of a join key are not included in the join condition tree..
        /// </summary>
        internal static string ValidationResult_IncompleteJoinPath {
            get {
                return ResourceManager.GetString("ValidationResult_IncompleteJoinPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data source is not properly configured..
        /// </summary>
        internal static string ValidationResult_InvalidDataSourceConfiguration {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidDataSourceConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid data source element reference. The referenced data source element could not be found. (Reference is &apos;{0}&apos;).
        /// </summary>
        internal static string ValidationResult_InvalidDataSourceElementReference {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidDataSourceElementReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid name on data source..
        /// </summary>
        internal static string ValidationResult_InvalidDataSourceName {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidDataSourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid type on data source..
        /// </summary>
        internal static string ValidationResult_InvalidDataSourceType {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidDataSourceType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid data type for column &apos;{0}&apos;.
        /// </summary>
        internal static string ValidationResult_InvalidDataType {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidDataType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid element ID..
        /// </summary>
        internal static string ValidationResult_InvalidElementId {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidElementId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid element name..
        /// </summary>
        internal static string ValidationResult_InvalidElementName {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidElementName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid expression..
        /// </summary>
        internal static string ValidationResult_InvalidExpression {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Columns in the join conditions are not equal in count..
        /// </summary>
        internal static string ValidationResult_InvalidJoinColumnCount {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidJoinColumnCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid join type..
        /// </summary>
        internal static string ValidationResult_InvalidJoinType {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidJoinType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid procedure type..
        /// </summary>
        internal static string ValidationResult_InvalidProcedureType {
            get {
                return ResourceManager.GetString("ValidationResult_InvalidProcedureType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Some join target or anchor tables are not mentioned in any join condition..
        /// </summary>
        internal static string ValidationResult_JoinTargetNotInCondition {
            get {
                return ResourceManager.GetString("ValidationResult_JoinTargetNotInCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Table Schema contains no join target..
        /// </summary>
        internal static string ValidationResult_MissingJoinTarget {
            get {
                return ResourceManager.GetString("ValidationResult_MissingJoinTarget", resourceCulture);
            }
        }
    }
}
