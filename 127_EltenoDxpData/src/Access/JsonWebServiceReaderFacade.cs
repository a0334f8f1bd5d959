/*
 * Adapts JsonWebServiceReader to IJsonWebServiceReader, returning the parsed value directly and
 * throwing a DataAdapterException carrying the error message when the request fails. The overload
 * without a token uses CancellationToken.None, so those calls cannot be cancelled.
 */
namespace Elteno.Dxp.Data.Access
{
    using System;
    using System.Threading;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Services;

    internal sealed class JsonWebServiceReaderFacade : IJsonWebServiceReader
    {
        public T ExecuteHttpWebRequest<T>(Uri url, WebRequestFilter webRequestFilter)
        {
            return ExecuteHttpWebRequest<T>(url, webRequestFilter, CancellationToken.None);
        }

        public T ExecuteHttpWebRequest<T>(Uri url, WebRequestFilter webRequestFilter, CancellationToken cancellationToken)
        {
            var reader = new JsonWebServiceReader(webRequestFilter);
            var result = reader.ExecuteHttpWebRequest<T>(url, cancellationToken);
            if (result.IsRight)
            {
                throw new DataAdapterException(result.Right);
            }

            return result.Left;
        }
    }
}
