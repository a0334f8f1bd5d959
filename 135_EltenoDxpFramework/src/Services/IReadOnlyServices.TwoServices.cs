namespace Elteno.Dxp.Framework.Services
{
	/// <summary>
	/// <see cref="IReadOnlyServices"/> - 2 service(s)
	/// </summary>
	/// <typeparam name="T1">The type of service 1</typeparam>
	/// <typeparam name="T2">The type of service 2</typeparam>
	internal interface IReadOnlyServices<T1, T2> : IReadOnlyServices<T1>
	{
		/// <summary>
		/// Gets the service of type <typeparamref name="T2"/>.
		/// </summary>
		T2 Service2 { get; }
	}
}
