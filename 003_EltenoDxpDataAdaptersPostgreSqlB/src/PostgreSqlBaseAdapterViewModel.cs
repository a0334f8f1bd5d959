using System.Resources;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
	/// <summary>
	/// View model for the connection dialog, typed to a specific builder so callers get it without
	/// casting. The constraint ties T to the builder type passed to the base constructor.
	/// </summary>
	internal class PostgreSqlBaseAdapterViewModel<T>
			: DataAdapterViewModel where T : PostgreSqlBaseAdapterBuilder
	{
		/// <summary>Initializes a new instance of <see cref="PostgreSqlBaseAdapterViewModel&lt;T&gt;"/>.</summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="dataAdapterCredentialSettings">The data adapter credential settings.</param>
		/// <param name="builder">The builder.</param>
		public PostgreSqlBaseAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, T builder)
				: base(executionContext, dataAdapterCredentialSettings, builder)
		{
		}

		/// <summary>Gets the PostgreSql Base adapter builder instance.</summary>
		/// <value>The PostgreSql Base adapter builder instance.</value>
		public T Builder => DataAdapterBuilder as T;
	}
}
