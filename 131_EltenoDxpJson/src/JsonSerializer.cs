using System.IO;

namespace Elteno.Dxp.Json
{
	/// <summary>
	/// Reads and writes objects as JSON text through Newtonsoft.Json, with its default settings
	/// (public properties and fields by name; constructors marked <c>JsonConstructor</c> are used).
	/// </summary>
	public static class JsonSerializer
	{
		/// <summary>
		/// Writes <paramref name="value"/> as JSON text.
		/// </summary>
		public static string Serialize(object value)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(value);
		}

		/// <summary>
		/// Reads an object of type <typeparamref name="T"/> from JSON text.
		/// </summary>
		public static T Deserialize<T>(string json)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
		}

		/// <summary>
		/// Reads an object of type <typeparamref name="T"/> from the JSON text that <paramref name="reader"/> gives.
		/// </summary>
		public static T Deserialize<T>(TextReader reader)
		{
			using (var jsonReader = new Newtonsoft.Json.JsonTextReader(reader) { CloseInput = false })
			{
				return Newtonsoft.Json.JsonSerializer.CreateDefault().Deserialize<T>(jsonReader);
			}
		}
	}
}
