using System.Collections.Generic;

namespace Elteno.Dxp.Web.Export.Tools {
    /// <summary>
    /// Defined in this format: http://wwwimages.adobe.com/www.adobe.com/content/dam/Adobe/en/devnet/acrobat/pdfs/pdf_reference_1-7.pdf
    /// Section A.1
    /// </summary>
    internal class PdfDictionary {
        private readonly Dictionary<string, object> dict;

        /// <summary>
        /// Constructor that takes a dictionary
        /// </summary>
        /// <param name="dict">The dictionary</param>
        public PdfDictionary(Dictionary<string, object> dict) {
            // The dictionary is held by reference, not copied; later changes to it are visible
            // here.
            this.dict = dict;
        }

        /// <summary>
        /// The dictionary size
        /// </summary>
        public int Size => dict.Count;

		/// <summary>
		/// Gets the object by the key
		/// </summary>
		/// <param name="key">The key in the dictionary</param>
		/// <returns>The value related to the key, otherwise null</returns>
        public object this[string key] => dict.TryGetValue(key, out var obj) ? obj : null;

        /// <summary>
        /// Get the dictionaries value.
        /// </summary>
        /// <returns>false if the property is not present in the dictionary or if
        /// the value is not typeof.</returns>
        public bool TryGetValue<T>(string key, out T o) {
            // A missing key yields null, which never matches T, so absent and wrongly typed values
            // both return false.
            if (this[key] is T value) {
                o = value;
                return true;
            }
            o = default;
            return false;
        }
    }
}
