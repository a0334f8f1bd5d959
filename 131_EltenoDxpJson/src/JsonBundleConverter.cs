/*
 * Converts between JavaScriptSerializer's dictionary form and JsonBundle. On read, nested
 * dictionaries become nested bundles, and lists of dictionaries become bundle arrays, recursively.
 * On write, the bundle's InternalGetData result is handed back to the serializer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Json
{
	[FriendVisible(true)]
	internal sealed class JsonBundleConverter : JavaScriptConverter
	{
		public override IEnumerable<System.Type> SupportedTypes => new[] { typeof(JsonBundle) };

		public override object Deserialize(IDictionary<string, object> dictionary, System.Type type, JavaScriptSerializer serializer)
		{
			return CreateJsonBundle(dictionary);
		}

		public override IDictionary<string, object> Serialize(object value, JavaScriptSerializer serializer)
		{
			return ((JsonBundle)value).InternalGetData();
		}

		private static JsonBundle CreateJsonBundle(IEnumerable<KeyValuePair<string, object>> dictionary)
		{
			var bundle = new JsonBundle();
			foreach (var entry in dictionary)
			{
				var name = entry.Key;
				var arg = entry.Value;
				// Nested objects arrive as IDictionary<string, object>. TryConvertToJsonBundle
				// turns them into child bundles by recursing back into CreateJsonBundle.
				if (TryConvertToJsonBundle(arg, out JsonBundle child))
				{
					bundle[name] = child;
				}
				else if (arg is IList list)
				{
					// A list becomes a JsonBundle array only if every item is a dictionary. One
					// other item, as in [ {...}, 5 ], stops the scan and the raw list is stored.
					// An empty list yields an empty array.
					bool isConvertable = true;
					var children = new List<JsonBundle>();
					foreach (var item in list)
					{
						if (TryConvertToJsonBundle(item, out child))
						{
							children.Add(child);
						}
						else
						{
							isConvertable = false;
							break;
						}
					}
					if (isConvertable)
					{
						bundle[name] = children.ToArray();
					}
					else
					{
						bundle[name] = arg;
					}
				}
				else
				{
					bundle[name] = arg;
				}
			}
			return bundle;
		}

		private static bool TryConvertToJsonBundle(object value, out JsonBundle jsonBundle)
		{
			if (value is IDictionary<string, object> child)
			{
				jsonBundle = CreateJsonBundle(child);
				return true;
			}
			else
			{
				// The out value is null whenever false is returned, so callers must check the
				// result first.
				jsonBundle = null;
				return false;
			}
		}
	}
}
