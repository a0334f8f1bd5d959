namespace Elteno.Dxp.Framework.Services
{
	/// <summary>
	/// <see cref="IReadOnlyServices"/> - 3 service(s)
	/// </summary>
	/// <typeparam name="T1">The type of service 1</typeparam>
	/// <typeparam name="T2">The type of service 2</typeparam>
	/// <typeparam name="T3">The type of service 3</typeparam>
	internal interface IReadOnlyServices<T1, T2, T3> : IReadOnlyServices<T1, T2>
	{
		/// <summary>
		/// Gets the service of type <typeparamref name="T3"/>.
		/// </summary>
		T3 Service3 { get; }
	}

}
