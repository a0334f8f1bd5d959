using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
	/// <summary>
	/// ViewModel for the SnappyData data adapter.
	/// </summary>
	internal sealed class SnappyDataAdapterViewModel : SparkSqlAdapterViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SnappyDataAdapterViewModel"/> class.
		/// </summary>
		/// <param name="executionContext">Provides information about the execution context. Also provides services used when refreshing the query.</param>
		/// <param name="dataAdapterCredentialSettings">The credential settings.</param>
		/// <param name="builder">Provides access to all properties that can be bound in the UI. For instance credentials, connection mode, command timeout..</param>
		public SnappyDataAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings,
			SparkSqlAdapterBuilder builder)
			: base(executionContext, dataAdapterCredentialSettings, builder)
		{
		}
	}
}
