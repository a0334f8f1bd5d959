using System;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// Checks the Authenticode signature of a file with Windows' WinVerifyTrust. A file counts as
    /// trusted only when Windows says so; where the check cannot run, the file is not trusted.
    /// </summary>
    internal static class WinTrust
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        private const uint UiNone = 2;
        private const uint UiAll = 1;
        private const uint RevokeNone = 0;
        private const uint ChoiceFile = 1;
        private const uint StateActionVerify = 1;
        private const uint StateActionClose = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class FileInfo
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(FileInfo));
            public string FilePath;
            public IntPtr File = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private sealed class TrustData
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(TrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SipClientData = IntPtr.Zero;
            public uint UiChoice;
            public uint RevocationChecks = RevokeNone;
            public uint UnionChoice = ChoiceFile;
            public IntPtr FileInfoPtr;
            public uint StateAction = StateActionVerify;
            public IntPtr StateData = IntPtr.Zero;
            public string UrlReference = null;
            public uint ProvFlags = 0;
            public uint UiContext = 0;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, [In] TrustData data);

        /// <summary>
        /// True when the file at <paramref name="filePath"/> has a valid, trusted signature.
        /// </summary>
        /// <param name="filePath">The file to check.</param>
        /// <param name="noUi">Whether Windows may not show any dialog while checking.</param>
        public static bool VerifyTrust(string filePath, bool noUi)
        {
            var fileInfo = new FileInfo { FilePath = filePath };
            IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FileInfo)));
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var data = new TrustData { UiChoice = noUi ? UiNone : UiAll, FileInfoPtr = fileInfoPtr };
                int result = WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, data);
                data.StateAction = StateActionClose;
                WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, data);
                return result == 0;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
            finally
            {
                Marshal.DestroyStructure(fileInfoPtr, typeof(FileInfo));
                Marshal.FreeHGlobal(fileInfoPtr);
            }
        }
    }
}
