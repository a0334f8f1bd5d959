using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Interop
{
    /// <summary>
    /// Contains native COM interfaces, defined here instead of referenced to improve application security.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
    [SuppressMessage("Microsoft.Interoperability", "CA1400:PInvokeEntryPointsShouldExist")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "dispatch")]
    internal static class NativeInterfaces
    {
        #region enums
        /// <summary>
        /// This class corresponds to an enumeration of values that represent flags 
        /// passed as parameters to IComDispatchEx.GetDispID and IComDispatchEx.DeleteMemberByName.
        /// </summary>
        [ComVisible(false)]
        [Flags]
        public enum DispExName : uint
        {
            /// <summary>
            /// Specifies that the member name is case-sensitive. 
            /// </summary>
            CaseSensitive = 0x00000001,

            /// <summary>
            /// Specifies that the dispatch object should create a member if it does not already exist. 
            /// </summary>
            Ensure = 0x00000002,

            /// <summary>
            /// Specifies that this is an implicit invocation rather than an explicit invocation. 
            /// </summary>
            Implicit = 0x00000004,

            /// <summary>
            /// Indicates to delete all matching names regardless of case. Reserved to be implemented at at a later date.
            /// </summary>
            CaseInsensitive = 0x00000008,

            /// <summary>
            /// Indicates internally generated object so we don't add back to queue for remote context script, for example.
            /// </summary>
            Internal = 0x00000010,

            /// <summary>
            /// Indicates that the dispatch object should expose the members of the host only through IComDispatch.
            /// In other words, the host object's members, and any added through IComDispatchEx.
            /// </summary>
            NoDynamicProperties = 0x00000020
        }
        #endregion

        #region interfaces

		/// <summary>
		/// IClassFactory.
		/// </summary>
		[ComImport]
		[ComVisible(false)]
		[Guid("00000001-0000-0000-C000-000000000046")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IClassFactory
		{
			/// <summary>
			/// With InterfaceIsIUnknown, methods bind by vtable slot, so CreateInstance must stay
			/// before LockServer to match the native layout. LPStruct passes riid as a pointer to
			/// the GUID. ppvObject receives a raw interface pointer for the caller to release. An
			/// exception thrown by a managed implementation reaches the COM caller as a failure
			/// HRESULT.
			/// </summary>
			void CreateInstance([MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [Out] out IntPtr ppvObject);

			/// <summary>
			/// Marshalled as the native 4-byte BOOL, not a 1-byte bool.
			/// </summary>
			void LockServer([MarshalAs(UnmanagedType.Bool)] bool fLock);
		}
		
        /// <summary>
        /// This class corresponds to the IDispatch COM interface.
        /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0tub.asp. 
        /// </summary>
        [ComImport]
        [ComVisible(false)]
        [Guid("00020400-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IComDispatch
        {
            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0q4f.asp.
            /// </summary>
            uint GetTypeInfoCount();

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0i9u.asp.
            /// </summary>
            [return: MarshalAs(UnmanagedType.IUnknown)]
            object GetTypeInfo(uint iTInfo, uint lcid);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0qje.asp.
            /// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
            int GetIDsOfNames([In] ref Guid iid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] names, uint length, uint lcid, [Out] [MarshalAs(UnmanagedType.LPArray)] int[] dispIds);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_1enx.asp.
            /// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
            int Invoke(
                int dispIdMember,
                [In] ref Guid iid,
                uint lcid,
                short flags,
                ref System.Runtime.InteropServices.ComTypes.DISPPARAMS parameters,
                ref object result,
                ref System.Runtime.InteropServices.ComTypes.EXCEPINFO exceptionInfo,
                IntPtr pErrorArgument);
        }

        /// <summary>
        /// This class corresponds to the IDispatchEx COM interface.
        /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_1p2p.asp. 
        /// </summary>
        [ComImport]
        [ComVisible(false)]
        [Guid("A6EF9860-C720-11d0-9337-00A0C90DCAA9")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IComDispatchEx
        {
            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_1gcg.asp.
            /// </summary>
            uint GetTypeInfoCount();

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0tw7.asp.
            /// </summary>
            [return: MarshalAs(UnmanagedType.IUnknown)]
            object GetTypeInfo(uint iTInfo, uint lcid);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_1m62.asp.
            /// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
            int GetIDsOfNames([In] ref Guid iid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] names, uint length, uint lcid, [Out] [MarshalAs(UnmanagedType.LPArray)] int[] dispIds);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_1p08.asp.
            /// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
            int Invoke(
                int dispIdMember,
                [In] ref Guid iid,
                uint lcid,
                short flags,
                ref System.Runtime.InteropServices.ComTypes.DISPPARAMS parameters,
                ref object result,
                ref System.Runtime.InteropServices.ComTypes.EXCEPINFO exceptionInfo,
                IntPtr pErrorArgument);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_1sn6.asp.
            /// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
            int GetDispID(string name, DispExName grfdex, out int dispId);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_1un8.asp.
            /// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
            int InvokeEx(
                int dispIdMember,
                uint lcid,
                short flags,
                ref System.Runtime.InteropServices.ComTypes.DISPPARAMS parameters,
                ref object result,
                ref System.Runtime.InteropServices.ComTypes.EXCEPINFO exceptionInfo,
                [MarshalAs(UnmanagedType.Interface)] IComServiceProvider caller);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_1pi6.asp.
            /// </summary>
            void DeleteMemberByName(string bstrName, DispExName grfdex);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0nl9.asp.
            /// </summary>
            void DeleteMemberByDispID(int id);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_04vc.asp.
            /// </summary>
            void GetMemberProperties(int id, DispExName grfdexFetch, out uint grfdex);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0mam.asp.
            /// </summary>
            string GetMemberName(int id);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0cwt.asp.
            /// </summary>
            int GetNextDispID(DispExName grfdex, int id);

            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/library/en-us/automat/htm/chap13_0l1y.asp.
            /// </summary>
            [return: MarshalAs(UnmanagedType.IUnknown)]
            object GetNameSpaceParent();
        }

        /// <summary>
        /// This class corresponds to the IServiceProvider COM interface.
        /// For more information, visit http://msdn.microsoft.com/library/default.asp?url=/workshop/components/clients/clients_query.asp. 
        /// </summary>
        [ComImport]
        [ComVisible(false)]
        [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IComServiceProvider
        {
            /// <summary>
            /// For more information, see http://msdn.microsoft.com/library/default.asp?url=/workshop/components/clients/clients_query.asp.
            /// </summary>
            void QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppv);
        }

        #endregion

        #region static values

        /// <summary>
        /// Error code for unknown name as defined in WtypesBase.h.
        /// </summary>
        public const int DISP_E_UNKNOWNNAME = unchecked((int)0x80020006);

        /// <summary>
        /// The IID of interface IUnknown.
        /// </summary>
        public static Guid uuidOfIUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        #endregion
    }
}
