/*
 * Records how names and layouts written into persisted documents map to current code, and answers
 * those lookups during loading and saving. Type bindings and field renames are stored under an
 * unversioned assembly name and an original type name. Each such list is kept sorted by the
 * version bound it applies up to, so a lookup picks the first entry bounded above the persisted
 * version. Each type binding also fills a reverse table that yields the old name valid for a given
 * version. Namespace renames are the fallback when no versioned type binding applies, and field
 * type overrides are resolved along the base type chain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Persistence
{
	[DoNotUseOutsideAssembly]
	internal class CompatibilityTable
	{
		#region fields

		/// <summary>
		/// Keys are stored exactly as passed to AddAssemblyBinding; LookupAssembly tries the given
		/// name and then its unversioned form, so a key registered without version or culture
		/// matches persisted names of any version.
		/// </summary>
		private Dictionary<string, Assembly> assemblyBindingsTable;

		#region type mappings

		/// <summary>
		/// Unversioned assembly name, then original type name, to entries sorted ascending by
		/// UpToButExcludingVersion; filled only through AddCompatibilityEntry, so every list holds
		/// at least one entry.
		/// </summary>
		private Dictionary<string, Dictionary<string, List<CompatibilityTypeMapping>>> typeBindingsTable;
		/// <summary>
		/// Bound type to the original type names it stands in for, sorted ascending by version
		/// bound; read by LookupFullTypeName.
		/// </summary>
		private Dictionary<Type, List<ReverseCompatibilityTypeMapping>> reverseTypeBindingsTable;

		#endregion

		#region field renames

		private Dictionary<string, Dictionary<string, List<CompatibilityFieldRename>>> fieldRenameTable;

		#endregion

		#region field type mappings

		/// <summary>
		/// Keyed by the exact Type given to AddFieldTypeBinding, while LookupFieldType searches
		/// with generic type definitions, so an override for a generic type only takes effect when
		/// registered on its definition.
		/// </summary>
		private Dictionary<Type, Dictionary<string, Type>> fieldTypeBindingsTable;

		#endregion

		#region namespace renames

		/// <summary>
		/// Original assembly name as registered, then original namespace, to the assembly and
		/// namespace that now hold its types.
		/// </summary>
		private Dictionary<string, Dictionary<string, Pair<Assembly, string>>> namespaceRenameTable;

		#endregion

		#endregion fields

		#region constructors

		internal CompatibilityTable()
		{
			this.assemblyBindingsTable = new Dictionary<string, Assembly>();
			this.typeBindingsTable = new Dictionary<string, Dictionary<string, List<CompatibilityTypeMapping>>>();
			this.reverseTypeBindingsTable = new Dictionary<Type, List<ReverseCompatibilityTypeMapping>>();
			this.fieldRenameTable = new Dictionary<string, Dictionary<string, List<CompatibilityFieldRename>>>();
			this.fieldTypeBindingsTable = new Dictionary<Type, Dictionary<string, Type>>();
			this.namespaceRenameTable = new Dictionary<string, Dictionary<string, Pair<Assembly, string>>>();
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Parses the name and clears version and culture, so persisted names differing only in
		/// those parts give the same key; a string AssemblyName cannot parse makes its constructor
		/// throw.
		/// </summary>
		internal static string ToUnVersionedAssemblyName(string assemblyNameString)
		{
			AssemblyName assemblyName = new AssemblyName(assemblyNameString);
			assemblyName.CultureInfo = null;
			assemblyName.Version = null;
			return assemblyName.FullName;
		}

		#region shared private/internal utilities

		/// <summary>
		/// Expects an already unversioned assembly name, matching the keys normalized when entries
		/// were added. With a version, it skips every entry whose bound is at or below that version
		/// and returns the next one: with bounds 1.0 and 2.0, version 1.5 yields the 2.0 entry, 0.5
		/// yields the 1.0 entry, and 2.0 or higher yields null. Without a version, the last entry,
		/// the one with the highest bound, is returned.
		/// </summary>
		private static T LookupCompatibilityEntry<T>(Dictionary<string, Dictionary<string, List<T>>> compatibilityTable, string unversionedAssemblyName, string originalTypeName, PersistenceVersionAttribute version) where T : CompatibilityEntry
		{
			Dictionary<string, List<T>> nameToEntriesDict;
			if (!compatibilityTable.TryGetValue(unversionedAssemblyName, out nameToEntriesDict))
			{
				return null;
			}

			List<T> entries = null;
			if (!nameToEntriesDict.TryGetValue(originalTypeName, out entries))
			{
				return null;
			}

			int i = 0;
			if (version != null)
			{
				for (; i < entries.Count && entries[i].UpToButExcludingVersion.IsLessThanOrEqual(version.MajorVersion, version.MinorVersion); i++)
				{
					// Skip entries up to and including the entry denoting the current version.
				}
			}
			else
			{
				i = entries.Count - 1;
			}

			if (i < entries.Count)
			{
#pragma warning disable S2259
				return entries[i];
#pragma warning restore
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Retrieves an existing compatibility table entry of type <typeparamref name="T"/> or
		/// creates a new one and registers it in the specified compatibility table.
		/// </summary>
		/// <param name="compatibilityTable">compatibility table for entries of type <typeparamref name="T"/></param>
		/// <param name="originalAssemblyName">as serialized in persisted documents</param>
		/// <param name="originalTypeName">as serialized in persisted documents</param>
		/// <param name="version">the version up to (but excluding) which the entry is valid</param>
		internal static T AddCompatibilityEntry<T>(Dictionary<string, Dictionary<string, List<T>>> compatibilityTable, string originalAssemblyName, string originalTypeName, PersistenceVersionAttribute version) where T : CompatibilityEntry, new()
		{
			// Normalizing here makes registrations for different versions of one assembly share a
			// key, matching the unversioned names lookups pass in.
			originalAssemblyName = ToUnVersionedAssemblyName(originalAssemblyName);

			Dictionary<string, List<T>> nameToEntriesDict;
			if (!compatibilityTable.TryGetValue(originalAssemblyName, out nameToEntriesDict))
			{
				nameToEntriesDict = new Dictionary<string, List<T>>();
				compatibilityTable.Add(originalAssemblyName, nameToEntriesDict);
			}

			List<T> entries;
			if (!nameToEntriesDict.TryGetValue(originalTypeName, out entries))
			{
				entries = new List<T>();
				nameToEntriesDict.Add(originalTypeName, entries);
			}

			int i = 0;
			// Stops at the first entry whose bound is not below the requested version, which is
			// either an equal bound to reuse or the insertion point that keeps the list ascending.
			for (; i < entries.Count && entries[i].UpToButExcludingVersion.IsLessThan(version.MajorVersion, version.MinorVersion); i++)
			{
				// Skip entries up to but NOT including the entry denoting the current version.
			}

			T entry;
			// An existing entry with the same bound is returned rather than duplicated, so several
			// field renames for one version share an entry, and AddTypeBinding can see an already
			// set BoundType and reject a second binding.
			if (i < entries.Count && entries[i].UpToButExcludingVersion.Equals(version))
			{
				entry = entries[i];
			}
			else
			{
				entry = new T();
				entry.UpToButExcludingVersion = version;
				entries.Insert(i, entry);
			}

			return entry;
		}

		#endregion

		#region Assembly mappings

		internal void AddAssemblyBinding(string originalAssemblyName, Assembly assembly)
		{
			// Dictionary.Add throws if the same name is registered twice.
			this.assemblyBindingsTable.Add(originalAssemblyName, assembly);
		}

		internal Assembly LookupAssembly(string originalAssemblyName)
		{
			Assembly assembly = null;
			if (this.assemblyBindingsTable.TryGetValue(originalAssemblyName, out assembly))
			{
				return assembly;
			}

			string unversionedAssemblyName = ToUnVersionedAssemblyName(originalAssemblyName);
			this.assemblyBindingsTable.TryGetValue(unversionedAssemblyName, out assembly);
			return assembly;
		}

		#endregion

		#region Type mappings

		internal void AddTypeBinding(string originalAssemblyName, string originalTypeName, PersistenceVersionAttribute version, Type boundType)
		{
			// Reuses the entry for this exact version when one exists, which is how a second
			// binding for the same version is detected below.
			CompatibilityTypeMapping typeMapping = AddCompatibilityEntry<CompatibilityTypeMapping>(this.typeBindingsTable, originalAssemblyName, originalTypeName, version);

			if (typeMapping.BoundType != null)
			{
				throw new ArgumentException(Localization.Format("Persistence version '{0}' of type '{1}, {2}' is already bound to '{3}'.", new object[] { version, originalAssemblyName, originalTypeName, typeMapping.BoundType.FullName }));
			}

			typeMapping.BoundType = boundType;

			List<ReverseCompatibilityTypeMapping> reverseTypeMappings;
			if (!this.reverseTypeBindingsTable.TryGetValue(boundType, out reverseTypeMappings))
			{
				reverseTypeMappings = new List<ReverseCompatibilityTypeMapping>();
				this.reverseTypeBindingsTable.Add(boundType, reverseTypeMappings);
			}

			int i = 0;
			// Same ordering as the forward lists: the reverse mapping goes before the first
			// mapping whose bound is not lower, keeping ascending order for LookupFullTypeName.
			for (; i < reverseTypeMappings.Count && reverseTypeMappings[i].UpToButExcludingVersion.IsLessThan(version.MajorVersion, version.MinorVersion); i++)
			{
				// Skip to the insertion point
			}

			ReverseCompatibilityTypeMapping reverseTypeMapping = new ReverseCompatibilityTypeMapping()
			{
				UpToButExcludingVersion = version,
				FullName = originalTypeName
			};
			reverseTypeMappings.Insert(i, reverseTypeMapping);
		}

		/// <summary>
		/// Versioned type bindings come first; when none applies, including when the version is at
		/// or above every bound, namespace renames are tried under the assembly name as persisted
		/// and then under its unversioned form.
		/// </summary>
		internal Type LookupType(string originalAssemblyName, string unversionedAssemblyName, string originalTypeName, PersistenceVersionAttribute version)
		{
			CompatibilityTypeMapping compatibilityTypeMapping = LookupCompatibilityEntry<CompatibilityTypeMapping>(typeBindingsTable, unversionedAssemblyName, originalTypeName, version);
			if (compatibilityTypeMapping != null)
			{
				return compatibilityTypeMapping.BoundType;
			}

			Dictionary<string, Pair<Assembly, string>> namespaceDict;
            if (!namespaceRenameTable.TryGetValue(originalAssemblyName, out namespaceDict) &&
				!namespaceRenameTable.TryGetValue(unversionedAssemblyName, out namespaceDict))
			{
				return null;
			}

			// For example, if originalTypeName is
			//    "ABC.DEF.GHI.Method"
			//
			// We check these namespaces in descending order:
			//    "ABC.DEF.GHI", "ABC.DEF", "ABC"
			//
			// With the corresponding submatches:
			//    "Method"     , "GHI.Method", "DEF.GHI.Method"
			//
			for (int i = originalTypeName.LastIndexOf('.'); i != -1; i = originalTypeName.LastIndexOf('.', i - 1))
			{
				string originalNamespace = originalTypeName.Substring(0, i);

				Pair<Assembly, string> newNamespace;
				// The first, longest namespace with a rename ends the search; if the renamed type
				// is absent from the target assembly, GetType with throwOnError false gives null
				// and shorter prefixes are not tried.
				if (namespaceDict.TryGetValue(originalNamespace, out newNamespace))
				{
					// Note that originalTypeName.Substring(i) starts with the '.' which newNamespace.Second doesn't have.
					string newTypeName = newNamespace.Second + originalTypeName.Substring(i);
					return newNamespace.First.GetType(newTypeName, false);
				}
			}

			return null;
		}

		internal Type LookupType(string originalAssemblyName, string unversionedAssemblyName, string originalTypeName)
		{
			// The cast selects the versioned overload with a null version, which makes
			// LookupCompatibilityEntry take the entry with the highest bound.
			return LookupType(originalAssemblyName, unversionedAssemblyName, originalTypeName, (PersistenceVersionAttribute)null);
		}

		#region field type mappings

		/// <summary>
		/// Walks from the defining type up through its base types, turning any constructed generic
		/// into its definition at each level, and returns the override nearest the defining type,
		/// or null when no level has one.
		/// </summary>
		internal Type LookupFieldType(Type definingType, string fieldName)
		{
			if (definingType.IsGenericType)
			{
				definingType = definingType.GetGenericTypeDefinition();
			}

			while (definingType != null)
			{
				Dictionary<string, Type> fieldTypeLookup;
				Type overriddenFieldType;
				if (fieldTypeBindingsTable.TryGetValue(definingType, out fieldTypeLookup) &&
					fieldTypeLookup.TryGetValue(fieldName, out overriddenFieldType))
				{
					return overriddenFieldType;
				}

				definingType = definingType.BaseType;
				if (definingType != null && definingType.IsGenericType)
				{
					definingType = definingType.GetGenericTypeDefinition();
				}
			}

			return null;
		}

		internal void AddFieldTypeBinding(Type definingType, string fieldName, Type fieldType)
		{
			Dictionary<string, Type> fieldTypeLookup;
			if (!fieldTypeBindingsTable.TryGetValue(definingType, out fieldTypeLookup))
			{
				fieldTypeLookup = new Dictionary<string, Type>();
				fieldTypeBindingsTable.Add(definingType, fieldTypeLookup);
			}

			// Dictionary.Add throws when the same field of the same type is bound twice.
			fieldTypeLookup.Add(fieldName, fieldType);
		}

		#endregion

		#endregion Type mappings

		#region Field mappings

		#region field renames

		internal void AddFieldRename(string originalAssemblyName, string originalTypeName, PersistenceVersionAttribute version, Type boundType, string originalFieldName, string newFieldName)
		{
			// Field renames are versioned like type bindings, keyed by the persisted assembly and
			// type name, and inside one version entry further split by current bound type.
			CompatibilityFieldRename fieldRenameCompatibilityEntry = AddCompatibilityEntry<CompatibilityFieldRename>(this.fieldRenameTable, originalAssemblyName, originalTypeName, version);
			fieldRenameCompatibilityEntry.AddFieldRename(boundType, originalFieldName, newFieldName);
		}

		internal string LookupRenamedFieldName(SerializedTypeInfo serializedTypeInfo, PersistenceVersionAttribute version, Type boundType, string originalFieldName)
		{
			// Uses the persisted type's unversioned assembly and full name, so a rename is found
			// only when registered under the original type the document recorded; the version
			// picks the entry as in LookupCompatibilityEntry.
			CompatibilityFieldRename fieldRenameCompatibilityEntry = LookupCompatibilityEntry<CompatibilityFieldRename>(this.fieldRenameTable, serializedTypeInfo.UnversionedAssemblyName, serializedTypeInfo.FullName, version);
			if (fieldRenameCompatibilityEntry != null)
			{
				return fieldRenameCompatibilityEntry.LookupFieldRename(boundType, originalFieldName);
			}

			return null;
		}

		#endregion

		#endregion Field renames

		#region Namespace mappings

		/// <summary>
		/// The assembly name is stored unchanged; LookupType also tries the unversioned form, so a
		/// rename registered under an unversioned name covers all versions. Renaming the same
		/// namespace twice for one assembly makes Dictionary.Add throw.
		/// </summary>
		internal void AddNamespaceRename(string originalAssemblyName, string originalNamespaceName, Assembly newAssembly, string newNamespaceName)
		{
			Dictionary<string, Pair<Assembly, string>> namespaceDict;
			if (!namespaceRenameTable.TryGetValue(originalAssemblyName, out namespaceDict))
			{
				namespaceDict = new Dictionary<string, Pair<Assembly, string>>();
				namespaceRenameTable.Add(originalAssemblyName, namespaceDict);
			}

			namespaceDict.Add(originalNamespaceName, new Pair<Assembly, string>(newAssembly, newNamespaceName));
		}

		#endregion Namespace mappings

		#endregion

		#region public methods

		/// <summary>
		/// Returns the original type name that applies to persistingVersion, or null when tObj has
		/// no reverse mappings or none is bounded above that version. Scanning from the highest
		/// bound down and stopping at the first bound not above persistingVersion leaves the name
		/// with the lowest bound above it: with mappings 2.0 'A' and 3.0 'B', version 2.5 gives
		/// 'B', 1.0 gives 'A', and 3.0 gives null.
		/// </summary>
		public string LookupFullTypeName(Type tObj, PersistenceVersionAttribute persistingVersion)
		{
			List<ReverseCompatibilityTypeMapping> typeMappings;
			if (!this.reverseTypeBindingsTable.TryGetValue(tObj, out typeMappings))
			{
				return null;
			}
			else
			{
				string lastMatchingName = null;
				for (int i = typeMappings.Count - 1; i >= 0; i--)
				{
					if (typeMappings[i].UpToButExcludingVersion.IsLessThanOrEqual(persistingVersion))
					{
						break;
					}
					lastMatchingName = typeMappings[i].FullName;
				}
				return lastMatchingName;
			}
		}

		#endregion

		#region private helper structures

		/// <summary>
		/// Base of all versioned entries; the bound is the version up to but excluding which the
		/// entry applies, and entry lists are ordered by it.
		/// </summary>
		internal abstract class CompatibilityEntry
		{
			#region fields

			private PersistenceVersionAttribute upToButExcludingVersion;

			#endregion fields

			#region constructors

			internal CompatibilityEntry() { this.upToButExcludingVersion = null; }

			#endregion constructors

			#region internal properties

			internal PersistenceVersionAttribute UpToButExcludingVersion
			{
				get { return upToButExcludingVersion; }
				set
				{
					// Once a non-null bound is stored it cannot change, so an entry already placed
					// in a sorted list cannot be moved out of order through this setter.
					if (upToButExcludingVersion != null)
					{
						throw new InvalidOperationException("The UpToButExcludingVersion may only be set once.");
					}
					upToButExcludingVersion = value;
				}
			}

			#endregion internal properties
		}

		/// <summary>
		/// Reverse entry: for one bound type, the original full type name valid below its bound.
		/// </summary>
		internal class ReverseCompatibilityTypeMapping : CompatibilityEntry
		{
			#region fields

			private string fullName;

			#endregion fields

			#region Constructors

			public ReverseCompatibilityTypeMapping() : base()
			{
				fullName = null;
			}

			#endregion constructors

			#region internal properties

			internal string FullName
			{
				get { return fullName; }
				set { fullName = value; }
			}

			#endregion internal properties
		}

		/// <summary>
		/// Forward entry: the current type a persisted type name resolves to below its bound; null
		/// until AddTypeBinding sets it.
		/// </summary>
		internal class CompatibilityTypeMapping : CompatibilityEntry
		{
			#region fields

			private Type boundType;

			#endregion fields

			#region Constructors

			public CompatibilityTypeMapping() : base()
			{
				boundType = null;
			}

			#endregion constructors

			#region internal properties

			internal Type BoundType
			{
				get { return boundType; }
				set { boundType = value; }
			}

			#endregion internal properties
		}

		/// <summary>
		/// Holds, for one persisted type and version bound, the field renames per current type; the
		/// dictionary is created when the first rename is added.
		/// </summary>
		internal class CompatibilityFieldRename : CompatibilityEntry
		{
			#region fields

			private Dictionary<Type, Dictionary<string, string>> fieldRenames;		// boundType -> originalFieldName -> newFieldName

			#endregion fields

			#region constructors

			public CompatibilityFieldRename() : base()
			{
				fieldRenames = null;
			}

			#endregion constructors

			#region internal methods

			internal void AddFieldRename(Type boundType, string originalFieldName, string newFieldName)
			{
				if (fieldRenames == null)
				{
					this.fieldRenames = new Dictionary<Type, Dictionary<string, string>>(2);
				}

				Dictionary<string, string> renameLookupTable;
				if (!fieldRenames.TryGetValue(boundType, out renameLookupTable))
				{
					renameLookupTable = new Dictionary<string, string>();
					fieldRenames.Add(boundType, renameLookupTable);
				}

				// Rejects two original names mapping to one new name within the same type; a
				// repeated original name makes Dictionary.Add throw instead.
				if (renameLookupTable.ContainsValue(newFieldName))
				{
					throw new InvalidOperationException(Localization.Format("There is already a field rename that maps to field '{0}' in the context of type '{1}.", newFieldName, boundType.FullName));
				}

				renameLookupTable.Add(originalFieldName, newFieldName);
			}

			/// <summary>
			/// Null when no rename was ever added to this entry; otherwise the search runs along
			/// the inheritance chain of boundType.
			/// </summary>
			internal string LookupFieldRename(Type boundType, string originalFieldName)
			{
				if (fieldRenames != null)
				{
					return this.LookupFieldRenameInTypeInheritanceHierarchy(boundType, originalFieldName);
				}
				else
				{
					return null;
				}
			}

			#endregion internal methods

			#region private methods

			/// <summary>
			/// At each level the exact type is checked first and then, for a constructed generic,
			/// its generic definition, before moving to the base type; the match nearest the
			/// starting type wins, null when none.
			/// </summary>
			private string LookupFieldRenameInTypeInheritanceHierarchy(Type type, string originalFieldName)
			{
				while (type != null)
				{
					Dictionary<string, string> renameLookupTable;
					string newFieldName;
					if (fieldRenames.TryGetValue(type, out renameLookupTable) &&
						renameLookupTable.TryGetValue(originalFieldName, out newFieldName))
					{
						return newFieldName;
					}

					if (type.IsGenericType)
					{
						string newFieldNameGenericDefinition;
						var genericDefType = type.GetGenericTypeDefinition();
						if (fieldRenames.TryGetValue(genericDefType, out renameLookupTable) &&
							renameLookupTable.TryGetValue(originalFieldName, out newFieldNameGenericDefinition))
						{
							return newFieldNameGenericDefinition;
						}
					}

					type = type.BaseType;
				}

				return null;
			}

			#endregion private methods
		}

		#endregion private helper structures
	}
}
