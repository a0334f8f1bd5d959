/*
 * Registers one existing object with COM as the class object for its type's GUID. Local-server
 * activation requests for that class are answered with that same object rather than a new one.
 * Dispose revokes the registration and disconnects the object from its clients.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Interop
{
	class SingletonClassFactory : IDisposable
	{
		#region NativeMethods

		private static class NativeMethods
		{
			[Flags]
			public enum CLSCTX : UInt32
			{
				CLSCTX_INPROC_SERVER = 0x1,
				CLSCTX_INPROC_HANDLER = 0x2,
				CLSCTX_LOCAL_SERVER = 0x4,
				CLSCTX_INPROC_SERVER16 = 0x8,
				CLSCTX_REMOTE_SERVER = 0x10,
				CLSCTX_INPROC_HANDLER16 = 0x20,
				CLSCTX_RESERVED1 = 0x40,
				CLSCTX_RESERVED2 = 0x80,
				CLSCTX_RESERVED3 = 0x100,
				CLSCTX_RESERVED4 = 0x200,
				CLSCTX_NO_CODE_DOWNLOAD = 0x400,
				CLSCTX_RESERVED5 = 0x800,
				CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
				CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
				CLSCTX_NO_FAILURE_LOG = 0x4000,
				CLSCTX_DISABLE_AAA = 0x8000,
				CLSCTX_ENABLE_AAA = 0x10000,
				CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
				CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
				CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
				CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
			}

			[Flags]
			public enum REGCLS : uint
			{
				REGCLS_SINGLEUSE = 0,
				REGCLS_MULTIPLEUSE = 1,
				REGCLS_MULTI_SEPARATE = 2,
				REGCLS_SUSPENDED = 4,
				REGCLS_SURROGATE = 8,
			}

			[DllImport("ole32.dll")]
			public static extern Int32 CoRegisterClassObject(
				[In] ref Guid rclsid,
				[MarshalAs(UnmanagedType.IUnknown)] Object pUnk,
				uint dwClsContext,
				uint flags,
				out uint lpdwRegister
			);

			[DllImport("ole32.dll")]
			public static extern Int32 CoRevokeClassObject(uint dwRegister);

			[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "0", Justification = "Blame Microsoft")]
			[DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
			public static extern void CoDisconnectObject([MarshalAs(UnmanagedType.IUnknown)] Object pUnk, UInt32 dwReserved);
		}

		#endregion

		#region SingletonHolder

		private class SingletonHolder : NativeInterfaces.IClassFactory
		{
			private object instance;

			public SingletonHolder(object instance)
			{
				this.instance = instance;
			}

			/// <summary>
			/// Each request ignores pUnkOuter and queries the held instance for the requested
			/// interface, so every client receives the same object.
			/// </summary>
			public void CreateInstance(object pUnkOuter, Guid riid, out IntPtr ppvObject)
			{
				ComHelper.QueryInterface(instance, riid, out ppvObject);
			}

			public void LockServer(bool fLock)
			{
			}
		}

		#endregion

		private uint handle;
		private object instance;
		private DisposeTracker disposeTracker = DisposeTrackerLog<SingletonClassFactory>.CreateDisposeTracker();

		public SingletonClassFactory(object instance)
		{
			Guid clsid = instance.GetType().GUID;
			// The registration uses CLSCTX_LOCAL_SERVER with REGCLS_MULTIPLEUSE, so out-of-process
			// clients can connect repeatedly while it lasts. The cookie written to handle is what
			// CoRevokeClassObject later needs.
			NativeMethods.CoRegisterClassObject(ref clsid,
					new SingletonHolder(instance),
					(uint)NativeMethods.CLSCTX.CLSCTX_LOCAL_SERVER,
					(uint)NativeMethods.REGCLS.REGCLS_MULTIPLEUSE, out handle);
			// Dispose uses a non-null instance as the sign that a registration still has to be
			// revoked.
			this.instance = instance;
		}

		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);

			// Setting instance to null makes repeated Dispose calls revoke only once. The revoke
			// comes before the disconnect so no new activation hands out the object being cut off.
			if (instance != null)
			{
				NativeMethods.CoRevokeClassObject(handle);
				NativeMethods.CoDisconnectObject(instance, 0);
				instance = null;
			}
		}
	}
}
