/*
 * Registers two data adapter factories with the add-in's registrar: one built for Spark SQL, one
 * for SnappyData. Each is paired with its own licensed function from SparkSqlLicensedFunction.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Data.Adapters.SparkSql.Properties;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
  /// <summary>
  /// AddIn that registers Spark SQL and Snappy data adapters
  /// </summary>
  internal class SparkSqlAddIn : AddIn
  {
    protected override void RegisterDataAdapters(AddIn.DataAdapterRegistrar registrar)
    {
      // The base registrations run first, and the two adapters are added after them.
      base.RegisterDataAdapters(registrar);
      registrar.Register(new SparkSqlAdapterFactory(SparkSqlSystem.SparkSql), SparkSqlLicensedFunction.Functions.SparkSqlConnector);
      // This is the same factory type; the SparkSqlSystem value passed in selects the target
      // system.
      registrar.Register(new SparkSqlAdapterFactory(SparkSqlSystem.SnappyData), SparkSqlLicensedFunction.Functions.SnappyDataConnector);
    }
  }
}
