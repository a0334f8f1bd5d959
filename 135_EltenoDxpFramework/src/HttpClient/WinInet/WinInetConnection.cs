/*
 * Opens and closes WinInet connection handles for one server for the base connection type, which
 * supplies the session handle, server name, port and context pointer.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.HttpClient.WinInet
{
    [FriendVisible(false)]
    internal sealed class WinInetConnection : NativeHttpConnection
    {
        public WinInetConnection(IntPtr sessionHandle, Uri uri)
            : base(sessionHandle, uri)
        {
        }

        protected override IntPtr Connect(IntPtr sessionHandle, string serverName, short port)
        {
            return NativeMethods.InternetConnect(sessionHandle, serverName, port,
                                                   string.Empty, string.Empty, 3, 0,
                                                   UnsafeContextPointer);
        }

        protected override void Close(IntPtr connectionHandle)
        {
            // A failed close throws with the handle value, unlike the client's EndSession, which
            // only returns false.
            if (!NativeMethods.InternetCloseHandle(connectionHandle))
            {
                throw ExceptionHelper.NativeException("Could not close connection handle {0}.", connectionHandle.ToInt64());
            }
        }
    }
}
