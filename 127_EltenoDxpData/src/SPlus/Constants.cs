/*
 * Holds only compile-time strings plus one static Type, so the class has no state and needs no
 * setup.
 */
using TIBCO.DALDATRO;
using System;

namespace Elteno.Dxp.Data.SPlus
{
    /// <summary>
    /// String keys and values used when talking to the analytic service and the DALDATRO engine.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// Same string as ANALYTIC_TYPE, so either constant produces the same key.
        /// </summary>
        public const string AnalyticTypeKey = "analyticType";

        public const string PackageKey = "package";

        public const string PackageSeparator = ";";

        public const string SbdfArtifactPath = "elteno";

        /// <summary>
        /// Stored without a leading dot; ArtifactManager.BeginUpload trims one anyway, so both
        /// forms give the same artifact name.
        /// </summary>
        public const string SbdfExtension = "sbdf";

        public const string EXECELTENOANALYTIC_FUNCTION = "execEltenoAnalytic";

        public const string ELTENO_CONNECTOR = "EltenoConnector";

        /// <summary>
        /// Differs from PackageKey only by its plural form; the two are not interchangeable keys.
        /// </summary>
        public const string PACKAGES = "packages";

        public const string ANALYTIC_TYPE = "analyticType";

        public const string SCRIPT_OR_FUNCTION = "scriptOrFunction";

        public const string SCRIPT_OR_FUNCTION_NAME = "scriptOrFunctionName";

        public const string FUNCTION = "function";

        public const string SCRIPT = "script";

        public const string AGGREGATION_SCRIPT = "aggregationScript";

        public const string TABLE = "table";

        public const string VECTOR = "vector";

        public const string STRING = "string";

        public const string NUMERIC = "numeric";

        public const string NAME = "name";

        public const string TYPE = "type";

        public const string VALUE = "value";

        public const string IS_REFERENCE = "isReference";

        public const string IS_FILE = "isFile";

        public const string INPUTS = "inputs";

        public const string OUTPUTS = "outputs";

        public const string DEBUG = "debug";

        public const string EVALREX = "evalREX";

        public const string ELTENO_RESULT = "EltenoResult";

        /// <summary>
        /// Declared static readonly rather than const, because a Type cannot be a compile-time
        /// constant.
        /// </summary>
        public static readonly Type DALDATRO_MGR_TYPE = typeof(DALDATROManager);
    }
}
