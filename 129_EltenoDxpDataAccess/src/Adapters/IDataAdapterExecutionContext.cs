/*
 * Resolves services for adapter execution, adding a generic lookup whose result may be null.
 */
using System;

using Elteno.Dxp.Internal;

#nullable enable

namespace Elteno.Dxp.Data.Access.Adapters {

	[DataAccessApi]
	public interface IDataAdapterExecutionContext : IServiceProvider {

		/// <typeparam name="T">Type parameter</typeparam>
		T? GetService<T>() where T : class;
	}
}
