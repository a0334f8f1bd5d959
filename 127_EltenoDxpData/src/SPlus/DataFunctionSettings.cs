/*
 * Holds data-function options, loaded from two preference objects by LoadSettings and otherwise
 * changed through setters. LoadSettings first resets five flags to defaults. It then copies values
 * from DataFunctionPreferences when that exists, and from SPlusExecutorSettingsPreference, when
 * that exists, fills a map from executor type to server URL and sets the connect timeout. Fields
 * that are not reset keep their earlier values when a preference is absent.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.SPlus
{
    internal class DataFunctionSettings
    {
        private bool enableDebugPrefset;

        private bool showFxIconInVisualizationsPrefset;

        private string customTSSSUrl;

        private bool useLocalEnginePrefset;

        private bool useDefaultPythonEngine;

        private bool rUseRleSbdf;

        private bool pythonUseRleSbdf;

        private bool daldatroUseRleSbdf;

        private bool allowLocalDefaultPythonIfAvailable;

        private string customPythonFilename;

        /// <summary>
        /// Keyed by executor type identifier; LoadSettings overwrites entries key by key but never
        /// clears the map, so earlier entries remain when the executor preference is missing on a
        /// later load.
        /// </summary>
        private readonly Dictionary<TypeIdentifier, string> idToUrl = new Dictionary<TypeIdentifier, string>();

        private bool pythonHotSparesEnable;

        private int pythonNoOfDefaultHotSpares;

        private int pythonNoOfPackageSpecificHotSpares;

        private int pythonHotSpareTimeOutInSeconds;

        /// <summary>
        /// Starts at 10 seconds and is replaced by ConnectTimeout only when the executor preference
        /// exists; LoadSettings never resets it.
        /// </summary>
        public TimeSpan InitialRequestTimeout { get; private set; } = TimeSpan.FromSeconds(10.0);

        public string CustomTSSSUrl
        {
            get
            {
                return customTSSSUrl;
            }
            set
            {
                customTSSSUrl = value;
            }
        }

        public string CustomPythonFilename
        {
            get
            {
                return customPythonFilename;
            }
            set
            {
                customPythonFilename = value;
            }
        }

        public bool RUseRleSbdf
        {
            get
            {
                return rUseRleSbdf;
            }
            set
            {
                rUseRleSbdf = value;
            }
        }

        public bool PythonUseRleSbdf
        {
            get
            {
                return pythonUseRleSbdf;
            }
            set
            {
                pythonUseRleSbdf = value;
            }
        }

        public bool DaldatroUseRleSbdf
        {
            get
            {
                return daldatroUseRleSbdf;
            }
            set
            {
                daldatroUseRleSbdf = value;
            }
        }

        public bool UseDefaultPythonEngine
        {
            get
            {
                return useDefaultPythonEngine;
            }
            set
            {
                useDefaultPythonEngine = value;
            }
        }

        public bool AllowLocalDefaultPythonIfAvailable
        {
            get
            {
                return allowLocalDefaultPythonIfAvailable;
            }
            set
            {
                allowLocalDefaultPythonIfAvailable = value;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers also change this object's map.
        /// </summary>
        public Dictionary<TypeIdentifier, string> IdToUrl => idToUrl;

        public bool UseLocalEnginePrefset
        {
            get
            {
                return useLocalEnginePrefset;
            }
            set
            {
                useLocalEnginePrefset = value;
            }
        }

        public bool EnableDebugPrefset
        {
            get
            {
                return enableDebugPrefset;
            }
            set
            {
                enableDebugPrefset = value;
            }
        }

        public bool PythonHotSparesEnable
        {
            get
            {
                return pythonHotSparesEnable;
            }
            set
            {
                pythonHotSparesEnable = value;
            }
        }

        public int PythonNoOfDefaultHotSpares
        {
            get
            {
                return pythonNoOfDefaultHotSpares;
            }
            set
            {
                pythonNoOfDefaultHotSpares = value;
            }
        }

        public int PythonNoOfPackageSpecificHotSpares
        {
            get
            {
                return pythonNoOfPackageSpecificHotSpares;
            }
            set
            {
                pythonNoOfPackageSpecificHotSpares = value;
            }
        }

        public int PythonHotSpareTimeOutInSeconds
        {
            get
            {
                return pythonHotSpareTimeOutInSeconds;
            }
            set
            {
                pythonHotSpareTimeOutInSeconds = value;
            }
        }

        /// <summary>
        /// Read-only; only LoadSettings changes it.
        /// </summary>
        public bool ShowFxIconInVisualizationsPrefset => showFxIconInVisualizationsPrefset;

        /// <summary>
        /// Can be called more than once. Only the five flags below are reset; the RLE flags, URLs,
        /// Python filename and hot-spare values keep earlier or setter-assigned values when
        /// DataFunctionPreferences is absent.
        /// </summary>
        public void LoadSettings(PreferenceManager pm)
        {
            // Without DataFunctionPreferences, debug and local engine stay false, while the fx
            // icon, default Python engine and local default Python stay true.
            enableDebugPrefset = false;
            showFxIconInVisualizationsPrefset = true;
            useLocalEnginePrefset = false;
            useDefaultPythonEngine = true;
            allowLocalDefaultPythonIfAvailable = true;
            if (pm.PreferenceExists<DataFunctionPreferences>())
            {
                DataFunctionPreferences preference = pm.GetPreference<DataFunctionPreferences>();
                enableDebugPrefset = preference.EnableDebug;
                showFxIconInVisualizationsPrefset = preference.ShowFxIconInVisualizations;
                rUseRleSbdf = preference.RUseRleSbdf;
                string customSplusServer = preference.GetCustomSplusServer();
                // Normalized with FunctionClient.NormalizeUrl, the same call ArtifactManager
                // applies to its service URL.
                customTSSSUrl = FunctionClient.NormalizeUrl(customSplusServer);
#pragma warning disable CS0618
                useLocalEnginePrefset = preference.UseLocalEngine;
#pragma warning restore CS0618
                daldatroUseRleSbdf = preference.DaldatroUseRleSbdf;
                useDefaultPythonEngine = preference.UseDefaultPythonEngine;
                allowLocalDefaultPythonIfAvailable = preference.AllowLocalDefaultPythonIfAvailable;
                customPythonFilename = preference.CustomPythonFilename;
                pythonUseRleSbdf = preference.PythonUseRleSbdf;
                pythonHotSparesEnable = preference.PythonHotSpares;
                pythonNoOfDefaultHotSpares = preference.PythonNoOfDefaultHotSpares;
                pythonNoOfPackageSpecificHotSpares = preference.PythonNoOfPackageSpecificHotSpares;
                pythonHotSpareTimeOutInSeconds = preference.PythonHotSpareTimeOutInSecond;
            }
            // Independent of the block above; either, both or neither preference may exist.
            if (pm.PreferenceExists<SPlusExecutorSettingsPreference>())
            {
                SPlusExecutorSettingsPreference preference = pm.GetPreference<SPlusExecutorSettingsPreference>();
                string rUrl = preference.SnextUrl;
                // SnextUrl belongs to the DALDATRO executor, and the S and R addresses each serve two
                // executor types.
                idToUrl[DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor] = rUrl;
                // The same variable carries each URL in turn, and each is stored as given, without
                // the normalization applied to customTSSSUrl.
                rUrl = preference.SUrl;
                idToUrl[DataFunctionExecutorTypeIdentifiers.SPlusExecutor] = rUrl;
                idToUrl[DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor] = rUrl;
                rUrl = preference.RUrl;
                idToUrl[DataFunctionExecutorTypeIdentifiers.RExecutor] = rUrl;
                idToUrl[DataFunctionExecutorTypeIdentifiers.RScriptExecutor] = rUrl;
                rUrl = preference.SasUrl;
                idToUrl[DataFunctionExecutorTypeIdentifiers.SasScriptExecutor] = rUrl;
                rUrl = preference.MatlabUrl;
                idToUrl[DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor] = rUrl;
                // Overwrites the 10-second default only in this branch.
                InitialRequestTimeout = preference.ConnectTimeout;
            }
        }
    }
}
