using System;
using System.Collections.Generic;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Application.Visuals {

    /// <summary>
    /// A class that holds the result of building PlotData, including resulting DataConfiguration, initial settings, and errors.
    /// </summary>
    [Immutable]
    [Serializable]
    [Internal.DoNotUseOutsideAssembly]
    internal class PlotDataBuildResult {
        private readonly Dictionary<string, string> displayNameToName;

        /// <summary>
        /// The initializer is always overwritten by the constructor, so Errors holds whatever
        /// dictionary the caller passed, possibly null.
        /// </summary>
        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();
        private readonly string unpivotAxisName;
        private readonly IList<string> unpivotCategories;

        /// <summary>
        /// Create an instance of PlotDataBuildResult.
        /// </summary>
        public PlotDataBuildResult(Dictionary<string, string> displayNameToName, Dictionary<string, string> errors, PlotDataAxisConfiguration unpivotAxis, IList<string> unpivotCategories) {
            // The dictionaries and list are stored as given without copying, so later changes by
            // the caller show through this object despite the Immutable marker.
            this.displayNameToName = displayNameToName;
            this.errors = errors;
            // Only the axis Name is kept; a null axis gives a null UnpivotAxisName, which is how
            // an undetermined unpivot axis is reported.
            this.unpivotAxisName = unpivotAxis?.Name;
            this.unpivotCategories = unpivotCategories;
        }

        /// <summary>
        /// The errors associated with building the DataConfiguration, Keyed by Plot Axis Name.
        /// </summary>
        public Dictionary<string, string> Errors => errors;

        /// <summary>
        /// The Name (versus DisplayName) of the axis that should be configured for unpivoting, or null if it could not be determined.
        /// </summary>
        /// <remarks>
        /// Pass this as the "unpivotAxisName" argument to PlotData.Update() before applying the configuration.
        /// </remarks>
        public String UnpivotAxisName => unpivotAxisName;

        /// <summary>
        /// The names of the categories in the unpivot axis.
        /// </summary>
        /// <remarks>
        /// Pass this as the "unpivotCategories" argument to PlotData.Update() before applying the configuration.
        /// </remarks>
        public IList<String> UnpivotCategories => unpivotCategories;

        /// <summary>
        /// Dictionary of all display names mapped to column names
        /// </summary>
        [Internal.DoNotUseOutsideAssembly]
        internal Dictionary<string, string> DisplayNameToName_TSWP3147 => displayNameToName;

        /// <summary>
        /// DataColumn name corresponding to a particular axis displayName
        /// </summary>
        [Internal.DoNotUseOutsideAssembly]
        internal string GetNameFromDisplayName(string displayName) {
            // The indexer throws KeyNotFoundException for an unknown display name; use
            // TryGetNameFromDisplayName when the name may be absent.
            return displayNameToName[displayName];
        }

        [Internal.DoNotUseOutsideAssembly]
        internal bool TryGetNameFromDisplayName(string displayName, out string name) {
            // This returns false and sets name to null when the display name is not present.
            return displayNameToName.TryGetValue(displayName, out name);
        }
    }
}
