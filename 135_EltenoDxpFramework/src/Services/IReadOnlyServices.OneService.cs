namespace Elteno.Dxp.Framework.Services
{
	/// <summary>
	/// <see cref="IReadOnlyServices"/> - 1 service(s)
	/// </summary>
	/// <typeparam name="T1">The type of service 1</typeparam>
	internal interface IReadOnlyServices<T1> : IReadOnlyServices
	{
		/// <summary>
		/// Gets the service of type <typeparamref name="T1"/>.
		/// </summary>
		T1 Service1 { get; }
	}
}
