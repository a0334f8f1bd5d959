/*
 * Queries the Windows clipboard directly through user32 functions instead of through the managed
 * Clipboard class. ContainsData resolves a named format to its registered id and caches the id in
 * a static dictionary, so each name is registered only once. The other availability checks use the
 * standard format ids listed in the nested enum. GetClipboardFormats opens the clipboard for the
 * given form, lists the formats currently on it with their names, and closes the clipboard again
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data
{
    internal static class NativeClipboard
    {
        public static bool ContainsData(string format)
        {
            // A missing entry leaves formatCode at 0, which the code treats as "not yet cached";
            // registered ids are never 0.
            formats.TryGetValue(format, out var formatCode);

            if (formatCode == 0)
            {
                formatCode = NativeMethods.RegisterClipboardFormat(format);
                if (formatCode == 0)
                {
                    return true;
                }

                formats.Add(format, formatCode);
            }

            return NativeMethods.IsClipboardFormatAvailable(formatCode);
        }

        public static bool ContainsFileDropList()
        {
            // Checks for a file drop list by the standard Windows file-list format id.
            return NativeMethods.IsClipboardFormatAvailable((uint)StandardFormats.CF_HDROP);
        }

        public static bool ContainsText()
        {
            // Text counts as present if any one of the Unicode, ANSI or OEM text formats is
            // available.
            return
                NativeMethods.IsClipboardFormatAvailable((uint)StandardFormats.CF_UNICODETEXT) ||
                NativeMethods.IsClipboardFormatAvailable((uint)StandardFormats.CF_TEXT) ||
                NativeMethods.IsClipboardFormatAvailable((uint)StandardFormats.CF_OEMTEXT);
        }

        public static IEnumerable<Tuple<string, uint>> GetClipboardFormats(Form form)
        {
            var result = new List<Tuple<string, uint>>();

            // If the clipboard cannot be opened, for example because another window holds it, an
            // empty list is returned.
            if (NativeMethods.OpenClipboard(form.Handle))
            {
                try
                {
                    var i = 0;

                    var format = 0u;
                    // Enumeration begins at 0 and passes back each returned format until Windows
                    // returns 0, which marks the end of the list.
                    while ((format = NativeMethods.EnumClipboardFormats(format)) != 0)
                    {
                        var buffer = new StringBuilder(1025);
                        // Registered formats have a name that Windows returns here. Standard
                        // formats return 0, so their name comes from the enum, or "Unknown" when
                        // the id is not listed there.
                        if (NativeMethods.GetClipboardFormatName(format, buffer, 1024) > 0)
                        {
                            result.Add(new Tuple<string, uint>(buffer.ToString(), format));
                        }
                        else
                        {
                            var standardFormatName = System.Enum.GetName(typeof(StandardFormats), format) ?? "Unknown";
                            result.Add(new Tuple<string, uint>(standardFormatName, format));
                        }

                        // Caps the result at 102 entries: the counter is checked before it is
                        // incremented, so the method returns once the entry added while i was 101
                        // is in the list.
                        if (i++ > 100)
                        {
                            return result;
                        }
                    }
                }
                finally
                {
                    // Always closes the clipboard, including after the early return, because an
                    // open clipboard blocks other applications.
                    NativeMethods.CloseClipboard();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps format names to the ids returned by RegisterClipboardFormat.
        /// </summary>
        private static readonly Dictionary<string, uint> formats = new Dictionary<string, uint>();

        private static class NativeMethods
        {
            [DllImport("user32.dll", EntryPoint = "CloseClipboard", SetLastError = true)]
            public static extern bool CloseClipboard();

            [DllImport("user32.dll", EntryPoint = "EnumClipboardFormats", SetLastError = true)]
            public static extern uint EnumClipboardFormats(uint format);

            [DllImport("user32.dll", EntryPoint = "GetClipboardFormatName", CharSet = CharSet.Unicode)]
            public static extern int GetClipboardFormatName(uint format, [Out] StringBuilder lpszFormatName, int cchMaxCount);

            [DllImport("user32.dll", EntryPoint = "IsClipboardFormatAvailable")]
            public static extern bool IsClipboardFormatAvailable(uint format);

            [DllImport("user32.dll", EntryPoint = "OpenClipboard", SetLastError = true)]
            public static extern bool OpenClipboard(IntPtr windowHandle);

            [DllImport("user32.dll", EntryPoint = "RegisterClipboardFormat", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern uint RegisterClipboardFormat(string lpszFormat);
        }

        /// <summary>
        /// Standard Windows clipboard format ids. They are used to query formats by id and to name
        /// unregistered formats in GetClipboardFormats.
        /// </summary>
        private enum StandardFormats : uint
        {
            CF_TEXT = 1,
            CF_BITMAP = 2,
            CF_METAFILEPICT = 3,
            CF_SYLK = 4,
            CF_DIF = 5,
            CF_TIFF = 6,
            CF_OEMTEXT = 7,
            CF_DIB = 8,
            CF_PALETTE = 9,
            CF_PENDATA = 10,
            CF_RIFF = 11,
            CF_WAVE = 12,
            CF_UNICODETEXT = 13,
            CF_ENHMETAFILE = 14,
            CF_HDROP = 15,
            CF_LOCALE = 16,
            CF_DIBV5 = 17,
            CF_OWNERDISPLAY = 0x0080,
            CF_DSPTEXT = 0x0081,
            CF_DSPBITMAP = 0x0082,
            CF_DSPMETAFILEPICT = 0x0083,
            CF_DSPENHMETAFILE = 0x008E,
            CF_PRIVATEFIRST = 0x0200,
            CF_PRIVATELAST = 0x02FF,
            CF_GDIOBJFIRST = 0x0300,
            CF_GDIOBJLAST = 0x03FF,
        }
    }
}
