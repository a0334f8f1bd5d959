using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.HttpClient.WinHttp
{
	/// <summary>Provides access to a WinHttp http connection/stream.</summary>
	[FriendVisible(false)]
	internal sealed class WinHttpConnection : NativeHttpConnection
	{
		/// <summary>
		/// Creates an instance of the WinHTTTP connection
		/// </summary>
		/// <param name="sessionHandle">The native handle to the session.</param>
		/// <param name="uri">The URI that specifies the server that hosts the resource. This parameter must be the root URI, not the URL of the specific resource. This identifies the services and connection port to connect to.</param>
		public WinHttpConnection(IntPtr sessionHandle, Uri uri) : base(sessionHandle, uri)
		{
		}

		/// <summary>
		/// Connect to the server.
		/// </summary>
		/// <param name="sessionHandle">The native session handle.</param>
		/// <param name="serverName">The name of the server.</param>
		/// <param name="port">The port on the server to connect to.</param>
		/// <returns>The native connection handle.</returns>
		protected override IntPtr Connect(IntPtr sessionHandle, string serverName, short port)
		{
			// The final 0 is the reserved argument, which must be zero.
			return NativeMethods.WinHttpConnect(sessionHandle, serverName, port, 0);
		}

		/// <summary>
		/// Close the http connection
		/// </summary>
		/// <param name="connectionHandle">The native connection handle.</param>
		protected override void Close(IntPtr connectionHandle)
		{
			// A failed close throws with the handle value, unlike WinHttpClient.EndSession, which
			// returns the result.
			if (!NativeMethods.WinHttpCloseHandle(connectionHandle))
			{
				throw ExceptionHelper.NativeException("Could not close connection handle {0}.", connectionHandle.ToInt64());
			}
		}
	}
}
