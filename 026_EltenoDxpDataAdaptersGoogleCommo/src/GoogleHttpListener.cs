/*
 * Wraps an HttpListener that answers on the folder of a redirect address so a redirect can be
 * received locally. Callers construct it, call Start, await GetContextAsync, and then Dispose it
 * to close the listener.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal sealed class GoogleHttpListener : IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(GoogleHttpListener));

		public GoogleHttpListener(string redirectAddress)
		{
			Robustness.ValidateArgumentNotNull("redirectAddress", redirectAddress);

			RedirectAddress = redirectAddress;
			// The prefix registered next keeps the address up to and including its last slash, so
			// a path of /oauth/callback yields a prefix ending in /oauth/.
			Listener = new HttpListener();
			// the URL path matters as well
			Listener.Prefixes.Add(redirectAddress.Substring(0, redirectAddress.LastIndexOf('/') + 1));
		}

		public string RedirectAddress { get; }

		public bool IsListening => Listener.IsListening;

		private HttpListener Listener { get; }

		public void Start()
		{
			Logger.DebugFormat("Starting HTTP listener with redirect URL '{0}'.", RedirectAddress);
			Listener.Start();
			Logger.DebugFormat("HTTP listener with redirect URL '{0}' was successfully started.", RedirectAddress);
		}

		public Task<HttpListenerContext> GetContextAsync()
		{
			return Listener.GetContextAsync();
		}

		public void Dispose()
		{
			Listener.Close();
		}
	}
}
