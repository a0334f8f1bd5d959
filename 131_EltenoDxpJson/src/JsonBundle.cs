using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;

namespace Elteno.Dxp.Json
{
	/// <summary>
	/// A JSON object held as named values: strings, numbers, booleans, nested bundles, arrays of
	/// bundles and plain lists. Read from and written to JSON text through
	/// <see cref="JsonBundleConverter"/>.
	/// </summary>
	public sealed class JsonBundle : IEnumerable<KeyValuePair<string, object>>
	{
		private readonly Dictionary<string, object> data = new Dictionary<string, object>();

		/// <summary>
		/// Gets or sets the value of the given name; reading a missing name gives null.
		/// </summary>
		public object this[string name]
		{
			get { return GetObject(name); }
			set { data[name] = value; }
		}

		/// <summary>
		/// A new bundle with the named values of all given bundles, in order; a name found in a
		/// later bundle takes that bundle's value. Null bundles are skipped.
		/// </summary>
		public static JsonBundle Combine(params JsonBundle[] bundles)
		{
			var result = new JsonBundle();
			foreach (var bundle in bundles ?? new JsonBundle[0])
			{
				if (bundle == null)
				{
					continue;
				}
				foreach (var pair in bundle.data)
				{
					result.data[pair.Key] = pair.Value;
				}
			}
			return result;
		}

		/// <summary>
		/// Reads a bundle from its JSON text.
		/// </summary>
		public static JsonBundle Deserialize(string json)
		{
			return CreateSerializer().Deserialize<JsonBundle>(json);
		}

		/// <summary>
		/// Reads a bundle from the JSON text that <paramref name="reader"/> gives to its end.
		/// </summary>
		public static JsonBundle Deserialize(System.IO.TextReader reader)
		{
			return Deserialize(reader.ReadToEnd());
		}

		/// <summary>
		/// Reads a bundle from its JSON text; false, with a null bundle, where the text is no JSON object.
		/// </summary>
		public static bool TryDeserialize(string json, out JsonBundle bundle)
		{
			bundle = null;
			if (string.IsNullOrEmpty(json))
			{
				return false;
			}
			try
			{
				bundle = Deserialize(json);
			}
			catch (ArgumentException)
			{
			}
			catch (InvalidOperationException)
			{
			}
			return bundle != null;
		}

		/// <summary>
		/// Writes this bundle as JSON text.
		/// </summary>
		public string ToJson()
		{
			return CreateSerializer().Serialize(this);
		}

		/// <summary>
		/// Writes this bundle as JSON text to <paramref name="writer"/>.
		/// </summary>
		public void ToJson(System.IO.TextWriter writer)
		{
			writer.Write(ToJson());
		}

		/// <summary>
		/// Adds a named value, the name not being there yet, and gives this bundle back for the next.
		/// </summary>
		public JsonBundle Add(string name, object value)
		{
			data.Add(name, value);
			return this;
		}

		/// <summary>
		/// Whether the bundle holds no value.
		/// </summary>
		public bool IsEmpty => data.Count == 0;

		/// <summary>
		/// Whether a value of the given name is held.
		/// </summary>
		public bool ContainsKey(string name)
		{
			return data.ContainsKey(name);
		}

		/// <summary>
		/// Whether a value is held for every one of the given names.
		/// </summary>
		public bool ContainsKeys(IEnumerable<string> names)
		{
			return names.All(data.ContainsKey);
		}

		/// <summary>
		/// Removes the value of the given name.
		/// </summary>
		public bool Remove(string name)
		{
			return data.Remove(name);
		}

		/// <summary>
		/// The names of the values held.
		/// </summary>
		public IEnumerable<string> GetKeys()
		{
			return data.Keys.ToArray();
		}

		/// <summary>
		/// The value of the given name as held, or null.
		/// </summary>
		public object GetObject(string name)
		{
			return data.TryGetValue(name, out object value) ? value : null;
		}

		/// <summary>
		/// The string value of the given name, or null.
		/// </summary>
		public string GetString(string name)
		{
			object value = GetObject(name);
			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The string value of the given name, or the default where it is missing.
		/// </summary>
		public string GetString(string name, string defaultValue)
		{
			return GetString(name) ?? defaultValue;
		}

		/// <summary>
		/// The integer value of the given name; throws where it is missing.
		/// </summary>
		public int GetInt(string name)
		{
			return Convert.ToInt32(GetRequired(name), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The integer value of the given name, or the default where it is missing.
		/// </summary>
		public int GetInt(string name, int defaultValue)
		{
			return TryGet(name, out int value) ? value : defaultValue;
		}

		/// <summary>
		/// The long value of the given name; throws where it is missing.
		/// </summary>
		public long GetLong(string name)
		{
			return Convert.ToInt64(GetRequired(name), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The long value of the given name, or the default where it is missing.
		/// </summary>
		public long GetLong(string name, long defaultValue)
		{
			return TryGet(name, out long value) ? value : defaultValue;
		}

		/// <summary>
		/// The double value of the given name, or the default where it is missing.
		/// </summary>
		public double GetDouble(string name, double defaultValue)
		{
			return TryGet(name, out double value) ? value : defaultValue;
		}

		/// <summary>
		/// The double value of the given name; throws where it is missing.
		/// </summary>
		public double GetDouble(string name)
		{
			return Convert.ToDouble(GetRequired(name), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The differences between two bundles: for each name whose value differs (or is held by
		/// only one of them) a bundle with the "old" and "new" values; names whose values are both
		/// bundles are compared in turn and give their own differences.
		/// </summary>
		public static JsonBundle Compare(JsonBundle oldBundle, JsonBundle newBundle)
		{
			var result = new JsonBundle();
			foreach (var name in oldBundle.data.Keys.Union(newBundle.data.Keys))
			{
				var oldValue = oldBundle.GetObject(name);
				var newValue = newBundle.GetObject(name);
				if (oldValue is JsonBundle oldChild && newValue is JsonBundle newChild)
				{
					var childDiff = Compare(oldChild, newChild);
					if (!childDiff.IsEmpty)
					{
						result[name] = childDiff;
					}
				}
				else if (JsonSerializer.Serialize(oldValue) != JsonSerializer.Serialize(newValue))
				{
					result[name] = new JsonBundle { ["old"] = oldValue, ["new"] = newValue };
				}
			}

			return result;
		}

		/// <summary>
		/// The boolean value of the given name; throws where it is missing.
		/// </summary>
		public bool GetBool(string name)
		{
			return Convert.ToBoolean(GetRequired(name), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The boolean value of the given name, or the default where it is missing.
		/// </summary>
		public bool GetBool(string name, bool defaultValue)
		{
			return TryGet(name, out bool value) ? value : defaultValue;
		}

		/// <summary>
		/// The enum value of the given name, held as its name or its number, or the default.
		/// </summary>
		public T GetEnumValue<T>(string name, T defaultValue) where T : struct
		{
			object value = GetObject(name);
			if (value is string text)
			{
				return Enum.TryParse(text, true, out T parsed) ? parsed : defaultValue;
			}
			if (value != null && value.GetType().IsPrimitive)
			{
				return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			return defaultValue;
		}

		/// <summary>
		/// The nested bundle of the given name, or null.
		/// </summary>
		public JsonBundle GetBundle(string name)
		{
			return GetObject(name) as JsonBundle;
		}

		/// <summary>
		/// The array of bundles of the given name, or null.
		/// </summary>
		public JsonBundle[] GetBundles(string name)
		{
			object value = GetObject(name);
			if (value is JsonBundle[] bundles)
			{
				return bundles;
			}
			return value is IEnumerable<JsonBundle> sequence ? sequence.ToArray() : null;
		}

		/// <summary>
		/// The array of strings of the given name, or null; with <paramref name="convertItems"/>
		/// items that are no strings are written as text, else they are left out.
		/// </summary>
		public string[] GetStringArray(string name, bool convertItems = false)
		{
			if (!(GetObject(name) is IEnumerable items) || GetObject(name) is string)
			{
				return null;
			}
			var result = new List<string>();
			foreach (object item in items)
			{
				if (item is string text)
				{
					result.Add(text);
				}
				else if (convertItems)
				{
					result.Add(item == null ? null : Convert.ToString(item, CultureInfo.InvariantCulture));
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// The date and time of the given name: a number is read as milliseconds since
		/// 1970-01-01 UTC (as a JavaScript time stamp), a string as an invariant date text. Throws
		/// where it is missing or cannot be read.
		/// </summary>
		public DateTime GetDateTime(string name)
		{
			object held = GetObject(name);
			switch (held)
			{
				case DateTime dateTime:
					return dateTime;
				case string text:
					return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				case IConvertible number when !(held is bool):
					return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(number.ToDouble(CultureInfo.InvariantCulture));
				default:
					throw new KeyNotFoundException("The bundle holds no date and time named '" + name + "'.");
			}
		}

		/// <summary>
		/// The date and time of the given name (see <see cref="GetDateTime(string)"/>), or the
		/// default where it is missing.
		/// </summary>
		public DateTime GetDateTime(string name, DateTime defaultValue)
		{
			return GetObject(name) == null ? defaultValue : GetDateTime(name);
		}

		/// <summary>
		/// The point held as the numbers "x" and "y" of this bundle (0 where missing).
		/// </summary>
		public System.Drawing.PointF ToPointF()
		{
			return new System.Drawing.PointF((float)GetDouble("x", 0), (float)GetDouble("y", 0));
		}

		/// <summary>
		/// The items of the array of the given name as held, or null.
		/// </summary>
		public object[] GetObjects(string name)
		{
			return GetArray(name, item => item);
		}

		/// <summary>
		/// The array of integers of the given name, or null.
		/// </summary>
		public int[] GetIntegerArray(string name)
		{
			return GetArray(name, item => Convert.ToInt32(item, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// The array of booleans of the given name, or null.
		/// </summary>
		public bool[] GetBoolArray(string name)
		{
			return GetArray(name, item => Convert.ToBoolean(item, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// The array of the given name with each item converted, or null.
		/// </summary>
		public T[] GetArray<T>(string name, Func<object, T> convert)
		{
			if (!(GetObject(name) is IEnumerable items) || GetObject(name) is string)
			{
				return null;
			}
			return items.Cast<object>().Select(convert).ToArray();
		}

		/// <summary>
		/// The absolute URI of the given name; throws where it is missing.
		/// </summary>
		public Uri GetUri(string name)
		{
			return new Uri(GetString(name) ?? throw new KeyNotFoundException(name), UriKind.Absolute);
		}

		/// <summary>
		/// The absolute URI of the given name, or the default where it is missing or no URI.
		/// </summary>
		public Uri GetUri(string name, Uri defaultValue)
		{
			return Uri.TryCreate(GetString(name), UriKind.Absolute, out Uri uri) ? uri : defaultValue;
		}

		/// <summary>
		/// The GUID of the given name, held as a GUID or as its text.
		/// </summary>
		public bool TryGetGuid(string name, out Guid value)
		{
			object held = GetObject(name);
			if (held is Guid guid)
			{
				value = guid;
				return true;
			}
			return Guid.TryParse(held as string, out value);
		}

		/// <summary>
		/// The value of the given name converted to <typeparamref name="T"/>; false where it is
		/// missing or can't be converted.
		/// </summary>
		public bool TryGet<T>(string name, out T value)
		{
			value = default(T);
			object held = GetObject(name);
			if (held is T typed)
			{
				value = typed;
				return true;
			}
			if (held == null || !(held is IConvertible))
			{
				return false;
			}
			Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			try
			{
				value = (T)Convert.ChangeType(held, target, CultureInfo.InvariantCulture);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
			catch (InvalidCastException)
			{
				return false;
			}
			catch (OverflowException)
			{
				return false;
			}
		}

		/// <summary>
		/// The values as held, for the converter.
		/// </summary>
		internal IDictionary<string, object> InternalGetData()
		{
			return data;
		}

		/// <inheritdoc />
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return data.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private object GetRequired(string name)
		{
			return data.TryGetValue(name, out object value) ? value : throw new KeyNotFoundException(name);
		}

		private static JavaScriptSerializer CreateSerializer()
		{
			var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 1000 };
			serializer.RegisterConverters(new JavaScriptConverter[] { new JsonBundleConverter() });
			return serializer;
		}
	}
}
