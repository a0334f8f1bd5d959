using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Json
{
	/// <summary>
	/// Reads and writes objects as JSON text through Newtonsoft.Json, with its default settings
	/// (public properties and fields by name; constructors marked <c>JsonConstructor</c> are used)
	/// and the converters registered with <see cref="RegisterConverter"/>.
	/// </summary>
	public static class JsonSerializer
	{
		private static readonly object SyncRoot = new object();

		private static readonly List<Newtonsoft.Json.JsonConverter> Converters = new List<Newtonsoft.Json.JsonConverter>();

		/// <summary>
		/// Registers <paramref name="converter"/> for every later read and write, for the types it converts.
		/// </summary>
		public static void RegisterConverter(Newtonsoft.Json.JsonConverter converter)
		{
			lock (SyncRoot)
			{
				Converters.Add(converter);
			}
		}

		private static Newtonsoft.Json.JsonSerializerSettings CreateSettings()
		{
			lock (SyncRoot)
			{
				return new Newtonsoft.Json.JsonSerializerSettings { Converters = new List<Newtonsoft.Json.JsonConverter>(Converters) };
			}
		}

		/// <summary>
		/// Writes <paramref name="value"/> as JSON text.
		/// </summary>
		public static string Serialize(object value)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(value, CreateSettings());
		}

		/// <summary>
		/// Writes <paramref name="value"/> as JSON text to <paramref name="writer"/>, which is left open.
		/// </summary>
		public static void Serialize(TextWriter writer, object value)
		{
			Newtonsoft.Json.JsonSerializer.CreateDefault(CreateSettings()).Serialize(writer, value);
		}

		/// <summary>
		/// Reads an object of type <typeparamref name="T"/> from JSON text.
		/// </summary>
		public static T Deserialize<T>(string json)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, CreateSettings());
		}

		/// <summary>
		/// Reads an object of type <typeparamref name="T"/> from the JSON text that <paramref name="reader"/> gives.
		/// </summary>
		public static T Deserialize<T>(TextReader reader)
		{
			using (var jsonReader = new Newtonsoft.Json.JsonTextReader(reader) { CloseInput = false })
			{
				return Newtonsoft.Json.JsonSerializer.CreateDefault(CreateSettings()).Deserialize<T>(jsonReader);
			}
		}
	}
}
