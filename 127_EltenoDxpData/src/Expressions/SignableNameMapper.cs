/*
 * Holds three immutable name-keyed dictionaries of signable references (tables, columns and
 * hierarchies) and persists them under the keys "Tables", "Columns" and "Hierarchies". One method
 * fills id-to-name dictionaries from references that carry a referenced document node id. The
 * other takes an id-to-name map of the same shape and maps each name held here to the current name
 * of the node with the same id. Hierarchies are written into and read from the Columns
 * dictionaries together with columns. Both methods stop at the first conflict and return false,
 * leaving any entries already added in the caller's dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// A signable node that holds the name mappings for tables, columns and hierarchies.
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class SignableNameMapper : SignableNode
	{
		/// <summary>
		/// Keyed by the name used for the table; each value carries the cross reference to the
		/// node.
		/// </summary>
		readonly ImmutableDictionary<string, SignableDataTableReference> tables;
		readonly ImmutableDictionary<string, SignableDataColumnReference> columns;
		/// <summary>
		/// Hierarchies use column references and share the Columns dictionaries in both mapping
		/// methods.
		/// </summary>
		readonly ImmutableDictionary<string, SignableDataColumnReference> hierarchies;

		#region " -- Construction/cleanup/clone -- "

		/// <summary>
		/// Constructs a new NameMapper containing the given tables, columns and hierarchies.
		/// </summary>
		/// <param name="tables"></param>
		/// <param name="columns"></param>
		/// <param name="hierarchies"></param>
		public SignableNameMapper(ImmutableDictionary<string, SignableDataTableReference> tables,
			ImmutableDictionary<string, SignableDataColumnReference> columns,
			ImmutableDictionary<string, SignableDataColumnReference> hierarchies)
		{
			this.tables = tables;
			this.columns = columns;
			this.hierarchies = hierarchies;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public SignableNameMapper(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// These keys must match the ones written in GetObjectData, or deserialization fails to
			// find the values.
			this.tables = info.GetValue<ImmutableDictionary<string, SignableDataTableReference>>("Tables");
			this.columns = info.GetValue<ImmutableDictionary<string, SignableDataColumnReference>>("Columns");
			this.hierarchies = info.GetValue<ImmutableDictionary<string, SignableDataColumnReference>>("Hierarchies");
		}

		/// <summary>
		/// Serialization method.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Tables", tables);
			info.AddValue("Columns", columns);
			info.AddValue("Hierarchies", hierarchies);
		}

		#endregion
		#region " -- Methods -- "

		/// <summary>
		/// Adds id-to-name entries for each reference that has a node id. For example, with "A" and
		/// "B" both referring to id G, "A" adds G→"A", and then "B" finds G→"A" and returns false.
		/// </summary>
		static bool TryAddIdToNameEntriesForReferences<T>(Dictionary<Guid, string> idToName, ImmutableDictionary<string, T> mapperReferences) where T : SignableMapperReference
		{
			foreach (KeyValuePair<string, T> entry in mapperReferences)
			{
				string name = entry.Key;
				// References without a node id are skipped and never cause a conflict.
				Guid? id = entry.Value.CrossReferenceProperty.ReferencedDocumentNodeId;
				if (id != null)
				{
					string currentName;
					if (idToName.TryGetValue(id.Value, out currentName))
					{
						if (currentName == name)
						{
							// The same id under the same name, for example from another mapper, is
							// accepted without adding a second entry.
							continue; // Legal duplicate.
						}
						else
						{
							return false; // Conflict.
						}
					}
					idToName.Add(id.Value, name);
				}
			}

			return true;
		}

		/// <summary>
		/// Tables are checked first, then columns, then hierarchies, and the first false is
		/// returned at once.
		/// </summary>
		internal bool TryAddIdToNameEntriesForReferences(NameMapperDictionaries<Guid, string> idToName)
		{
			if (!TryAddIdToNameEntriesForReferences(idToName.Tables, tables))
			{
				return false;
			}

			if (!TryAddIdToNameEntriesForReferences(idToName.Columns, columns))
			{
				return false;
			}

			// Because hierarchies go into the same dictionary as columns, a hierarchy and a column
			// that refer to one node must use the same name.
			if (!TryAddIdToNameEntriesForReferences(idToName.Columns, hierarchies))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Maps names held here to current names through the node id. For example, "Sales" refers
		/// to id G, and currentIdToName has G→"Revenue", so "Sales"→"Revenue" is added. Ids not
		/// found in the current map are skipped.
		/// </summary>
		static bool TryAddSignedNameToCurrentNameEntriesForReferencesWithSameDocumentNodeId<T>(ImmutableDictionary<string, T> signedMapperReferences,
			Dictionary<Guid, string> currentIdToName, Dictionary<string, string> signedNameToCurrentName) where T : SignableMapperReference
		{
			foreach (KeyValuePair<string, T> entry in signedMapperReferences)
			{
				string name = entry.Key;
				Guid? id = entry.Value.CrossReferenceProperty.ReferencedDocumentNodeId;
				if (id != null)
				{
					string currentName;
					if (currentIdToName.TryGetValue(id.Value, out currentName))
					{
						string foundCurrentName;
						if (signedNameToCurrentName.TryGetValue(name, out foundCurrentName))
						{
							if (foundCurrentName == currentName)
							{
								continue; // Legal duplicate.
							}
							else
							{
								// The signed name is already mapped to another current name.
								return false; // Conflict.
							}
						}
						signedNameToCurrentName.Add(name, currentName);
					}
				}
			}

			return true;
		}

		internal bool TryAddSignedNameToCurrentNameEntriesForReferencesWithSameDocumentNodeId(NameMapperDictionaries<Guid, string> currentIdToName,
			NameMapperDictionaries<string, string> signedNameToCurrentName)
		{
			if (!TryAddSignedNameToCurrentNameEntriesForReferencesWithSameDocumentNodeId(tables, currentIdToName.Tables, signedNameToCurrentName.Tables))
			{
				return false;
			}

			if (!TryAddSignedNameToCurrentNameEntriesForReferencesWithSameDocumentNodeId(columns, currentIdToName.Columns, signedNameToCurrentName.Columns))
			{
				return false;
			}

			// Hierarchies are looked up in the current Columns map and added to the Columns
			// result, in line with how ids are collected.
			if (!TryAddSignedNameToCurrentNameEntriesForReferencesWithSameDocumentNodeId(hierarchies, currentIdToName.Columns, signedNameToCurrentName.Columns))
			{
				return false;
			}

			return true;
		}

		#endregion
	}
}
