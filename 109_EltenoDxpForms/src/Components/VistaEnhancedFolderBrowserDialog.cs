/*
 * Lets the user pick a folder. ShowDialog passes a copy of SelectedPath to
 * FolderBrowser.BrowseForFolder and writes the returned path back only on OK. BrowseForFolder
 * tries to create the COM file-open dialog by class id and, if the object supports IFileDialog,
 * runs it in folder-picking mode. If the type is null, the cast fails, or creation throws
 * COMException, it uses the WinForms FolderBrowserDialog instead. The COM path uses only the
 * description and the starting path, so RootFolder and ShowNewFolderButton affect only that
 * fallback.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>Displays a directory selection dialog similar to the <see cref="FolderBrowserDialog" /> but with 
    /// improved support for Windows Vista. The COM file open dialog is used in folder picking mode when it is
    /// available; otherwise the managed <see cref="FolderBrowserDialog" /> is used.</summary>
    internal class VistaEnhancedFolderBrowserDialog : Component
    {
        #region Data members

        // The dialog description
        [Description("The dialog title")]
        public string Description
        {
            get;
            set;
        }

        // The selected path
        [Description("The path of the folder first selected in the dialog box or the last " +
        "folder selected by the user. The default is an empty string.")]
        public string SelectedPath
        {
            // Used as the starting folder only when it exists as a directory.
            get;
            set;
        }

        // Showing New folder button ?
        private bool showNewFolderButton = true;
        /// <summary>
        /// Defaults to true, but only the fallback dialog uses it.
        /// </summary>
        public bool ShowNewFolderButton
        {
            get { return showNewFolderButton; }
            set { showNewFolderButton = value; }
        }

        // Root folder
        private Environment.SpecialFolder rootFolder;
        /// <summary>
        /// Only the fallback FolderBrowserDialog uses this value.
        /// </summary>
        [Description("The root folder where the browsing starts from. The default is Desktop.")]
        public Environment.SpecialFolder RootFolder
        {
            get { return rootFolder; }

            set
            {
                rootFolder = value;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// On Cancel, SelectedPath keeps its earlier value, because only a local copy is passed by
        /// ref.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner)
        {
            string selectedPath = SelectedPath;
            DialogResult result = VistaEnhancedFolderBrowserDialog.FolderBrowser.BrowseForFolder(owner, Description,
                RootFolder, ShowNewFolderButton, ref selectedPath);

            if (result == DialogResult.OK)
            {
                SelectedPath = selectedPath;
            }
            return result;
        }
        #endregion
        private static class FolderBrowser
        {
            internal static DialogResult BrowseForFolder(IWin32Window owner, string description, Environment.SpecialFolder rootFolder, bool showNewFolderButton, ref string path)
            {
                var result = DialogResult.OK;

                // Vista folder browser and " file open" dialogs have very similar interfaces
                // Therefore it makes more sense to use the one available in the " Platform SDK" which has extended
                // functionality. Older OSes don't have it of course.
                bool useLegacyApi = true;
                // A null type, or a COMException during creation, leaves useLegacyApi set, so the
                // fallback dialog runs.
                var type = Type.GetTypeFromCLSID(new Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7"));
                if (type != null)
                {
                    try
                    {
                        object obj = Activator.CreateInstance(type);
                        // The 'as' cast yields null when the created object does not support
                        // IFileDialog, which also keeps the fallback.
                        var fileOpenDialog = obj as IFileDialog;
                        if (fileOpenDialog != null)
                        {
                            useLegacyApi = false;
                            result = BrowseUsingNewDialog(fileOpenDialog, owner, ref path, description);
                        }
                    }
                    catch (COMException)
                    {
                        // Ignore
                    }
                }
                if (useLegacyApi)
                {
                    result = BrowseUsingLegacyApi(owner, ref path, description, rootFolder, showNewFolderButton);
                }
                return result;
            }

            /// <summary>Browse using the classic API. The dialog is rather ugly.</summary>
            private static DialogResult BrowseUsingLegacyApi(IWin32Window owner, ref string path,
                string description, Environment.SpecialFolder rootFolder, bool showNewFolderButton)
            {
                // The existing path is applied only if it exists; otherwise the dialog opens at
                // its own default. The path is replaced only on OK.
                var folderBrowserDialog = new FolderBrowserDialog();
                if (Directory.Exists(path))
                {
                    folderBrowserDialog.SelectedPath = path;
                }
                folderBrowserDialog.RootFolder = rootFolder;
                folderBrowserDialog.ShowNewFolderButton = showNewFolderButton;
                folderBrowserDialog.Description = description;
                DialogResult result = folderBrowserDialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    path = folderBrowserDialog.SelectedPath;
                }

                return result;
            }

            /// <summary>
            /// Result starts as Cancel and becomes OK only when the chosen item yields a non-empty
            /// file system path. So a chosen item that is not a file system folder is reported as
            /// Cancel.
            /// </summary>
            private static DialogResult BrowseUsingNewDialog(IFileDialog fileOpenDialog, IWin32Window owner, ref string path, string description)
            {
                DialogResult result = DialogResult.Cancel;
                FileOpenDialogOptions options = fileOpenDialog.GetOptions();
                // Set new options, ensuring the mode is FOS_PICKFOLDERS
                options |= FileOpenDialogOptions.PickFolders | FileOpenDialogOptions.PathMustExist | FileOpenDialogOptions.ForceFileSystem;

                fileOpenDialog.SetOptions(options);
                fileOpenDialog.SetTitle(description);

                // A start folder is set only when the path exists and the shell can turn it into
                // an item. Because the import uses PreserveSig = false, a failing HRESULT comes
                // back as an exception rather than a null.
                if (Directory.Exists(path))
                {
                    var item = NativeMethods.SHCreateItemFromParsingName(path, IntPtr.Zero, typeof(IShellItem).GUID) as IShellItem;
                    if (item != null)
                        fileOpenDialog.SetFolder(item);
                }

                // Show keeps its raw HRESULT. 0 (S_OK) means the user confirmed; any other value,
                // such as a cancellation, leaves the result as Cancel.
                if (fileOpenDialog.Show(owner != null ? owner.Handle : IntPtr.Zero) == 0)
                {
                    IShellItem item = fileOpenDialog.GetResult();

                    // item.GetDisplayName can fail with COMException if a non-FileSystem is return : 1 instead 0
                    string folderPath = string.Empty;
                    try
                    {
                        if (IsFileSystemItem(item))
                        {
                            folderPath = item.GetDisplayName(DisplayNameType.FileSysPath);
                        }
                    }
                    catch (COMException)
                    {
                        // Ignore
                    }
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        result = DialogResult.OK;
                        path = folderPath;
                    }
                }
                return result;
            }

            /// <summary>See if the the result of the dialog is a file system item. We need to check also for attribute item.GetDisplayName() fails in non-FSI</summary>
            private static bool IsFileSystemItem(IShellItem item)
            {
                return (item.GetAttributes(ShellItemAttributes.FileSystem) == ShellItemAttributes.FileSystem);
            }

            /// <summary>
            /// These IID constants feed the Guid attributes on the interop interfaces below.
            /// </summary>
            private struct ComGuids
            {
                public const string IID_IShellItem = "43826D1E-E718-42EE-BC55-A1E261C37BFE";
                public const string IID_IFileDialog = "42F85136-DB7E-439C-85F1-E4075D135FC8";
                public const string CLSID_FileOpenDialog = "DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7";
            }

            /// <summary>Enums are int but this one is uint !</summary>
            private enum DisplayNameType : uint
            {
                /// <summary>
                /// Passed to GetDisplayName to ask for a file system path.
                /// </summary>
                FileSysPath = 0x80058000
            }

            [Flags]
            private enum FileOpenDialogOptions
            {
                PickFolders = 0x20, // Folder picker.
                ForceFileSystem = 0x40, // Insist on file system items.
                PathMustExist = 0x800, // Path and file must exist before proceeding
            }

            /// <summary>
            /// With InterfaceIsIUnknown, each declaration maps to the next vtable slot in order.
            /// The placeholder declarations keep Show, SetOptions, SetFolder, SetTitle and
            /// GetResult at their correct positions, so the order must not change.
            /// </summary>
            [Guid(ComGuids.IID_IFileDialog)]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            private interface IFileDialog
            {
                [MethodImpl(MethodImplOptions.PreserveSig)]
                int Show([In] IntPtr parent);
                void SetFileTypesDontUseJustPlaceholder();
                void SetFileTypeIndexDontUseJustPlaceholder();
                void GetFileTypeIndexDontUseJustPlaceholder();
                void AdviseDontUseJustPlaceholder();
                void UnadviseDontUseJustPlaceholder();
                void SetOptions([In] FileOpenDialogOptions fos);
                FileOpenDialogOptions GetOptions();
                void SetDefaultFolder([In] IShellItem defaultFolder);
                void SetFolder([In] IShellItem folder);
                void GetFolderDontUseJustPlaceholder();
                void GetCurrentSelectionDontUseJustPlaceholder();
                void SetFileName([In] string name);
                string GetFileName();
                void SetTitle([In] string title);
                void SetOkButtonLabel([In] string label);
                void SetFileNameLabel([In] string label);
                IShellItem GetResult();

                void AddPlaceDontUseJustPlaceholder();
                void SetDefaultExtensionDontUseJustPlaceholder();
                void Close(int hr);
                void SetClientGuidDontUseJustPlaceholder();
                void ClearClientDataDontUseJustPlaceholder();
                void SetFilterDontUseJustPlaceholder();
            }

            /// <summary>
            /// The same slot-order rule applies here. GetDisplayName returns a wide string, which
            /// the marshaler converts to a managed string.
            /// </summary>
            [Guid(ComGuids.IID_IShellItem)]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            private interface IShellItem
            {
                void BindToHandlerDontUseJustPlaceholder();
                IShellItem GetParent();

                [return: MarshalAs(UnmanagedType.LPWStr)]
                string GetDisplayName([In] DisplayNameType sigdn);

                /// <summary>
                /// Returns those bits of the mask that are set for this item.
                /// </summary>
                ShellItemAttributes GetAttributes([In] ShellItemAttributes mask);

                void CompareDontUseJustPlaceholder();
            }

            private static class NativeMethods
            {
                /// <summary>
                /// riid is marshaled as a pointer to the Guid, so the shell returns an object for
                /// that interface, which the caller then checks with 'as'.
                /// </summary>
                [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
                [return: MarshalAs(UnmanagedType.Interface)]
                internal static extern object SHCreateItemFromParsingName(
                    [In] [MarshalAs(UnmanagedType.LPWStr)] string name,
                    // The following parameter is not used - binding context.
                    [In] IntPtr bindContext,
                    [In] [MarshalAs(UnmanagedType.LPStruct)] Guid riid);
            }
            [Flags]
            private enum ShellItemAttributes : uint
            {
                /// <summary>
                /// Only the FileSystem bit is declared; IsFileSystemItem passes it as the mask and
                /// compares the result against it.
                /// </summary>
                FileSystem = 0x40000000,
            }
        }
    }
}
