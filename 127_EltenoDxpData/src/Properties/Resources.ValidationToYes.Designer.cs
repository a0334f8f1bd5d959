namespace Elteno.Dxp.Data.Properties {
    internal partial class Resources {
        
        internal static string ValidationResult_MissingProcedureJoin {
            get {
                return ResourceManager.GetString("ValidationResult_MissingProcedureJoin", resourceCulture);
            }
        }
        
        internal static string ValidationResult_NoDataSourceCredentials {
            get {
                return ResourceManager.GetString("ValidationResult_NoDataSourceCredentials", resourceCulture);
            }
        }
        
        internal static string ValidationResult_NoResultColumns {
            get {
                return ResourceManager.GetString("ValidationResult_NoResultColumns", resourceCulture);
            }
        }
        
        internal static string ValidationResult_NotAuthorized {
            get {
                return ResourceManager.GetString("ValidationResult_NotAuthorized", resourceCulture);
            }
        }
        
        internal static string ValidationResult_PivotColumnHidden {
            get {
                return ResourceManager.GetString("ValidationResult_PivotColumnHidden", resourceCulture);
            }
        }
        
        internal static string ValidationResult_PivotColumnNotInInformationLink {
            get {
                return ResourceManager.GetString("ValidationResult_PivotColumnNotInInformationLink", resourceCulture);
            }
        }
        
        internal static string ValidationResult_UnresolvedDataSourceElementReference {
            get {
                return ResourceManager.GetString("ValidationResult_UnresolvedDataSourceElementReference", resourceCulture);
            }
        }
        
        internal static string ValidationResult_UnresolvedDataSourceReference {
            get {
                return ResourceManager.GetString("ValidationResult_UnresolvedDataSourceReference", resourceCulture);
            }
        }
        
        internal static string ValidationResult_UnresolvedIMElementReference {
            get {
                return ResourceManager.GetString("ValidationResult_UnresolvedIMElementReference", resourceCulture);
            }
        }
        
        internal static string ValuePrompt_DisplayName {
            get {
                return ResourceManager.GetString("ValuePrompt_DisplayName", resourceCulture);
            }
        }
        
        internal static string ValuesFilterPrompt_DisplayName {
            get {
                return ResourceManager.GetString("ValuesFilterPrompt_DisplayName", resourceCulture);
            }
        }
        
        internal static string ValuesPrompt_DisplayName {
            get {
                return ResourceManager.GetString("ValuesPrompt_DisplayName", resourceCulture);
            }
        }
        
        internal static string VarianceAggregation_Description {
            get {
                return ResourceManager.GetString("VarianceAggregation_Description", resourceCulture);
            }
        }
        
        internal static string VarianceAggregation_DisplayName {
            get {
                return ResourceManager.GetString("VarianceAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string ViewEvaluationWarning_MarkingCouldNotBeCreated {
            get {
                return ResourceManager.GetString("ViewEvaluationWarning_MarkingCouldNotBeCreated", resourceCulture);
            }
        }
        
        internal static string ViewLabel {
            get {
                return ResourceManager.GetString("ViewLabel", resourceCulture);
            }
        }
        
        internal static string VirtualJoinViewNoSupportedViews {
            get {
                return ResourceManager.GetString("VirtualJoinViewNoSupportedViews", resourceCulture);
            }
        }
        
        internal static string VirtualJoinViewsModel_PreviewNoColumns {
            get {
                return ResourceManager.GetString("VirtualJoinViewsModel_PreviewNoColumns", resourceCulture);
            }
        }
        
        internal static string WeekMethod_Description {
            get {
                return ResourceManager.GetString("WeekMethod_Description", resourceCulture);
            }
        }
        
        internal static string WeekMethod_DisplayName {
            get {
                return ResourceManager.GetString("WeekMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string WeightedAverageAggregation_Description {
            get {
                return ResourceManager.GetString("WeightedAverageAggregation_Description", resourceCulture);
            }
        }
        
        internal static string WeightedAverageAggregation_DisplayName {
            get {
                return ResourceManager.GetString("WeightedAverageAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string WhenClause_LabelCustom {
            get {
                return ResourceManager.GetString("WhenClause_LabelCustom", resourceCulture);
            }
        }
        
        internal static string WhenClause_LabelFrom {
            get {
                return ResourceManager.GetString("WhenClause_LabelFrom", resourceCulture);
            }
        }
        
        internal static string WhenClause_LabelFromAgo {
            get {
                return ResourceManager.GetString("WhenClause_LabelFromAgo", resourceCulture);
            }
        }
        
        internal static string WhenClause_LabelLastNUnits {
            get {
                return ResourceManager.GetString("WhenClause_LabelLastNUnits", resourceCulture);
            }
        }
        
        internal static string WhenClause_LabelLastUnit {
            get {
                return ResourceManager.GetString("WhenClause_LabelLastUnit", resourceCulture);
            }
        }
        
        internal static string WhenClause_LabelTo {
            get {
                return ResourceManager.GetString("WhenClause_LabelTo", resourceCulture);
            }
        }
        
        internal static string WhenClause_LabelToAgo {
            get {
                return ResourceManager.GetString("WhenClause_LabelToAgo", resourceCulture);
            }
        }
        
        internal static string WhenMethod_DisplayName {
            get {
                return ResourceManager.GetString("WhenMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string WrongExpressionTypeManyTypesAllowed {
            get {
                return ResourceManager.GetString("WrongExpressionTypeManyTypesAllowed", resourceCulture);
            }
        }
        
        internal static string WrongExpressionTypeOneTypeAllowed {
            get {
                return ResourceManager.GetString("WrongExpressionTypeOneTypeAllowed", resourceCulture);
            }
        }
        
        internal static string XorMethod_Description {
            get {
                return ResourceManager.GetString("XorMethod_Description", resourceCulture);
            }
        }
        
        internal static string XorMethod_DisplayName {
            get {
                return ResourceManager.GetString("XorMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string YearAndWeekMethod_Description {
            get {
                return ResourceManager.GetString("YearAndWeekMethod_Description", resourceCulture);
            }
        }
        
        internal static string YearAndWeekMethod_DisplayName {
            get {
                return ResourceManager.GetString("YearAndWeekMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string YearMethod_Description {
            get {
                return ResourceManager.GetString("YearMethod_Description", resourceCulture);
            }
        }
        
        internal static string YearMethod_DisplayName {
            get {
                return ResourceManager.GetString("YearMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string YearToDateGrowthDisplayName {
            get {
                return ResourceManager.GetString("YearToDateGrowthDisplayName", resourceCulture);
            }
        }
        
        internal static string YearToDateTotalDisplayName {
            get {
                return ResourceManager.GetString("YearToDateTotalDisplayName", resourceCulture);
            }
        }
        
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
