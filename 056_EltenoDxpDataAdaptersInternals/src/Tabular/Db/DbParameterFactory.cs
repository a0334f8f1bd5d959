/*
 * Builds a provider-specific parameter from the command, named by the prepared parameter's key and
 * carrying its value; virtual so subclasses can change it.
 */
using System.Data.Common;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	internal class DbParameterFactory
	{
		public virtual DbParameter CreateParameter(DbCommand command, PreparedParameter parameterInfo)
		{
			var parameter = command.CreateParameter();

			parameter.ParameterName = parameterInfo.Key;
			parameter.Value = parameterInfo.Value;

			return parameter;
		}
	}
}
