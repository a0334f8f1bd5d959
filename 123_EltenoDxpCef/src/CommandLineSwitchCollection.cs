using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Command-line switches for the browser process, in the order added. A switch added again
    /// replaces its earlier value.
    /// </summary>
    internal sealed class CommandLineSwitchCollection : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> switches = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Adds a switch with no value, appended as a bare flag.
        /// </summary>
        public void Add(string name)
        {
            Add(name, null);
        }

        public void Add(string name, string value)
        {
            lock (switches)
            {
                var index = switches.FindIndex(s => s.Key == name);
                var entry = new KeyValuePair<string, string>(name, value);
                if (index >= 0)
                    switches[index] = entry;
                else
                    switches.Add(entry);
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            lock (switches)
                return switches.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The switches as a command line, for example "--disable-gpu --force-device-scale-factor=1".
        /// </summary>
        public override string ToString()
        {
            return string.Join(" ", this.Select(s => string.IsNullOrEmpty(s.Value) ? s.Key : s.Key + "=" + s.Value));
        }
    }
}
