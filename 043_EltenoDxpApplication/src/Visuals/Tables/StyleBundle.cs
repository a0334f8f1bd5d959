using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// A wrapper for the JsonBundle structure holding style rules.
	/// </summary>
	/// <remarks>
	/// Methods in this class rely on the structure of the internal bundle, so you should
	/// not try to work with the internal styles directly.
	/// </remarks>	
	[DoNotUseOutsideAssembly]
	internal sealed class StyleBundle
	{
		private readonly List<JsonBundle> rules;

		/// <summary>
		/// Creates a new style bundle using the given json bundle.
		/// </summary>
		/// <param name="styleBundle">Must contain a key rules and the structure of this must hold:
		/// List(Bundle) with members ("containmentNode", containmentString) and optionally ("box", boxBundle)
		/// where boxListBundle consists of styles for containmentString.</param>
		public StyleBundle(JsonBundle styleBundle)
		{
			// A null bundle gives an empty rule list instead of failing, so the not-null check
			// after it can never throw.
			if (styleBundle == null)
			{
				rules = new List<JsonBundle>();
				return;
			}
			Robustness.ValidateArgumentNotNull("styleBundle", styleBundle);
			ValidateBundle(styleBundle);
			rules = styleBundle.GetBundles("rules").ToList();
		}

		/// <summary>
		/// Creates a new empty style bundle.
		/// </summary>
		public StyleBundle()
		{
			rules = new List<JsonBundle>();
		}

		/// <summary>
		/// Creates a new style bundle using a json formatted string.
		/// </summary>
		/// <param name="jsonBundle">Must be in json format and be possible to parse into a JsonBundle. The structure of this must hold:
		/// List(Bundle) with members ("containmentNode", containmentString) and optionally ("box", boxBundle)
		/// where boxListBundle consists of styles for containmentString.</param>
		public StyleBundle(string jsonBundle)
		{
			// A null or empty string also gives an empty bundle; other text must parse and contain
			// a "rules" key.
			if (string.IsNullOrEmpty(jsonBundle))
			{
				rules = new List<JsonBundle>();
				return;
			}
			JsonBundle bundle = JsonBundle.Deserialize(jsonBundle);
			ValidateBundle(bundle);
			rules = bundle.GetBundles("rules").ToList();
		}

		/// <summary>
		/// returns the internal bundle.
		/// </summary>
		public JsonBundle Bundle
		{
			get
			{
				// An empty rule list gives null, not a bundle with an empty list, and ToJson then
				// returns an empty string.
				if (rules.Count == 0)
				{
					return null;
				}
				return new JsonBundle {{"rules", rules}};
			}
		}

		/// <summary>
		/// Returns the internal bundle, serialized as a json formatted string.
		/// </summary>
		public string ToJson()
		{
			JsonBundle bundle = Bundle;
			return bundle == null ? string.Empty : bundle.ToJson();
		}

		private static void ValidateBundle(JsonBundle styleBundle)
		{
			if (!styleBundle.ContainsKey("rules"))
			{
				throw new ArgumentException("Bundle must contain key 'rules'.", "styleBundle");
			}
		}

		/// <summary>
		/// Returns true if the input bundle has a style for the given containment node
		/// </summary>
		/// <param name="containmentNodeName">The name of the node, i.e. 'frozen-table table-row'.</param>
		public bool HasRules(string containmentNodeName)
		{
			return GetBundle(containmentNodeName) != null;
		}

		/// <summary>
		/// Modifies, if it exists, the style-property for the specified containment node, otherwise adds a new style list with given value.
		/// If the value is equal to the default style, the property will be removed.
		/// </summary>
		/// <param name="containmentNodeName">The name of the node, i.e. 'frozen-table table-row'.</param>
		/// <param name="propertyName">The name of the property to update. i.e. 'color'.</param>
		/// <param name="propertyValue">The value to set. i.e. 'green'.</param>
		/// <param name="defaultStyle">The default style dictionary. If null, this method never removes the property.</param>
		public void UpdateProperty(string containmentNodeName, string propertyName, string propertyValue, IReadOnlyDictionary<string, string> defaultStyle)
		{
			// Setting a property to its default value removes it, so only real overrides are
			// stored.
			if (defaultStyle != null && HasDefaultValue(propertyName, propertyValue, defaultStyle))
			{
				RemoveProperty(containmentNodeName, propertyName);
			}
			else
			{
				JsonBundle bundle = GetBundle(containmentNodeName);
				if (bundle != null)
				{
					// An existing rule is assumed to have a "box" bundle.
					JsonBundle boxBundle = bundle.GetBundle("box");
					boxBundle[propertyName] = propertyValue;
				}
				else
				{
					var newBundle = new JsonBundle();
					newBundle["containmentNode"] = containmentNodeName;
					var box = new JsonBundle();
					box[propertyName] = propertyValue;
					newBundle["box"] = box;
					rules.Add(newBundle);
				}
			}
		}

		/// <summary>
		/// Removes, if it exists, the specified containment node property from the specified containment node.
		/// </summary>
		/// <param name="containmentNodeName">The name of the node, i.e. 'frozen-table table-row'.</param>
		/// <param name="propertyName">The name of the property to remove. i.e. 'color'.</param>
		public void RemoveProperty(string containmentNodeName, string propertyName)
		{
			JsonBundle bundle = GetBundle(containmentNodeName);
			if (bundle != null)
			{
				JsonBundle propBundle = bundle.GetBundle("box");
				propBundle.Remove(propertyName);

				// A rule left with no properties is removed entirely.
				if (propBundle.IsEmpty)
				{
					rules.Remove(bundle);
				}
			}
		}

		/// <summary>
		/// Removes the given containment node from the style bundle.
		/// </summary>
		public void RemoveContainmentNode(string containmentNodeName)
		{
			JsonBundle bundle = GetBundle(containmentNodeName);
			if (bundle != null)
			{
				rules.Remove(bundle);
			}
		}

		/// <summary>
		/// Returns a list of all properties on the specified containment node or null if none exists.
		/// </summary>
		/// <param name="containmentNodeName">The name of the node, i.e. 'frozen-table table-row'.</param>
		public JsonBundle GetBoxProperties(string containmentNodeName)
		{
			JsonBundle boxBundle = null;
			JsonBundle bundle = GetBundle(containmentNodeName);
			if (bundle != null)
			{
				boxBundle = bundle.GetBundle("box");
			}
			return boxBundle;
		}

		/// <summary>
		/// Removes the json entries regarding the given properties on all containment nodes. Returns true if anything has been removed.
		/// </summary>
		/// <param name="propertyNames">The names of the properties to remove i.e. 'color, font-style'</param>
		/// <returns>True if anything has been removed.</returns>
		public bool RemoveProperties(IEnumerable<string> propertyNames)
		{
			// Empty rules are collected and removed after the loop, because removing from the list
			// while enumerating it would throw.
			var containers = new List<JsonBundle>();
			bool modified = false;
			foreach (JsonBundle bundle in this.rules)
			{
				JsonBundle propBundle = bundle.GetBundle("box");
				foreach (string propertyName in propertyNames)
				{
					if (propBundle.ContainsKey(propertyName))
					{
						propBundle.Remove(propertyName);
						modified = true;
					}
				}

				if (propBundle.IsEmpty)
				{
					containers.Add(bundle);
				}
			}

			foreach (JsonBundle bundle in containers)
			{
				this.rules.Remove(bundle);
			}
			return modified;
		}

		private JsonBundle GetBundle(string containmentNodeName)
		{
			// Finds the first rule whose containment node matches by ordinal comparison; rules
			// without a containmentNode never match.
			return rules.Find(x => x.GetString("containmentNode", null).EqualsOrdinal(containmentNodeName));
		}

		private static bool HasDefaultValue(string propertyName, string propertyValue, IReadOnlyDictionary<string, string> defaultStyle)
		{
			string defaultValue;
			return defaultStyle.TryGetValue(propertyName, out defaultValue) && defaultValue == propertyValue;
		}
	}
}
