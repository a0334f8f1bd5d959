/*
 * Ties the generic adapter view model to SqlServerAdapter and SqlServerAdapterBuilder, and passes
 * the execution context, credential settings and builder unchanged to the base class.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.SqlServer
{
	internal sealed class SqlServerAdapterViewModel : GenericDataAdapterViewModel<SqlServerAdapter, SqlServerAdapterBuilder>
	{
		public SqlServerAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, SqlServerAdapterBuilder builder)
			: base(executionContext, dataAdapterCredentialSettings, builder)
		{
		}
	}
}
