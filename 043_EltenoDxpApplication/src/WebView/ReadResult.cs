using System;
using System.Net;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Class that represents a read result.
	/// </summary>
	internal abstract class ReadResult : IReadResult
	{
		#region IReadResult Members

		/// <summary>
		/// Gets the HTTP headers to use in this read result.
		/// </summary>
		public virtual string[] HttpHeaders => Array.Empty<string>();

		/// <summary>
		/// Gets the HTTP status code of this read result.
		/// </summary>
		public virtual HttpStatusCode HttpStatusCode => HttpStatusCode.OK;

		/// <summary>
		/// Gets the status of this read result.
		/// </summary>
		public virtual ReadResultStatus Status => ReadResultStatus.Ok;

		/// <summary>
		/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
		/// </summary>
		public void Dispose()
		{
			// No finalizer is declared here, so only explicit disposal releases anything.
			this.Dispose(true);
		}

		/// <summary>
		/// Gets the headers and body content of this read result without taking the read result status into account.
		/// </summary>
		/// <returns>The headers and body content of this read result.</returns>
		public HttpContent GetContent()
		{
			return this.GetContentCore();
		}
		#endregion

		/// <summary>
		/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Gets the headers and body content of this read result without taking the read result status into account.
		/// </summary>
		/// <returns>The headers and body content of this read result.</returns>
		protected abstract HttpContent GetContentCore();
	}
}
