using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Elteno.Dxp.Data.Adapters.MySql.Properties
{
    /// <summary>
    /// Strongly typed access to the localized strings of the adapter.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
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
                    resourceMan = new ResourceManager("Elteno.Dxp.Data.Adapters.MySql.Properties.Resources", typeof(Resources).Assembly);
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

        internal static string AdapterName
        {
            get { return ResourceManager.GetString("AdapterName", resourceCulture); }
        }

        internal static string AmazonAuroraMySqlAlias
        {
            get { return ResourceManager.GetString("AmazonAuroraMySqlAlias", resourceCulture); }
        }

        internal static string AmazonRdsForMariaDBAlias
        {
            get { return ResourceManager.GetString("AmazonRdsForMariaDBAlias", resourceCulture); }
        }

        internal static string AmazonRdsForMySqlAlias
        {
            get { return ResourceManager.GetString("AmazonRdsForMySqlAlias", resourceCulture); }
        }

        internal static string AuthenticationMethod
        {
            get { return ResourceManager.GetString("AuthenticationMethod", resourceCulture); }
        }

        internal static string CreateOrGetCerificateFileErrorMessage
        {
            get { return ResourceManager.GetString("CreateOrGetCerificateFileErrorMessage", resourceCulture); }
        }

        internal static string CustomQueryNoValueAssignedError
        {
            get { return ResourceManager.GetString("CustomQueryNoValueAssignedError", resourceCulture); }
        }

        internal static string CustomQueryParameterAssignmentDetailedError
        {
            get { return ResourceManager.GetString("CustomQueryParameterAssignmentDetailedError", resourceCulture); }
        }

        internal static string CustomQueryParameterAssignmentError
        {
            get { return ResourceManager.GetString("CustomQueryParameterAssignmentError", resourceCulture); }
        }

        internal static string CustomQueryParameterMismatch
        {
            get { return ResourceManager.GetString("CustomQueryParameterMismatch", resourceCulture); }
        }

        internal static string CustomQueryParameterMismatchDetailedError
        {
            get { return ResourceManager.GetString("CustomQueryParameterMismatchDetailedError", resourceCulture); }
        }

        internal static string CustomQueryTypeMappingDetailedError
        {
            get { return ResourceManager.GetString("CustomQueryTypeMappingDetailedError", resourceCulture); }
        }

        internal static string CustomQueryTypeMappingError
        {
            get { return ResourceManager.GetString("CustomQueryTypeMappingError", resourceCulture); }
        }

        internal static string Database
        {
            get { return ResourceManager.GetString("Database", resourceCulture); }
        }

        internal static string DatabaseAuthentication
        {
            get { return ResourceManager.GetString("DatabaseAuthentication", resourceCulture); }
        }

        internal static string DataSource
        {
            get { return ResourceManager.GetString("DataSource", resourceCulture); }
        }

        internal static string DetailsTitle
        {
            get { return ResourceManager.GetString("DetailsTitle", resourceCulture); }
        }

        internal static string Disabled
        {
            get { return ResourceManager.GetString("Disabled", resourceCulture); }
        }

        internal static string FailedToLoadMySqlDriver
        {
            get { return ResourceManager.GetString("FailedToLoadMySqlDriver", resourceCulture); }
        }

        internal static string FunctionDescription
        {
            get { return ResourceManager.GetString("FunctionDescription", resourceCulture); }
        }

        internal static string GoogleCloudSqlForMySqlAlias
        {
            get { return ResourceManager.GetString("GoogleCloudSqlForMySqlAlias", resourceCulture); }
        }

        internal static string MicrosoftAzureDatabaseForMariaDbAlias
        {
            get { return ResourceManager.GetString("MicrosoftAzureDatabaseForMariaDbAlias", resourceCulture); }
        }

        internal static string MicrosoftAzureDatabaseForMySqlAlias
        {
            get { return ResourceManager.GetString("MicrosoftAzureDatabaseForMySqlAlias", resourceCulture); }
        }

        internal static string MySqlSystemDriverNotInstalledDetails
        {
            get { return ResourceManager.GetString("MySqlSystemDriverNotInstalledDetails", resourceCulture); }
        }

        internal static string MySqlSystemDriverNotInstalledMessage
        {
            get { return ResourceManager.GetString("MySqlSystemDriverNotInstalledMessage", resourceCulture); }
        }

        internal static string MySqlSystemMariaDB
        {
            get { return ResourceManager.GetString("MySqlSystemMariaDB", resourceCulture); }
        }

        internal static string MySqlSystemMemSql
        {
            get { return ResourceManager.GetString("MySqlSystemMemSql", resourceCulture); }
        }

        internal static string MySqlSystemMongoDB
        {
            get { return ResourceManager.GetString("MySqlSystemMongoDB", resourceCulture); }
        }

        internal static string MySqlSystemMySql
        {
            get { return ResourceManager.GetString("MySqlSystemMySql", resourceCulture); }
        }

        internal static string NoAuthentication
        {
            get { return ResourceManager.GetString("NoAuthentication", resourceCulture); }
        }

        internal static string OneWayTls
        {
            get { return ResourceManager.GetString("OneWayTls", resourceCulture); }
        }

        internal static string OperatorDescription
        {
            get { return ResourceManager.GetString("OperatorDescription", resourceCulture); }
        }

        internal static string Preferred
        {
            get { return ResourceManager.GetString("Preferred", resourceCulture); }
        }

        internal static string Required
        {
            get { return ResourceManager.GetString("Required", resourceCulture); }
        }

        internal static string SNFunctionDescription
        {
            get { return ResourceManager.GetString("SNFunctionDescription", resourceCulture); }
        }

        internal static string SslMode
        {
            get { return ResourceManager.GetString("SslMode", resourceCulture); }
        }

        internal static string StoredProcedureMissingColumns
        {
            get { return ResourceManager.GetString("StoredProcedureMissingColumns", resourceCulture); }
        }

        internal static string StoredProcedureReturnedNoResultSet
        {
            get { return ResourceManager.GetString("StoredProcedureReturnedNoResultSet", resourceCulture); }
        }

        internal static string TimeFunctionDescription
        {
            get { return ResourceManager.GetString("TimeFunctionDescription", resourceCulture); }
        }

        internal static string UnsupportedParameterType
        {
            get { return ResourceManager.GetString("UnsupportedParameterType", resourceCulture); }
        }

        internal static string VerifyCa
        {
            get { return ResourceManager.GetString("VerifyCa", resourceCulture); }
        }

        internal static string VerifyIdentity
        {
            get { return ResourceManager.GetString("VerifyIdentity", resourceCulture); }
        }

        internal static string WindowsAuthentication
        {
            get { return ResourceManager.GetString("WindowsAuthentication", resourceCulture); }
        }
    }
}
