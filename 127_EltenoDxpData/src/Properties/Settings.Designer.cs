namespace Elteno.Dxp.Data.Properties {
    
    
    /// <summary>
    ///   The application settings of Elteno.Dxp.Data, read from the application configuration file
    ///   (section Elteno.Dxp.Data.Properties.Settings), each with its default value.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowCalculatedColumns {
            get {
                return ((bool)(this["AllowCalculatedColumns"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowCustomQueries {
            get {
                return ((bool)(this["AllowCustomQueries"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CreateDumpFileOnException {
            get {
                return ((bool)(this["CreateDumpFileOnException"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CxxSettings {
            get {
                return ((string)(this["CxxSettings"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataAccess_AllowNonServerSideFallback {
            get {
                return ((bool)(this["DataAccess_AllowNonServerSideFallback"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataAccess_EnableDirectWrite {
            get {
                return ((bool)(this["DataAccess_EnableDirectWrite"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DataAccess_EnableServerSide {
            get {
                return ((bool)(this["DataAccess_EnableServerSide"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataBlockCompression_Enabled {
            get {
                return ((bool)(this["DataBlockCompression_Enabled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public int DataBlockStorageIOSizeKB {
            get {
                return ((int)(this["DataBlockStorageIOSizeKB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataBlockStorage_DataBlockSharingEnabled {
            get {
                return ((bool)(this["DataBlockStorage_DataBlockSharingEnabled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int DataBlockStorage_DeltaBlocksLimitForCacheTrimming {
            get {
                return ((int)(this["DataBlockStorage_DeltaBlocksLimitForCacheTrimming"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int DataBlockStorage_DeltaBlocksLimitForUpdateOfMaxCache {
            get {
                return ((int)(this["DataBlockStorage_DeltaBlocksLimitForUpdateOfMaxCache"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1073741824")]
        public long DataBlockStorage_MaxMemoryToPageOut {
            get {
                return ((long)(this["DataBlockStorage_MaxMemoryToPageOut"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        public int DataBlockStorage_MaxProcessSizeLimit {
            get {
                return ((int)(this["DataBlockStorage_MaxProcessSizeLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double DataBlockStorage_MaxShareOfMaxCacheForWideDataSets {
            get {
                return ((double)(this["DataBlockStorage_MaxShareOfMaxCacheForWideDataSets"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("97")]
        public uint DataBlockStorage_MemoryLoadCriticalLimit {
            get {
                return ((uint)(this["DataBlockStorage_MemoryLoadCriticalLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("95")]
        public uint DataBlockStorage_MemoryLoadExhaustedLimit {
            get {
                return ((uint)(this["DataBlockStorage_MemoryLoadExhaustedLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("90")]
        public uint DataBlockStorage_MemoryLoadNotExhaustedLimit {
            get {
                return ((uint)(this["DataBlockStorage_MemoryLoadNotExhaustedLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        public uint DataBlockStorage_MemoryLoadNotStrainedLimit {
            get {
                return ((uint)(this["DataBlockStorage_MemoryLoadNotStrainedLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("85")]
        public uint DataBlockStorage_MemoryLoadStrainedLimit {
            get {
                return ((uint)(this["DataBlockStorage_MemoryLoadStrainedLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DataBlockStorage_MemoryStatusUpdaterTimeoutMs {
            get {
                return ((int)(this["DataBlockStorage_MemoryStatusUpdaterTimeoutMs"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int DataBlockStorage_MinBlockCountForBackgroundPageIn {
            get {
                return ((int)(this["DataBlockStorage_MinBlockCountForBackgroundPageIn"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4096")]
        public int DataBlockStorage_MinBlockSizeToPageOut {
            get {
                return ((int)(this["DataBlockStorage_MinBlockSizeToPageOut"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int DataBlockStorage_MinMilliSecondsBetweenMemoryLoadUpdate {
            get {
                return ((int)(this["DataBlockStorage_MinMilliSecondsBetweenMemoryLoadUpdate"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double DataBlockStorage_MinPercentageOfCacheDedicatedToObjectCache {
            get {
                return ((double)(this["DataBlockStorage_MinPercentageOfCacheDedicatedToObjectCache"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int DataBlockStorage_MinSecondsBetweenGC {
            get {
                return ((int)(this["DataBlockStorage_MinSecondsBetweenGC"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        public int DataBlockStorage_PageFileSizeIncrement_MB {
            get {
                return ((int)(this["DataBlockStorage_PageFileSizeIncrement_MB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public long DataBlockStorage_PageInBlockMargin {
            get {
                return ((long)(this["DataBlockStorage_PageInBlockMargin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("75")]
        public double DataBlockStorage_PercentageOfCurrentCacheToKeepDuringCacheTrimming {
            get {
                return ((double)(this["DataBlockStorage_PercentageOfCurrentCacheToKeepDuringCacheTrimming"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("25")]
        public double DataBlockStorage_PercentageOfInitialMaxCacheSizePagedOutBeforeForcedGC {
            get {
                return ((double)(this["DataBlockStorage_PercentageOfInitialMaxCacheSizePagedOutBeforeForcedGC"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataBlockStorage_UseBufferedFileIO {
            get {
                return ((bool)(this["DataBlockStorage_UseBufferedFileIO"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataBlockStorage_UseInstalledRamForMaxProcessSize {
            get {
                return ((bool)(this["DataBlockStorage_UseInstalledRamForMaxProcessSize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataBlockStorage_UseProcessSizeForExhaustedStatus {
            get {
                return ((bool)(this["DataBlockStorage_UseProcessSizeForExhaustedStatus"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:30:00")]
        public global::System.TimeSpan DataCacheStorage_MaxAgeForObjects {
            get {
                return ((global::System.TimeSpan)(this["DataCacheStorage_MaxAgeForObjects"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int DataCacheStorage_OldObjectsRemovalCheckTimeout {
            get {
                return ((int)(this["DataCacheStorage_OldObjectsRemovalCheckTimeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataColumnHeuristicsEnabled {
            get {
                return ((bool)(this["DataColumnHeuristicsEnabled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int DataColumnHeuristicsMaxCount {
            get {
                return ((int)(this["DataColumnHeuristicsMaxCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataColumn_SortColumnValues {
            get {
                return ((bool)(this["DataColumn_SortColumnValues"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DataFunctions_DaldatroServiceDefaultRetryTime {
            get {
                return ((int)(this["DataFunctions_DaldatroServiceDefaultRetryTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DataFunctions_DaldatroServiceJobPollingMillisMax {
            get {
                return ((int)(this["DataFunctions_DaldatroServiceJobPollingMillisMax"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int DataFunctions_DaldatroServiceJobPollingMillisMin {
            get {
                return ((int)(this["DataFunctions_DaldatroServiceJobPollingMillisMin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int DataFunctions_DaldatroServiceMaxConnectAttempts {
            get {
                return ((int)(this["DataFunctions_DaldatroServiceMaxConnectAttempts"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataFunctions_DaldatroServiceUseChunkedUploads {
            get {
                return ((bool)(this["DataFunctions_DaldatroServiceUseChunkedUploads"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataFunctions_DaldatroServiceUseCompressedUploads {
            get {
                return ((bool)(this["DataFunctions_DaldatroServiceUseCompressedUploads"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DataFunctions_DaldatroServiceUseServiceDirectly {
            get {
                return ((bool)(this["DataFunctions_DaldatroServiceUseServiceDirectly"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DataFunctions_PythonServiceDefaultRetryTime {
            get {
                return ((int)(this["DataFunctions_PythonServiceDefaultRetryTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DataFunctions_PythonServiceJobPollingMillisMax {
            get {
                return ((int)(this["DataFunctions_PythonServiceJobPollingMillisMax"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int DataFunctions_PythonServiceJobPollingMillisMin {
            get {
                return ((int)(this["DataFunctions_PythonServiceJobPollingMillisMin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int DataFunctions_PythonServiceMaxConnectAttempts {
            get {
                return ((int)(this["DataFunctions_PythonServiceMaxConnectAttempts"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataFunctions_PythonServiceUseChunkedUploads {
            get {
                return ((bool)(this["DataFunctions_PythonServiceUseChunkedUploads"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataFunctions_PythonServiceUseCompressedUploads {
            get {
                return ((bool)(this["DataFunctions_PythonServiceUseCompressedUploads"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DataFunctions_PythonServiceUseServiceDirectly {
            get {
                return ((bool)(this["DataFunctions_PythonServiceUseServiceDirectly"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DataFunctions_RServiceDefaultRetryTime {
            get {
                return ((int)(this["DataFunctions_RServiceDefaultRetryTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int DataFunctions_RServiceJobPollingMillisMax {
            get {
                return ((int)(this["DataFunctions_RServiceJobPollingMillisMax"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int DataFunctions_RServiceJobPollingMillisMin {
            get {
                return ((int)(this["DataFunctions_RServiceJobPollingMillisMin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int DataFunctions_RServiceMaxConnectAttempts {
            get {
                return ((int)(this["DataFunctions_RServiceMaxConnectAttempts"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataFunctions_RServiceUseChunkedUploads {
            get {
                return ((bool)(this["DataFunctions_RServiceUseChunkedUploads"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataFunctions_RServiceUseCompressedUploads {
            get {
                return ((bool)(this["DataFunctions_RServiceUseCompressedUploads"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DataFunctions_RServiceUseServiceDirectly {
            get {
                return ((bool)(this["DataFunctions_RServiceUseServiceDirectly"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DataImport_ConnectorExternalRowLimit {
            get {
                return ((int)(this["DataImport_ConnectorExternalRowLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DataImport_ConnectorImportRowLimit {
            get {
                return ((int)(this["DataImport_ConnectorImportRowLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DataImport_DebugLoadOutOfProcess {
            get {
                return ((bool)(this["DataImport_DebugLoadOutOfProcess"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DataImport_LoadOutOfProcess {
            get {
                return ((bool)(this["DataImport_LoadOutOfProcess"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int DataImport_LoadOutOfProcessTimeoutMinutes {
            get {
                return ((int)(this["DataImport_LoadOutOfProcessTimeoutMinutes"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataImport_MultiThreadedSbdf {
            get {
                return ((bool)(this["DataImport_MultiThreadedSbdf"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataImport_SbdfGzip {
            get {
                return ((bool)(this["DataImport_SbdfGzip"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01:00:00")]
        public global::System.TimeSpan DataOnDemand_MaxCacheTime {
            get {
                return ((global::System.TimeSpan)(this["DataOnDemand_MaxCacheTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataPool_UseLinkedSectionForSticky {
            get {
                return ((bool)(this["DataPool_UseLinkedSectionForSticky"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DataView_RefreshForLocaleChanges {
            get {
                return ((bool)(this["DataView_RefreshForLocaleChanges"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultStringSortingCulture {
            get {
                return ((string)(this["DefaultStringSortingCulture"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int Desktop_Preference_MarkingInQueryLimit {
            get {
                return ((int)(this["Desktop_Preference_MarkingInQueryLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int Desktop_Preference_MarkingWhereClauseLimit {
            get {
                return ((int)(this["Desktop_Preference_MarkingWhereClauseLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Desktop_Preference_ShowFilteredByOthers {
            get {
                return ((bool)(this["Desktop_Preference_ShowFilteredByOthers"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("24")]
        public int DiagnosticsFailedExternalQueriesLimitInHours {
            get {
                return ((int)(this["DiagnosticsFailedExternalQueriesLimitInHours"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int DiagnosticsFailedExternalQueriesMax {
            get {
                return ((int)(this["DiagnosticsFailedExternalQueriesMax"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("24")]
        public int DiagnosticsLatestExternalQueriesLimitInHours {
            get {
                return ((int)(this["DiagnosticsLatestExternalQueriesLimitInHours"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int DiagnosticsLatestExternalQueriesMax {
            get {
                return ((int)(this["DiagnosticsLatestExternalQueriesMax"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int DiagnosticsLongRunningExternalQueryThresholdInSecs {
            get {
                return ((int)(this["DiagnosticsLongRunningExternalQueryThresholdInSecs"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("24")]
        public int DiagnosticsSlowExternalQueriesLimitInHours {
            get {
                return ((int)(this["DiagnosticsSlowExternalQueriesLimitInHours"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int DiagnosticsSlowExternalQueriesMax {
            get {
                return ((int)(this["DiagnosticsSlowExternalQueriesMax"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DumpFileDirectory {
            get {
                return ((string)(this["DumpFileDirectory"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection EnabledAdapters {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["EnabledAdapters"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public int ExpressionParser_MaxNestingDepth {
            get {
                return ((int)(this["ExpressionParser_MaxNestingDepth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ExpressionParser_MaxTreeHeight {
            get {
                return ((int)(this["ExpressionParser_MaxTreeHeight"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int ExpressionTransformationMaxCombineCount {
            get {
                return ((int)(this["ExpressionTransformationMaxCombineCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FinalizerLoggingEnabled {
            get {
                return ((bool)(this["FinalizerLoggingEnabled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("512")]
        public int HierarchicalClustering_MemoryHint_MB {
            get {
                return ((int)(this["HierarchicalClustering_MemoryHint_MB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int InformationLinks_ExecutionRetryCount {
            get {
                return ((int)(this["InformationLinks_ExecutionRetryCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int InformationLinks_ExecutionTimeoutJitterMs {
            get {
                return ((int)(this["InformationLinks_ExecutionTimeoutJitterMs"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600000")]
        public int InformationLinks_ExecutionTimeoutMs {
            get {
                return ((int)(this["InformationLinks_ExecutionTimeoutMs"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection LoadOutOfProcessExceptedFilePaths {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["LoadOutOfProcessExceptedFilePaths"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogLiveQueries {
            get {
                return ((bool)(this["LogLiveQueries"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LogLiveQueriesPercentage {
            get {
                return ((int)(this["LogLiveQueriesPercentage"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int MaxConcurrentInputsOnWeb {
            get {
                return ((int)(this["MaxConcurrentInputsOnWeb"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long MaxProcessMemorySizeMB {
            get {
                return ((long)(this["MaxProcessMemorySizeMB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double MinFreeMemoryPercent {
            get {
                return ((double)(this["MinFreeMemoryPercent"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("auto")]
        public string PrecomputeStringSorting {
            get {
                return ((string)(this["PrecomputeStringSorting"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double QueryCacheAccessPerMinuteNeededAfterSafeLimit {
            get {
                return ((double)(this["QueryCacheAccessPerMinuteNeededAfterSafeLimit"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public uint QueryCacheCriticalRamSafeTime {
            get {
                return ((uint)(this["QueryCacheCriticalRamSafeTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01:00:00")]
        public global::System.TimeSpan QueryCacheEntryMaxAge {
            get {
                return ((global::System.TimeSpan)(this["QueryCacheEntryMaxAge"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("512")]
        public double QueryCacheEntryMaxSizeMB {
            get {
                return ((double)(this["QueryCacheEntryMaxSizeMB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int QueryCacheEntryMinExecutionTimeMS {
            get {
                return ((int)(this["QueryCacheEntryMinExecutionTimeMS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        public uint QueryCacheLowRamSafeTime {
            get {
                return ((uint)(this["QueryCacheLowRamSafeTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int SearchExpressionParser_MaxNestingDepth {
            get {
                return ((int)(this["SearchExpressionParser_MaxNestingDepth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int StreamingDataDefaultRefreshInterval {
            get {
                return ((int)(this["StreamingDataDefaultRefreshInterval"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection StreamingDataThrottlingRefreshIntervals {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["StreamingDataThrottlingRefreshIntervals"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ValidateEmbeddedMetadata {
            get {
                return ((bool)(this["ValidateEmbeddedMetadata"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Elteno.Dxp.Data.Access.Adapters.AuthenticationModeConfiguration WebAuthenticationMode {
            get {
                return ((global::Elteno.Dxp.Data.Access.Adapters.AuthenticationModeConfiguration)(this["WebAuthenticationMode"]));
            }
        }
    }
}
