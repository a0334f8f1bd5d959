/*
 * Stores a tag's attributes or CSS properties as name/value pairs and enumerates them for
 * rendering.
 */
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.HtmlControls
{
    internal class HtmlTagAttributeCollection : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> attributes;

        internal HtmlTagAttributeCollection()
        {
            this.attributes = new Dictionary<string, string>();
        }

        internal int Count
        {
            get
            {
                return this.attributes.Count;
            }
        }
        /// <summary>
        /// A missing key reads as an empty string rather than throwing, so absent and empty values
        /// look alike. Setting a value replaces any existing one for the key.
        /// </summary>
        internal string this[string key]
        {
            get
            {
                if (!this.attributes.ContainsKey(key))
                {
                    return string.Empty;
                }
                return this.attributes[key];
            }
            set
            {
                this.attributes[key] = value;
            }
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return attributes.GetEnumerator();
        }

    }
}
