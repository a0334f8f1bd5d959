/*
 * Defines an obsolete categorical color scheme, an immutable multi-level category key, a small
 * factory for those keys and an empty base for chart layers. The scheme keeps colors in an
 * undoable dictionary keyed by CategoryKey, plus an undoable list that records the order in which
 * keys were first added. Public color access goes through a ColorMap built over the scheme after
 * both collections exist. When the scheme is deserialized from persistence, a legacy array of
 * key/color pairs is merged into the dictionary and the order list. CategoryKey supplies equality,
 * hashing, ordering, display formatting, binary and library XML serialization, and Base64
 * round-tripping for these keys.
 */
using Elteno.Dxp.Framework.Persistence;
namespace Elteno.Dxp.Application.Visuals
{
	[global::System.Serializable]
	[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
	[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(3, 0)]
	[global::System.Obsolete("Use Coloring instead.")]
	public sealed class CategoricalColorScheme : global::Elteno.Dxp.Application.Visuals.ColorScheme
	{
		/// <summary>
		/// Backing field of the read-only "Entries" property. Entries exposes it, and GetColor
		/// reads colors from it. GetCategoricalRowMapper treats a null value here as meaning no row
		/// mapper.
		/// </summary>
		private readonly global::Elteno.Dxp.Application.Visuals.CategoricalColorEntryCollection colorCollection;

		/// <summary>
		/// Category-to-color dictionary, registered as the private "ColorMap" property. Every add
		/// and clear in this class also updates keyOrder, so that each key here appears once in
		/// that list.
		/// </summary>
		private readonly global::Elteno.Dxp.Framework.DocumentModel.UndoableDictionary<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color> categoricalColors;

		/// <summary>
		/// Records keys in the order they were first added, since the dictionary does not keep an
		/// order. GetImplementation hands this list out as categoriesInInsertionOrder.
		/// </summary>
		private readonly global::Elteno.Dxp.Framework.DocumentModel.UndoableList<global::Elteno.Dxp.Application.Visuals.CategoryKey> keyOrder;

		/// <summary>
		/// SetColor and TryGetColor go through this object. It is built from the scheme itself, so
		/// both constructors create it only after the three properties are in place.
		/// </summary>
		private readonly global::Elteno.Dxp.Application.Visuals.ColorMap colorMap;

		/// <summary>
		/// The three properties must be registered before the ColorMap is built and before the
		/// event relays are set up. The deserialization constructor keeps the same order.
		/// </summary>
		internal CategoricalColorScheme(string title) : base(title)
		{
			base.CreateReadOnlyProperty<global::Elteno.Dxp.Application.Visuals.CategoricalColorEntryCollection>(global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.Entries, new global::Elteno.Dxp.Application.Visuals.CategoricalColorEntryCollection(), out colorCollection);
			base.CreateProperty<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color>(global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.ColorMap, out categoricalColors);
			base.CreateProperty<global::Elteno.Dxp.Application.Visuals.CategoryKey>(global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.KeyOrder, out keyOrder);
			colorMap = new global::Elteno.Dxp.Application.Visuals.ColorMap(this);
			InitEventRelays();
		}

		private void InitEventRelays()
		{
			// Both constructors call this last. It relays change events for the public ColorMap
			// property name. The events depend on the changed trigger of whatever IColorMap
			// service the node's context provides, and they are propagated in the affected views.
			base.CreateEventRelay(global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PropertyNames.ColorMap, new global::Elteno.Dxp.Framework.DocumentModel.StatelessDependencyDeclarer((global::Elteno.Dxp.Framework.DocumentModel.DocumentNode node) => node.Context.GetService<global::Elteno.Dxp.Application.Visuals.IColorMap>().GetChangedTrigger()), global::Elteno.Dxp.Framework.DocumentModel.EventRelayMode.PropagateEventsInAffectedViews);
		}

		[global::System.Obsolete("Use Coloring instead.")]
		public global::Elteno.Dxp.Application.Visuals.CategoricalColorEntryCollection Entries
		{
			[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
			get
			{
				return colorCollection;
			}
		}

		[global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
		internal global::Elteno.Dxp.Application.Visuals.ColorMap ColorMap
		{
			[global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
			get
			{
				return colorMap;
			}
		}

		/// <summary>
		/// Set the color for a category.
		/// </summary>
		/// <param name="categoryKey">Category key of the entry. Use property
		/// Key of CategoricalColorEntry for getting a category key.</param>
		/// <param name="color">Color to set.</param>
		[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
		[global::System.Obsolete("Use Coloring instead.")]
		public void SetColor(global::Elteno.Dxp.Application.Visuals.CategoryKey categoryKey, global::System.Drawing.Color color)
		{
			// A null key throws here, before anything is written through the ColorMap indexer.
			global::Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("categoryKey", categoryKey);
			colorMap[categoryKey] = color;
		}

		/// <summary>
		/// Get the color for a category.
		/// </summary>
		/// <param name="key">Category key of the entry. Use property
		/// Key of CategoricalColorEntry for getting a category key.</param>
		/// <param name="color">The color, if it exists.</param>
		/// <returns>True if a category key was found.</returns>
		[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
		[global::System.Obsolete("Use Coloring instead.")]
		public bool TryGetColor(global::Elteno.Dxp.Application.Visuals.CategoryKey key, out global::System.Drawing.Color color)
		{
			// On a miss, color is reset to Color.Empty, so callers get a defined value whatever
			// ColorMap.TryGetColor left in it.
			if (colorMap.TryGetColor(key, out color))
			{
				return true;
			}
			color = global::System.Drawing.Color.Empty;
			return false;
		}

		[global::System.Obsolete("Use Coloring instead.")]
		[global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
		internal string GetFormattedValue(global::Elteno.Dxp.Application.Visuals.CategoryKey key)
		{
			// Returns an empty string when there is no row mapper or the mapper is empty.
			// Otherwise it returns whatever TryFormatCategory writes to its out parameter; the
			// bool that call returns is not checked.
			global::Elteno.Dxp.Data.Visuals.CategoryMapper mapper = this.GetCategoricalRowMapper();
			if (mapper == null || mapper.IsEmpty)
			{
				return string.Empty;
			}
			string formattedValue;
			mapper.TryFormatCategory(key, out formattedValue);
			return formattedValue;
		}

		internal void GetImplementation(out global::System.Collections.Generic.IDictionary<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color> categoryKeyToColor, out global::System.Collections.Generic.IList<global::Elteno.Dxp.Application.Visuals.CategoryKey> categoriesInInsertionOrder)
		{
			// These are the live property collections, not copies, so anything the caller changes
			// through them changes the scheme.
			categoryKeyToColor = categoricalColors;
			categoriesInInsertionOrder = keyOrder;
		}

		[global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
		internal void ClearImplementation()
		{
			// Both collections are cleared together, which keeps the order list from holding keys
			// that are missing from the dictionary.
			categoricalColors.Clear();
			keyOrder.Clear();
		}

		internal void AddColorEntryDuringDeserialization(global::Elteno.Dxp.Application.Visuals.CategoryKey category, global::System.Drawing.Color color)
		{
			// Each call appends to keyOrder alongside the dictionary add, which preserves the
			// order in which entries are read.
			categoricalColors.Add(category, color);
			keyOrder.Add(category);
		}

		internal static global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme CreateDefaultCategoricalColorScheme()
		{
			// The title comes from a resource string, so it depends on the resources in use.
			return new global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme(global::Elteno.Dxp.Application.Properties.Resources.DefaultCategoricalSchemeName);
		}

		[global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
		internal global::System.Drawing.Color GetColor(global::Elteno.Dxp.Application.Visuals.CategoryKey key)
		{
			// Reads from the Entries collection, not from the dictionary behind SetColor and
			// TryGetColor, so the two lookups can answer differently. An absent key gives
			// Color.Empty.
			if (colorCollection.ContainsKey(key))
			{
				return colorCollection[key].Color;
			}
			return global::System.Drawing.Color.Empty;
		}

		private global::Elteno.Dxp.Data.Visuals.CategoryMapper GetCategoricalRowMapper()
		{
			// Returns null when Entries is missing, when the context has no IDataAxis service, or
			// when that axis has no categorical part.
			if (colorCollection != null)
			{
				global::Elteno.Dxp.Application.Visuals.Components.IDataAxis dataAxis = this.GetService<global::Elteno.Dxp.Application.Visuals.Components.IDataAxis>();
				if (dataAxis != null && dataAxis.Categorical != null)
				{
					return dataAxis.Categorical.RowMapper;
				}
			}
			return null;
		}

		internal T GetService<T>() where T : class
		{
			// Resolves the service through the node's context, so the result depends on where the
			// node is attached.
			return base.Context.GetService<T>();
		}

		private CategoricalColorScheme(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			// Two paths follow. For persistence, Entries starts new and empty, the dictionary and
			// order list start empty, and a legacy pair array is merged in. For any other
			// serialization, all three properties are deserialized directly.
			if (!context.IsPersistenceSerialization())
			{
				base.DeserializeReadOnlyProperty<global::Elteno.Dxp.Application.Visuals.CategoricalColorEntryCollection>(info, context, global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.Entries, out colorCollection);
			}
			else
			{
				base.CreateReadOnlyProperty<global::Elteno.Dxp.Application.Visuals.CategoricalColorEntryCollection>(global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.Entries, new global::Elteno.Dxp.Application.Visuals.CategoricalColorEntryCollection(), out colorCollection);
			}
			global::System.Collections.Generic.KeyValuePair<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color>[] legacyColorMap = null;
			if (context.IsPersistenceSerialization())
			{
				base.CreateProperty<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color>(global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.ColorMap, out categoricalColors);
				base.CreateProperty<global::Elteno.Dxp.Application.Visuals.CategoryKey>(global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.KeyOrder, out keyOrder);
				// Reads an array of key/color pairs stored under the public ColorMap property
				// name, which is not the private name used for the dictionary itself.
				legacyColorMap = (global::System.Collections.Generic.KeyValuePair<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color>[])info.GetValue(global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PropertyNames.ColorMap.Internals.Name, typeof(global::System.Collections.Generic.KeyValuePair<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color>[]));
			}
			else
			{
				base.DeserializeProperty<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color>(info, context, global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.ColorMap, out categoricalColors);
				base.DeserializeProperty<global::Elteno.Dxp.Application.Visuals.CategoryKey>(info, context, global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.KeyOrder, out keyOrder);
			}
			if (legacyColorMap != null)
			{
				// A key that is new to the dictionary is appended to keyOrder, and a key that
				// repeats only overwrites its color. For example, the pairs (A, red), (B, blue),
				// (A, green) give the dictionary A=green and B=blue, with keyOrder [A, B].
				foreach (global::System.Collections.Generic.KeyValuePair<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color> pair in legacyColorMap)
				{
					if (!categoricalColors.ContainsKey(pair.Key))
					{
						keyOrder.Add(pair.Key);
					}
					categoricalColors[pair.Key] = pair.Value;
				}
			}
			// This ends the same way as the public constructor: the ColorMap is built over the
			// filled collections, then the relays are set up.
			colorMap = new global::Elteno.Dxp.Application.Visuals.ColorMap(this);
			InitEventRelays();
		}

		protected override void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
		{
			// Writes the base data, then Entries, the dictionary and the order list. This matches
			// what the non-persistence path of the deserialization constructor reads back.
			base.GetObjectData(info, context);
			base.SerializeReadOnlyProperty<global::Elteno.Dxp.Application.Visuals.CategoricalColorEntryCollection>(info, context, global::Elteno.Dxp.Application.Visuals.CategoricalColorScheme.PrivatePropertyNames.Entries, colorCollection);
			base.SerializeProperty<global::Elteno.Dxp.Application.Visuals.CategoryKey, global::System.Drawing.Color>(info, context, categoricalColors);
			base.SerializeProperty<global::Elteno.Dxp.Application.Visuals.CategoryKey>(info, context, keyOrder);
		}

		/// <summary>
		/// Holds the names of the three internal properties. Its "ColorMap" name and the public
		/// PropertyNames.ColorMap are both created from the same string.
		/// </summary>
		private abstract class PrivatePropertyNames : global::Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames
		{
			public static readonly global::Elteno.Dxp.Framework.DocumentModel.PropertyName Entries = global::Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames.CreatePropertyName("Entries");

			public static readonly global::Elteno.Dxp.Framework.DocumentModel.PropertyName KeyOrder = global::Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames.CreatePropertyName("KeyOrder");

			public static readonly global::Elteno.Dxp.Framework.DocumentModel.PropertyName ColorMap = global::Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames.CreatePropertyName("ColorMap");

			protected PrivatePropertyNames()
			{
			}
		}

		/// <summary>
		/// Property names for this node.
		/// </summary>
		[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.2.0")]
		public new abstract class PropertyNames : global::Elteno.Dxp.Application.Visuals.ColorScheme.PropertyNames
		{
			/// <summary>
			/// A dictionary containing Keys directly associated with the Color Map
			/// </summary>
			[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.2.0")]
			public static readonly global::Elteno.Dxp.Framework.DocumentModel.PropertyName ColorMap = global::Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames.CreatePropertyName("ColorMap");

			protected PropertyNames()
			{
			}
		}
	}

	/// <summary>
	/// An ordered list of parts, one per hierarchy level, in which each part is null or implements
	/// IComparable. Equality and hashing are based on the values of the parts, so keys can be used
	/// in dictionaries and sets.
	/// </summary>
	[global::System.Serializable]
	[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
	[global::Elteno.Dxp.Framework.Persistence.PersistenceVersionAttribute(2, 0)]
	[global::Elteno.Dxp.Framework.DocumentModel.ImmutableAttribute]
	public sealed class CategoryKey : global::System.Runtime.Serialization.ISerializable, global::System.IComparable<global::Elteno.Dxp.Application.Visuals.CategoryKey>, global::Elteno.Dxp.Data.ICategoryKey, global::System.IComparable<global::Elteno.Dxp.Data.ICategoryKey>, global::Elteno.Dxp.Data.LibraryXmlSerialization.ILibraryXmlSerializable
	{
		/// <summary>
		/// The zero-part key. Create, CreateFromFeature and GetCategoryKeyForRowIndex return this
		/// shared instance for missing or empty input.
		/// </summary>
		internal static readonly global::Elteno.Dxp.Application.Visuals.CategoryKey Empty = new global::Elteno.Dxp.Application.Visuals.CategoryKey(new object[0]);

		/// <summary>
		/// Every constructor leaves this non-null. The public constructor stores its own copy of
		/// the array.
		/// </summary>
		private readonly object[] parts;

		/// <summary>
		/// A lazily computed hash. Because it is NonSerialized, it starts unset after
		/// deserialization and is recomputed on first use.
		/// </summary>
		[global::System.NonSerialized]
		private int hashCode;

		[global::System.NonSerialized]
		private bool hasHashCode;

		/// <summary>
		/// Create a CategoryKey.
		/// </summary>
		/// <param name="parts">The value in each level of the key.</param>
		[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
		public CategoryKey(params object[] parts)
		{
			// A null params array produces a key with one null part, not the empty key. For
			// example, new CategoryKey((object[])null) has Length 1 and IsEmpty false.
			if (parts == null)
			{
				this.parts = new object[1];
				return;
			}
			for (int i = 0; i < parts.Length; i++)
			{
				// Parts are checked up front because CompareTo casts every part to IComparable.
				if (parts[i] != null && !(parts[i] is global::System.IComparable))
				{
					throw new global::System.ArgumentException("All parts must implement IComparable.", "parts");
				}
			}
			this.parts = new object[parts.Length];
			// The key keeps its own copy, so later changes to the caller's array cannot alter it
			// or its cached hash.
			parts.CopyTo(this.parts, 0);
		}

		internal CategoryKey(global::Elteno.Dxp.Data.LibraryXmlSerialization.LibraryXmlDeserializationNode node)
		{
			global::System.Collections.Generic.List<object> partList = new global::System.Collections.Generic.List<object>();
			foreach (global::Elteno.Dxp.Data.LibraryXmlSerialization.LibraryXmlDeserializationNode partsNode in node.DeserializeContainer("Parts"))
			{
				// A part whose stored DataType is Undefined becomes null. This mirrors how the XML
				// Serialize method writes null parts. Parts read this way are not checked for
				// IComparable.
				global::Elteno.Dxp.Data.DataType dataType = global::Elteno.Dxp.Data.LibraryXmlSerialization.LibraryXmlDeserializer.GetDataType(partsNode.DeserializeString("DataType"));
				if (dataType != global::Elteno.Dxp.Data.DataType.Undefined)
				{
					partList.Add(partsNode.Deserialize("Value", dataType));
				}
				else
				{
					partList.Add(null);
				}
			}
			parts = partList.ToArray();
		}

		internal static global::Elteno.Dxp.Application.Visuals.CategoryKey CreateCopy(global::Elteno.Dxp.Data.ICategoryKey other)
		{
			global::System.Collections.Generic.IList<object> otherParts = other.Parts;
			object[] newParts = new object[otherParts.Count];
			// The other key's parts are copied here, and the public constructor then copies them
			// again and validates them.
			otherParts.CopyTo(newParts, 0);
			return new global::Elteno.Dxp.Application.Visuals.CategoryKey(newParts);
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			// Joins parts with "." and writes nothing for a null part. A delimiter is added only
			// once the text is non-empty: ("a", null, 3) gives "a..3", while (null, "b") gives
			// "b".
			global::System.Text.StringBuilder result = new global::System.Text.StringBuilder();
			foreach (object part in parts)
			{
				if (result.Length > 0)
				{
					result.Append(".");
				}
				if (part != null)
				{
					result.Append(part.ToString());
				}
			}
			return result.ToString();
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			// Only another CategoryKey can be equal; other ICategoryKey implementations are not.
			// Keys are equal when they have the same length and each pair of parts is equal under
			// object.Equals.
			global::Elteno.Dxp.Application.Visuals.CategoryKey other = obj as global::Elteno.Dxp.Application.Visuals.CategoryKey;
			if (other == null)
			{
				return false;
			}
			if (parts == null)
			{
				return other.parts == null;
			}
			if (other.parts == null)
			{
				return false;
			}
			if (parts.Length != other.parts.Length)
			{
				return false;
			}
			for (int i = 0; i < parts.Length; i++)
			{
				if (!object.Equals(parts[i], other.parts[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// Computes the hash as result = result * 137 + hash(part) for each part, where a null
			// part adds 0 and overflow wraps in the default unchecked context. Example: parts with
			// hashes 5 and 7 give 0*137+5 = 5, then 5*137+7 = 692. Equal keys always get equal
			// hashes.
			if (!hasHashCode)
			{
				int result = 0;
				if (parts != null)
				{
					for (int i = 0; i < parts.Length; i++)
					{
						object part = parts[i];
						result *= 137;
						if (part != null)
						{
							result += part.GetHashCode();
						}
					}
				}
				hashCode = result;
				hasHashCode = true;
			}
			return hashCode;
		}

		/// <inheritdoc/>
		[global::System.Security.SecurityCritical]
		[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
		void global::System.Runtime.Serialization.ISerializable.GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
		{
			// Only the parts array is written; the hash cache is not.
			info.AddValue("Parts", parts);
		}

		private CategoryKey(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
		{
			parts = (object[])info.GetValue("Parts", typeof(object[]));
			if (parts == null)
			{
				// A missing or null array becomes zero parts here, unlike the public constructor,
				// which turns null into one null part.
				parts = new object[0];
			}
		}

		/// <inheritdoc/>
		[global::Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
		public int CompareTo(global::Elteno.Dxp.Application.Visuals.CategoryKey other)
		{
			return CompareTo((global::Elteno.Dxp.Data.ICategoryKey)other);
		}

		private int CompareTo(global::Elteno.Dxp.Data.ICategoryKey other)
		{
			// Keys are compared level by level. A null part sorts before a non-null part. Parts of
			// different runtime types are ordered by the full names of their types. A key that is
			// a prefix of the other sorts first: ("a") against ("a", 1) gives -1, and the reverse
			// gives 1.
			global::Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("other", other);
			if (parts == null)
			{
				if (other.Parts == null)
				{
					return 0;
				}
				return -1;
			}
			if (other.Parts == null)
			{
				return 1;
			}
			for (int index = 0; index < parts.Length; index++)
			{
				if (index == other.Parts.Count)
				{
					return 1;
				}
				// These casts rely on every part being IComparable, which the public constructor
				// enforces for this type's own parts.
				global::System.IComparable part = (global::System.IComparable)parts[index];
				global::System.IComparable otherPart = (global::System.IComparable)other.Parts[index];
				if (part == null)
				{
					if (otherPart != null)
					{
						return -1;
					}
					continue;
				}
				if (otherPart == null)
				{
					return 1;
				}
				global::System.Type partType = parts[index].GetType();
				global::System.Type otherPartType = other.Parts[index].GetType();
				if (partType != otherPartType)
				{
					// Comparing by type name gives mixed types a fixed order without comparing
					// their values. For example, an Int32 part sorts before a String part, because
					// "System.Int32" is less than "System.String".
					return partType.FullName.CompareTo(otherPartType.FullName);
				}
				int comparePart = part.CompareTo(otherPart);
				if (comparePart != 0)
				{
					return comparePart;
				}
			}
			if (other.Parts.Count > parts.Length)
			{
				return -1;
			}
			return 0;
		}

		internal static global::Elteno.Dxp.Application.Visuals.CategoryKey CreateCategoryKeyFromHierarchyNodeIndex(global::Elteno.Dxp.Data.CxxDataHierarchy hierarchy, int nodeIndex)
		{
			// Goes through the public constructor, so a null path array gives one null part and
			// every part is checked for IComparable.
			return new global::Elteno.Dxp.Application.Visuals.CategoryKey((object[])hierarchy.GetNodePathKeys(nodeIndex));
		}

		internal static global::Elteno.Dxp.Application.Visuals.CategoryKey CreateCategoryKeyFromRowIndexInHierarchyTable(global::Elteno.Dxp.Data.CxxDataHierarchy hierarchy, int hierarchyRowIndex)
		{
			return new global::Elteno.Dxp.Application.Visuals.CategoryKey((object[])hierarchy.GetHierarchyLevelValuesForHierarchyRowIndex(hierarchyRowIndex));
		}

		internal global::System.Collections.Generic.IEnumerable<object> Parts
		{
			get
			{
				return parts;
			}
		}

		internal bool IsEmpty
		{
			get
			{
				// True only for zero parts. A key built from a null array has one null part and is
				// not empty.
				return parts.Length == 0;
			}
		}

		internal object LastPart
		{
			get
			{
				if (IsEmpty)
				{
					return null;
				}
				return parts[parts.Length - 1];
			}
		}

		internal int Length
		{
			get
			{
				return parts.Length;
			}
		}

		internal object GetPart(int index)
		{
			if (index < 0 || index > Length)
			{
				throw new global::System.ArgumentException("Index must be greater than 0 and less than Length.");
			}
			return parts[index];
		}

		internal global::Elteno.Dxp.Application.Visuals.CategoryKey GetSubKey(int length)
		{
			// Returns the first length parts as a new key. For example, ("a", "b",
			// "c").GetSubKey(2) gives ("a", "b"). A length of 0 gives a new zero-part key that
			// equals Empty but is not the same instance.
			if (length < 0 || length > Length)
			{
				throw new global::System.ArgumentException("Length must be greater than 0 and less than Length.");
			}
			object[] subParts = new object[length];
			for (int i = 0; i < length; i++)
			{
				subParts[i] = parts[i];
			}
			return new global::Elteno.Dxp.Application.Visuals.CategoryKey(subParts);
		}

		internal static string SafeFormat(global::Elteno.Dxp.Application.Visuals.CategoryKey key, global::Elteno.Dxp.Data.CxxDataHierarchy hierarchy)
		{
			// Joins the formatted parts with the localized level delimiter. Each part is formatted
			// with its position as its level, starting at 0.
			global::Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("key", key);
			global::System.Text.StringBuilder result = new global::System.Text.StringBuilder();
			int level = 0;
			foreach (object part in key.Parts)
			{
				if (result.Length > 0)
				{
					result.Append(global::Elteno.Dxp.Application.Properties.Resources.LevelDelimiterDisplayString);
				}
				result.Append(global::Elteno.Dxp.Application.Visuals.CategoryKey.SafeFormatPart(part, hierarchy, level));
				level++;
			}
			return result.ToString();
		}

		internal static string SafeFormatPart(object part, global::Elteno.Dxp.Data.CxxDataHierarchy hierarchy, int level)
		{
			global::Elteno.Dxp.Data.Formatters.IDataFormatter formatter = null;
			// A formatter is fetched only for levels below the hierarchy's LevelCount. A lookup
			// delegate is always passed along, so for a non-null part with a formatter, the text
			// comes from the hierarchy's key lookup rather than from formatter.Format. With a null
			// hierarchy, there is no formatter and the lookup is never called.
			if (hierarchy != null && level < hierarchy.LevelCount)
			{
				formatter = hierarchy.GetLevelFormatter(level);
			}
			return global::Elteno.Dxp.Application.Visuals.CategoryKey.SafeFormatPart(part, formatter, (object p) => hierarchy?.GetFormattedValueForKey_POOR_PERFORMANCE(p, level));
		}

		private static string SafeFormatPart(object part, global::Elteno.Dxp.Data.Formatters.IDataFormatter formatter, global::System.Func<object, string> keyToValueLookup = null)
		{
			// The order of preference is: the lookup delegate, then formatter.Format, then
			// FormatInvalid for a null part. Cast and format exceptions are swallowed, and a null
			// result from any of these falls back to invariant text from Localization.Format for
			// the part, or to the string type's invalid text for a null part.
			string formatted = null;
			if (formatter != null)
			{
				try
				{
					if (part != null)
					{
						if (keyToValueLookup != null)
						{
							formatted = keyToValueLookup(part);
						}
						else
						{
							formatted = formatter.Format(part);
						}
					}
					else
					{
						formatted = formatter.FormatInvalid(null);
					}
				}
				catch (global::System.InvalidCastException)
				{
				}
				catch (global::System.FormatException)
				{
				}
			}
			if (formatted == null)
			{
				if (part != null)
				{
					formatted = global::Elteno.Dxp.Internal.Utilities.Localization.Format("{0}", part);
				}
				else
				{
					formatted = global::Elteno.Dxp.Data.DataType.String.Formatter.FormatInvalid(null);
				}
			}
			return formatted;
		}

		internal static bool TryFormat(global::Elteno.Dxp.Application.Visuals.CategoryKey categoryKey, global::Elteno.Dxp.Data.DataView2WithHierarchies dataView, string axisName, out string formattedValue)
		{
			// A null key or a null view returns false, with formattedValue set to null.
			if (categoryKey == null || dataView == null)
			{
				formattedValue = null;
				return false;
			}
			return categoryKey.TryFormat(dataView, axisName, out formattedValue);
		}

		private bool TryFormat(global::Elteno.Dxp.Data.DataView2WithHierarchies dataView, string axisName, out string formattedValue)
		{
			global::System.Text.StringBuilder result = new global::System.Text.StringBuilder();
			int level = 0;
			// Each level is formatted with the formatter of its axis-level column, and no lookup
			// is used. If any level's column properties are missing, the text built so far is
			// discarded and the method returns false with null. A key with zero parts returns true
			// with "".
			foreach (object part in parts)
			{
				if (level > 0)
				{
					result.Append(global::Elteno.Dxp.Application.Properties.Resources.LevelDelimiterDisplayString);
				}
				string columnName = global::Elteno.Dxp.Data.Visuals.PlotDataModelNames.GetAxisLevelColumnName(axisName, level);
				global::Elteno.Dxp.Data.ColumnOrigin origin;
				global::Elteno.Dxp.Data.DataProperties.ImmutableDataColumnProperties columnProperties = ((global::Elteno.Dxp.Data.DataView2)dataView).GetColumnProperties(columnName, out origin);
				if (columnProperties == null)
				{
					formattedValue = null;
					return false;
				}
				global::Elteno.Dxp.Data.Formatters.IDataFormatter formatter = columnProperties.Formatter;
				string formatted = global::Elteno.Dxp.Application.Visuals.CategoryKey.SafeFormatPart(part, formatter);
				result.Append(formatted);
				level++;
			}
			formattedValue = result.ToString();
			return true;
		}

		/// <summary>
		/// Returns the keys from leftCategories that also occur in rightCategories. Membership uses
		/// CategoryKey equality and hashing.
		/// </summary>
		internal static global::Elteno.Dxp.Internal.Utilities.Collections.Set<global::Elteno.Dxp.Application.Visuals.CategoryKey> Match(global::System.Collections.Generic.IEnumerable<global::Elteno.Dxp.Application.Visuals.CategoryKey> leftCategories, global::System.Collections.Generic.IEnumerable<global::Elteno.Dxp.Application.Visuals.CategoryKey> rightCategories)
		{
			global::Elteno.Dxp.Internal.Utilities.Collections.Set<global::Elteno.Dxp.Application.Visuals.CategoryKey> result = new global::Elteno.Dxp.Internal.Utilities.Collections.Set<global::Elteno.Dxp.Application.Visuals.CategoryKey>();
			global::Elteno.Dxp.Internal.Utilities.Collections.Set<global::Elteno.Dxp.Application.Visuals.CategoryKey> righSet = new global::Elteno.Dxp.Internal.Utilities.Collections.Set<global::Elteno.Dxp.Application.Visuals.CategoryKey>(rightCategories);
			foreach (global::Elteno.Dxp.Application.Visuals.CategoryKey category in leftCategories)
			{
				if (righSet.Contains(category))
				{
					result.Add(category);
				}
			}
			return result;
		}

		[global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
		internal static global::Elteno.Dxp.Application.Visuals.CategoryKey GetCategoryKeyForRowIndex(int rowIndex, global::Elteno.Dxp.Data.FeatureMap featureMap)
		{
			// A null feature map gives Empty. Otherwise the row is mapped to a feature id and then
			// to its key parts, and those go through Create, so null or empty parts also give
			// Empty.
			if (featureMap == null)
			{
				return global::Elteno.Dxp.Application.Visuals.CategoryKey.Empty;
			}
			int id = featureMap.GetFeature_POOR_PERFORMANCE(rowIndex);
			return global::Elteno.Dxp.Application.Visuals.CategoryKey.Create((object[])featureMap.GetKey(id));
		}

		bool global::Elteno.Dxp.Data.ICategoryKey.IsEmpty
		{
			get
			{
				return IsEmpty;
			}
		}

		int global::Elteno.Dxp.Data.ICategoryKey.Length
		{
			get
			{
				return Length;
			}
		}

		global::System.Collections.Generic.IList<object> global::Elteno.Dxp.Data.ICategoryKey.Parts
		{
			get
			{
				// Returns the stored array itself, not a copy.
				return parts;
			}
		}

		int global::System.IComparable<global::Elteno.Dxp.Data.ICategoryKey>.CompareTo(global::Elteno.Dxp.Data.ICategoryKey other)
		{
			return CompareTo(other);
		}

		internal static global::Elteno.Dxp.Application.Visuals.CategoryKey Create(object[] parts)
		{
			// Null or zero-length input returns the shared Empty instance, while a null array
			// passed to the constructor would give one null part.
			if (parts == null || parts.Length == 0)
			{
				return global::Elteno.Dxp.Application.Visuals.CategoryKey.Empty;
			}
			return new global::Elteno.Dxp.Application.Visuals.CategoryKey(parts);
		}

		internal static global::Elteno.Dxp.Application.Visuals.CategoryKey CreateFromFeature(global::Elteno.Dxp.Data.Feature feature)
		{
			if (feature == null)
			{
				return global::Elteno.Dxp.Application.Visuals.CategoryKey.Empty;
			}
			// A non-null feature always gets a new key, even when it has zero parts, so that
			// result is not the shared Empty instance.
			return new global::Elteno.Dxp.Application.Visuals.CategoryKey((object[])feature.Parts);
		}

		string global::Elteno.Dxp.Data.LibraryXmlSerialization.ILibraryXmlSerializable.TypeName
		{
			get
			{
				return "CategoryKey";
			}
		}

		void global::Elteno.Dxp.Data.LibraryXmlSerialization.ILibraryXmlSerializable.Serialize(global::Elteno.Dxp.Data.LibraryXmlSerialization.LibraryXmlSerializationElement nodeToSerializeTo)
		{
			// Writes one "Part" child per part, holding a DataType name and a Value. A null part
			// is written with the Undefined type and a null string value, and the XML constructor
			// reads that back as null.
			global::Elteno.Dxp.Data.LibraryXmlSerialization.LibraryXmlSerializationElement partsNode = nodeToSerializeTo.AddContainerChild("Parts");
			foreach (object part in parts)
			{
				global::Elteno.Dxp.Data.LibraryXmlSerialization.LibraryXmlSerializationElement partNode = partsNode.AddContainerChild("Part");
				if (part != null)
				{
					global::Elteno.Dxp.Data.DataType partType = global::Elteno.Dxp.Data.DataType.FromImportType(part.GetType());
					partNode.Add("DataType", partType.Name);
					partNode.Add("Value", partType, part);
				}
				else
				{
					partNode.Add("DataType", global::Elteno.Dxp.Data.DataType.Undefined.Name);
					partNode.Add("Value", global::Elteno.Dxp.Data.DataType.String, null);
				}
			}
		}

		internal string ToBase64String()
		{
			// Serializes the key with the library XML serializer into a chunked stream and returns
			// it as Base64. FromBase64String reverses this.
			using (global::Elteno.Dxp.Internal.Utilities.ChunkedMemoryStream stream = new global::Elteno.Dxp.Internal.Utilities.ChunkedMemoryStream())
			{
				global::Elteno.Dxp.Data.LibraryXmlSerialization.LibraryXmlSerializer.Serialize(this, stream);
				return stream.AsBase64String();
			}
		}

		internal static global::Elteno.Dxp.Application.Visuals.CategoryKey FromBase64String(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				// A null or empty string gives null, not Empty.
				return null;
			}
			using (global::Elteno.Dxp.Internal.Utilities.ChunkedMemoryStream stream = new global::Elteno.Dxp.Internal.Utilities.ChunkedMemoryStream())
			{
				// The stream is rewound after the Base64 data is written, so the deserializer
				// reads from the start.
				stream.AddBase64String(data).Seek(0L, global::System.IO.SeekOrigin.Begin);
				return global::Elteno.Dxp.Data.LibraryXmlSerialization.LibraryXmlDeserializer.Deserialize<global::Elteno.Dxp.Application.Visuals.CategoryKey>(stream);
			}
		}
	}

	/// <summary>
	/// Creates keys through CategoryKey.Create, so null or empty parts give the shared Empty key.
	/// </summary>
	internal class CategoryKeyFactory : global::Elteno.Dxp.Data.Visuals.ICategoryKeyFactory
	{
		public CategoryKeyFactory()
		{
		}

		public global::Elteno.Dxp.Data.ICategoryKey Create(object[] parts)
		{
			return global::Elteno.Dxp.Application.Visuals.CategoryKey.Create(parts);
		}
	}

	/// <summary>
	/// A base class whose virtual hooks for layout, rendering, labels, highlighting, picking,
	/// marking and activation of a 2D panel all do nothing. A subclass overrides only the hooks it
	/// needs. The optional typeRows argument defaults to null.
	/// </summary>
	[global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal abstract class ChartLayer
	{
		internal virtual void OnLayoutPanel(global::Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, global::Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPanelLayoutInfo layoutInfo)
		{
		}

		internal virtual void OnRenderPanel(global::Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, global::Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, global::Elteno.Dxp.Data.IndexSet typeRows = null)
		{
		}

		internal virtual void OnRenderPanelLabels(global::Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, global::Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, global::Elteno.Dxp.Data.IndexSet typeRows = null)
		{
		}

		internal virtual void OnRenderPanelHighlight(global::Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, global::Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, global::Elteno.Dxp.Data.IndexSet highlightedViewPanelRows, global::Elteno.Dxp.Data.IndexSet highlightedInnerViewRows, global::Elteno.Dxp.Data.IndexSet typeRows = null)
		{
		}

		internal virtual void OnPickPanel(global::Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, global::Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPickInfo pickInfo, global::Elteno.Dxp.Data.IndexSet typeRows = null)
		{
		}

		internal virtual void OnMarkPanel(global::Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, global::Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, global::Elteno.Dxp.Application.Visuals.Components.Plot2dMarkInfo markInfo, global::Elteno.Dxp.Data.IndexSet typeRows = null)
		{
		}

		internal virtual void OnActivatePanel(global::Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, global::Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, global::System.Drawing.PointF point, global::Elteno.Dxp.Data.IndexSet typeRows = null)
		{
		}

		internal virtual void OnPickNextPanel(global::Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, global::Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, global::Elteno.Dxp.Application.Visuals.Components.Plot2dPickNextInfo pickInfo, global::Elteno.Dxp.Data.IndexSet typeRows = null)
		{
		}

		protected ChartLayer()
		{
		}
	}
}
