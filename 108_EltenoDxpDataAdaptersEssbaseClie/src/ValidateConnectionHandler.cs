/*
 * Checks a connection handle sent by the caller. An unknown handle gives error -5000, a valid one
 * gives TrueResponse, and an invalid one is removed from the shared map, disposed, and answered
 * with the native error code.
 */
using System;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
	/// <summary>
	/// This class is responsible for handling validation of Connections.
	/// </summary>
	internal sealed class ValidateConnectionHandler : CommandHandler
	{
		private readonly ValidateConnectionRequest request;
		private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;

		internal ValidateConnectionHandler(ValidateConnectionRequest request, HandleMappings<ConnectionHandle> connectionHandlesMap)
		{
			this.request = request;
			this.connectionHandlesMap = connectionHandlesMap;
		}

		internal override Response Run()
		{
			try
			{
				var connectionAvailable = connectionHandlesMap.TryGetValue(request.ConnectionHandle, out var connectionHandle);
				if (connectionAvailable)
				{
					var valid = NativeMethods.Instance.IsValidEssbaseConnection(connectionHandle, out var errorCode);
					if (valid)
					{
						return new TrueResponse();
					}
					// Removed before disposal, so later commands using this handle get -5000 and
					// never reach a disposed handle.
					connectionHandlesMap.Remove(request.ConnectionHandle);
					connectionHandle.Dispose();
					return new ErrorResponse(errorCode);
				}

				return new ErrorResponse(-5000L);
			}
			catch (Exception e)
			{
				// Exceptions become an ErrorResponse, so the worker still has a response to write.
				Logger.Error("Error validating connection", e);
				return new ErrorResponse(e);
			}
		}
	}
}
