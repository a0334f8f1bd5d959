namespace Elteno.Dxp.Framework.Services
{
	/// <summary>
	/// <see cref="IReadOnlyServices"/> - 7 service(s)
	/// </summary>
	/// <typeparam name="T1">The type of service 1</typeparam>
	/// <typeparam name="T2">The type of service 2</typeparam>
	/// <typeparam name="T3">The type of service 3</typeparam>
	/// <typeparam name="T4">The type of service 4</typeparam>
	/// <typeparam name="T5">The type of service 5</typeparam>
	/// <typeparam name="T6">The type of service 6</typeparam>
	/// <typeparam name="T7">The type of service 7</typeparam>
	internal interface IReadOnlyServices<T1, T2, T3, T4, T5, T6, T7> : IReadOnlyServices<T1, T2, T3, T4, T5, T6>
	{
		/// <summary>
		/// Gets the service of type <typeparamref name="T7"/>.
		/// </summary>
		T7 Service7 { get; }
	}
}
