using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Json
{
    /// <summary>
    /// Base class for Json types.
    /// </summary>
    /// <typeparam name="T">The type of element this class can serialize/deserialze.</typeparam>
    internal abstract class JsonBase<T>
    {
        /// <summary>
        /// Parses the JSON text into a new T through the shared JsonSerializer.
        /// </summary>
        public static T Deserialize(string str)
        {
            return JsonSerializer.Deserialize<T>(str);
        }
        public string ToJson()
        {
            // Serializes the runtime object, so subclasses emit their own fields.
            return JsonSerializer.Serialize(this);
        }

        public override string ToString()
        {
            return ToJson();
        }


    }
}
