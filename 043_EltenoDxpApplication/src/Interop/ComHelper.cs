using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Interop
{
    /// <summary>
    /// Late-bound helpers for the COM objects the application is handed by its COM clients: member
    /// lookup and calls through IDispatch, reference release, interface queries and the Global
    /// Interface Table that moves a callback between apartments.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class ComHelper
    {
        private const int S_OK = 0;

        private static readonly Guid ClsidStdGlobalInterfaceTable = new Guid("00000323-0000-0000-C000-000000000046");

        /// <summary>
        /// The IGlobalInterfaceTable COM interface.
        /// </summary>
        [ComImport]
        [Guid("00000146-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGlobalInterfaceTable
        {
            uint RegisterInterfaceInGlobal([MarshalAs(UnmanagedType.IUnknown)] object pUnk, [In] ref Guid riid);

            void RevokeInterfaceFromGlobal(uint dwCookie);

            [return: MarshalAs(UnmanagedType.IUnknown)]
            object GetInterfaceFromGlobal(uint dwCookie, [In] ref Guid riid);
        }

        /// <summary>
        /// Tells whether the object is no object: null or a COM null (DBNull).
        /// </summary>
        internal static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        /// <summary>
        /// Tells whether the object has a member of the given name: asked through IDispatch for a
        /// COM object, through reflection otherwise.
        /// </summary>
        internal static bool HasMember(object obj, string memberName)
        {
            if (IsNull(obj))
            {
                return false;
            }

            if (obj is NativeInterfaces.IComDispatch dispatch)
            {
                Guid iidNull = Guid.Empty;
                int[] dispIds = new int[1];
                return dispatch.GetIDsOfNames(ref iidNull, new[] { memberName }, 1, 0, dispIds) == S_OK;
            }

            return obj.GetType().GetMember(memberName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).Length > 0;
        }

        /// <summary>
        /// Calls the named method on the object with the arguments, late bound.
        /// </summary>
        internal static object InvokeMethod(object obj, string methodName, params object[] arguments)
        {
            return obj.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, obj, arguments);
        }

        /// <summary>
        /// Releases the runtime callable wrapper of a COM object; other objects are left alone.
        /// </summary>
        internal static void Release(object obj)
        {
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.ReleaseComObject(obj);
            }
        }

        /// <summary>
        /// Gets a pointer to the requested interface of the object. The caller owns the reference.
        /// </summary>
        internal static void QueryInterface(object instance, Guid riid, out IntPtr ppvObject)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(instance);
            try
            {
                int hr = Marshal.QueryInterface(unknown, ref riid, out ppvObject);
                Marshal.ThrowExceptionForHR(hr);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        /// <summary>
        /// Puts the object into the Global Interface Table and returns the cookie by which any
        /// apartment can fetch it once with <see cref="RevokeFromGlobalInterfaceTable"/>.
        /// </summary>
        internal static uint RegisterInGlobalInterfaceTable(object obj)
        {
            IGlobalInterfaceTable table = CreateGlobalInterfaceTable();
            try
            {
                Guid iid = NativeInterfaces.uuidOfIUnknown;
                return table.RegisterInterfaceInGlobal(obj, ref iid);
            }
            finally
            {
                Release(table);
            }
        }

        /// <summary>
        /// Takes the object registered under the cookie out of the Global Interface Table. The
        /// cookie 0 stands for no object and gives null.
        /// </summary>
        internal static object RevokeFromGlobalInterfaceTable(uint cookie)
        {
            if (cookie == 0)
            {
                return null;
            }

            IGlobalInterfaceTable table = CreateGlobalInterfaceTable();
            try
            {
                Guid iid = NativeInterfaces.uuidOfIUnknown;
                object obj = table.GetInterfaceFromGlobal(cookie, ref iid);
                table.RevokeInterfaceFromGlobal(cookie);
                return obj;
            }
            finally
            {
                Release(table);
            }
        }

        private static IGlobalInterfaceTable CreateGlobalInterfaceTable()
        {
            return (IGlobalInterfaceTable)Activator.CreateInstance(Type.GetTypeFromCLSID(ClsidStdGlobalInterfaceTable, true));
        }
    }
}
