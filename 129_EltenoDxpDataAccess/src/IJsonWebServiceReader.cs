using System;
using System.Net;
using System.Threading;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Use this interface to setup basic communication with a 
	/// JSON service, with custom filters and callbacks available.
	/// </summary>
	[DataAccessApi]
	public interface IJsonWebServiceReader {

		/// <summary>
		/// Runs an <see cref="HttpWebRequest"/> on the given <see cref="Uri"/> with a filter.
		/// </summary>
		/// <param name="url">The uri to call.</param>
		/// <param name="webRequestFilter">The filter to run on the <see cref="HttpWebRequest"/>.</param>
		T ExecuteHttpWebRequest<T>(Uri url, WebRequestFilter webRequestFilter);

		/// <summary>
		/// Runs an <see cref="HttpWebRequest"/> on the given <see cref="Uri"/> with a filter.
		/// </summary>
		/// <param name="url">The uri to call.</param>
		/// <param name="webRequestFilter">The filter to run on the <see cref="HttpWebRequest"/>.</param>
		T ExecuteHttpWebRequest<T>(Uri url, WebRequestFilter webRequestFilter, CancellationToken cancellationToken);
	}
}
