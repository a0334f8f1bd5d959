/*
 * Carries the options for one profiling run: analysis file paths, feature toggles with their Max
 * limits, script paths, output and server connection fields, the run start time and two execution
 * flags. It holds no logic; every property is auto-implemented, so unset values stay null, false,
 * zero or DateTime.MinValue.
 */
using System;

namespace Elteno.Dxp.ApplicationProfiler
{
    /// <summary>
    /// Marks the type for serializers that honour SerializableAttribute; all auto-property backing
    /// fields are included.
    /// </summary>
    [Serializable]
    internal class TestSettings
    {
        /// <summary>
        /// File paths come in Original and Temp pairs, with nothing here tying one to the other.
        /// </summary>
        public string InputOriginalAnalysisFilePath { get; set; }
        public string InputTempAnalysisFilePath { get; set; }

        public bool InputRenderOriginalVisualizations { get; set; }
        public bool InputRenderOriginalVisualizationsUsingDeprecatedVisualRender { get; set; }
        public bool InputInteractWithVisualizations { get; set; }
        public bool InputPerformFiltering { get; set; }
        /// <summary>
        /// Each Max count sits next to the bool that switches its feature on; no range is checked
        /// here, so zero or negative values pass through as set.
        /// </summary>
        public int InputMaxFilterings { get; set; }
        public bool InputApplyBookmarks { get;set; }
        public int InputMaxBookmarks { get; set; }
        public bool InputRemoveRenameColumns { get; set; }
        public int InputMaxRemoveRenameColumns { get; set; }
        public bool InputRemoveRenameTables { get; set; }
        public int InputMaxRemoveRenameTables { get; set; }
        public bool InputCreateNewVisualizations { get; set; }
        public bool InputSaveReload { get; set; }

        /// <summary>
        /// Six Original and Temp pairs of script paths, one plain and one OutputColumns variant
        /// each for document, visual and data table.
        /// </summary>
        public string InputOriginalDocumentScriptPath { get; set; }
        public string InputTempDocumentScriptPath { get; set; }
        public string InputOriginalDocumentOutputColumnsScriptPath { get; set; }
        public string InputTempDocumentOutputColumnsScriptPath { get; set; }
        public string InputOriginalVisualScriptPath { get; set; }
        public string InputTempVisualScriptPath { get; set; }
        public string InputOriginalVisualOutputColumnsScriptPath { get; set; }
        public string InputTempVisualOutputColumnsScriptPath { get; set; }
        public string InputOriginalDataTableScriptPath { get; set; }
        public string InputTempDataTableScriptPath { get; set; }
        public string InputOriginalDataTableOutputColumnsScriptPath { get; set; }
        public string InputTempDataTableOutputColumnsScriptPath { get; set; }

        /// <summary>
        /// Output and connection settings are free strings; nothing here requires any of them to be
        /// set.
        /// </summary>
        public string OutputDirectoryPath { get; set; }
        public string ServerUrl { get; set; }
        public string Key { get; set; }
        public string ModuleFolder { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string OAuth2AuthToken { get; set; }
        public string ClientCertificateThumbprint { get; set; }

        /// <summary>
        /// Left at DateTime.MinValue until a caller assigns it.
        /// </summary>
        public DateTime RunStartTime { get; set; }

        public bool AllowDataFunctionScriptsExecution { get; set; }
        public bool WaitForAttachedDebugger { get; set; }
    }
}
