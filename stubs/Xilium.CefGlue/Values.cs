// A stand-in for the value and message classes of Xilium.CefGlue (process messages, list and
// dictionary values, command lines, drag data), written from their callers in the Elteno.Dxp.Cef
// parts. Disposing a wrapper releases nothing, as in CefGlue where it only drops a reference.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
    /// <summary>
    /// This list holds only strings; CEF's list also stores booleans, numbers, binaries,
    /// dictionaries and nested lists.
    /// </summary>
    public sealed class CefListValue : IDisposable
    {
        private readonly List<object> values = new List<object>();

        public string GetString(int index)
        {
            lock (values)
            {
                return index < values.Count ? values[index] as string : null;
            }
        }

        public bool SetString(int index, string value)
        {
            lock (values)
            {
                while (values.Count <= index)
                    values.Add(null);
                values[index] = value;
                return true;
            }
        }

        public void Dispose()
        {
        }

        internal CefListValue Copy()
        {
            var copy = new CefListValue();
            lock (values)
                copy.values.AddRange(values);
            return copy;
        }
    }

    /// <summary>
    /// This dictionary holds no keys and has no accessors, only Dispose, whereas CEF's dictionary
    /// stores typed values by key.
    /// </summary>
    public sealed class CefDictionaryValue : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>A named message with a list of arguments, sent between the browser and the renderer.</summary>
    public sealed class CefProcessMessage : IDisposable
    {
        private readonly CefListValue arguments;

        private CefProcessMessage(string name, CefListValue arguments)
        {
            Name = name;
            this.arguments = arguments;
        }

        public string Name { get; }

        public CefListValue Arguments => arguments;

        public static CefProcessMessage Create(string name)
        {
            return new CefProcessMessage(name, new CefListValue());
        }

        public CefProcessMessage Copy()
        {
            return new CefProcessMessage(Name, arguments.Copy());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Switches of a process command line, in the order appended.</summary>
    public sealed class CefCommandLine
    {
        private readonly List<KeyValuePair<string, string>> switches = new List<KeyValuePair<string, string>>();

        public static CefCommandLine CreateCommandLine()
        {
            return new CefCommandLine();
        }

        public void AppendSwitch(string name)
        {
            switches.Add(new KeyValuePair<string, string>(Normalize(name), null));
        }

        public void AppendSwitch(string name, string value)
        {
            switches.Add(new KeyValuePair<string, string>(Normalize(name), value));
        }

        /// <summary>
        /// Only the switches are joined here; CEF's command-line string also starts with the
        /// program path and includes any plain arguments.
        /// </summary>
        public override string ToString()
        {
            return string.Join(" ", switches.Select(s => s.Value == null ? "--" + s.Key : "--" + s.Key + "=" + s.Value));
        }

        // CEF keeps switch names without their leading dashes.
        private static string Normalize(string name)
        {
            return (name ?? string.Empty).TrimStart('-');
        }
    }

    public sealed class CefDragData : IDisposable
    {
        public bool IsFile { get; private set; }
        public bool IsFragment { get; private set; }
        public bool IsLink { get; private set; }
        public string FileName { get; private set; }
        public string FragmentText { get; private set; }

        public static CefDragData Create()
        {
            return new CefDragData();
        }

        public CefDragData Clone()
        {
            return (CefDragData)MemberwiseClone();
        }

        public void SetFragmentText(string text)
        {
            FragmentText = text;
            IsFragment = text != null;
        }

        public void Dispose()
        {
        }
    }

    public abstract class CefAuthCallback
    {
        public abstract void Continue(string username, string password);

        public abstract void Cancel();
    }

    public abstract class CefBeforeDownloadCallback
    {
        public abstract void Continue(string downloadPath, bool showDialog);
    }

    public abstract class CefPdfPrintCallback
    {
        protected abstract void OnPdfPrintFinished(string path, bool ok);

        internal void Finished(string path, bool ok)
        {
            OnPdfPrintFinished(path, ok);
        }
    }
}
