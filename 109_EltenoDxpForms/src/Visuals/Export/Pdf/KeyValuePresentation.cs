/*
 * Holds an integer key, a display string and an optional tag object. ToString returns the string,
 * so list controls show it. Key and Value come from a private KeyValuePair.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class KeyValuePresentation
    {
        readonly object tag;
        KeyValuePair<int, string> pair;

        public KeyValuePresentation(int key, string value)
        {
            pair = new KeyValuePair<int, string>(key, value);
        }

        /// <summary>
        /// Leaves the tag null when the two-argument constructor is used.
        /// </summary>
        public KeyValuePresentation(int key, string value, object tag)
            : this(key, value)
        {
            this.tag = tag;
        }

        public int Key
        {
            get { return pair.Key; }
        }

        public string Value
        {
            get { return pair.Value; }
        }

        public object Tag
        {
            get { return tag; }
        }

        public override string ToString()
        {
            return pair.Value;
        }
    }
}
