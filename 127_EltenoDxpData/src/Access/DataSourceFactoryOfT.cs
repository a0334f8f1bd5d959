using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// A factory for creating data sources of type <typeparamref name="T"/>.
	/// </summary>
	/// <typeparam name="T">The type of data source to create.</typeparam>
	[ApiVersion("2.0")]
	public abstract class DataSourceFactory<T> : DataSourceFactory where T : DataSource
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataSourceFactory&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="typeId">The permanent type identifier for the data source.</param>
		/// <param name="requiredLicenses">The licenses that must all be enabled to use the factory.</param>
		internal DataSourceFactory(TypeIdentifier typeId, params ILicensedFeature[] requiredLicenses)
			: base(typeId, typeof(T), requiredLicenses)
		{
		}
	}
}
