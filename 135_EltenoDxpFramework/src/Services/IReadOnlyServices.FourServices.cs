namespace Elteno.Dxp.Framework.Services
{
	/// <summary>
	/// <see cref="IReadOnlyServices"/> - 4 service(s)
	/// </summary>
	/// <typeparam name="T1">The type of service 1</typeparam>
	/// <typeparam name="T2">The type of service 2</typeparam>
	/// <typeparam name="T3">The type of service 3</typeparam>
	/// <typeparam name="T4">The type of service 4</typeparam>
	internal interface IReadOnlyServices<T1, T2, T3, T4> : IReadOnlyServices<T1, T2, T3>
	{
		/// <summary>
		/// Gets the service of type <typeparamref name="T4"/>.
		/// </summary>
		T4 Service4 { get; }
	}
}
