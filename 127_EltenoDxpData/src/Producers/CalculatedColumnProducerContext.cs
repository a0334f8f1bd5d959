/*
 * Captures what a calculated column's result depends on, so that two contexts compare equal only
 * when those inputs match. The inputs are the source table's low-level id and row count, the
 * referenced columns mapped to low-level ids, and hashes of document, table and column properties
 * and of function definitions. The public constructor builds these from live references.
 * GetObjectData and the serialization constructor persist and restore them under matching keys.
 * Equals compares them field by field, and GetHashCode folds the same fields in key order, so
 * equal contexts hash alike.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal.Utilities;
using System.Linq;

namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// This context is used for every calculated column in a calculated column chain of non-equal columns.
	/// </summary>
	[Serializable]
	[PersistenceVersion(14, 0)]
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal sealed class CalculatedColumnProducerContext : ColumnProducerContext
	{
		private readonly int rowCount;
		/// <summary>
		/// Maps each referenced column name to the low-level id string of its implementation or
		/// hierarchy table. It is sorted so that GetHashCode can walk it in a stable order without
		/// re-sorting.
		/// </summary>
		private readonly SortedDictionary<string, string> columns;
		private readonly Dictionary<string, HashValue> hashedDocumentProperties;
		private readonly Dictionary<string, HashValue> hashedTableProperties;
		private readonly Dictionary<string, HashValue> hashedColumnProperties;
		/// <summary>
		/// Keyed by the referenced definition's name, holding the hash computed from its expression
		/// node reference.
		/// </summary>
		private readonly Dictionary<string, HashValue> hashedFunctionDefinitions;
		private readonly CxxTableId lowLevelTableId;

		public CalculatedColumnProducerContext(DataTable sourceTable, IEnumerable<DataColumnReference> columns, IEnumerable<PropertyReference> documentProperties, IEnumerable<PropertyReference> tableProperties, Dictionary<string, HashSet<QualifiedName>> columnPropertyToColumns, IEnumerable<DataFunctionExpressionNodeReference> expressionNodes)
		{
			// The timing block wraps the whole construction, including the early return.
			using (Timing.BeginBlock("CalculatedColumnProducerContext.Calculate"))
			{
			rowCount = sourceTable.RowCount;
			lowLevelTableId = sourceTable.LowLevelId;

			// On an unresolved reference the constructor returns here, so every dictionary field
			// stays null. Only the table id and row count are then set, and AreEqual and
			// GetHashCode are written to cope with that.
			if (!ValidateReferences(columns, documentProperties, tableProperties))
			{
				return;
			}

			hashedFunctionDefinitions = new Dictionary<string, HashValue>();

			foreach (var expressionReference in expressionNodes)
			{
				if (expressionReference.HasReference)
				{
					// When two nodes refer to the same name, the later one overwrites the earlier
					// hash.
					hashedFunctionDefinitions[expressionReference.Reference.Value.Name] = expressionReference.ComputeHashValue();
				}
			}

			this.columns = new SortedDictionary<string, string>();
			// Columns with neither a low-level implementation nor a hierarchy implementation are
			// left out of the map. Add throws if two references share a column name.
			foreach (DataColumnReference d in columns)
			{
				var column = d.Reference;
				var cxxDataColumn = column.ImplementationColumn;
				var hierarchyColumnImpl = column.AsHierarchyColumnImpl();
				if (cxxDataColumn != null)
				{
					this.columns.Add(column.Properties.Name, cxxDataColumn.Id.LowLevelRepresentation);
				}
				else if (hierarchyColumnImpl != null)
				{
					// A hierarchy with no table id falls back to a default-constructed CxxTableId,
					// so the entry is still recorded.
					var hierarchyTableId = hierarchyColumnImpl.CxxDataHierarchyImpl.HierarchyTableId ?? new CxxTableId();
					this.columns.Add(column.Properties.Name, hierarchyTableId.LowLevelRepresentation);
				}
			}

			hashedDocumentProperties = new Dictionary<string, HashValue>();
			foreach (PropertyReference d in documentProperties)
			{
				var property = d.ManagedDataProperty.Metadata;
				var hvb = HashValueBuilder.CreateHashValueBuilder();
				DataPropertyReference.AddDataPropertyValue(d.ManagedDataProperty.Value, hvb);
				hashedDocumentProperties.Add(property.Name, hvb.Build());
			}

			hashedTableProperties = new Dictionary<string, HashValue>();
			// Collects table property names that occur more than once. The first pass keeps only
			// the first occurrence's hash.
			var dupleTableProperties = new HashSet<string>();

			foreach (PropertyReference d in tableProperties)
			{
				var property = d.ManagedDataProperty.Metadata;

				if (!hashedTableProperties.ContainsKey(property.Name))
				{
					var hvb = HashValueBuilder.CreateHashValueBuilder();
					DataPropertyReference.AddDataPropertyValue(d.ManagedDataProperty.Value, hvb);
					hashedTableProperties.Add(property.Name, hvb.Build());
				}
				else
				{
					dupleTableProperties.Add(property.Name);
				}
			}

			// Each repeated name is rehashed from all of its occurrences, in enumeration order,
			// into one builder, and that hash replaces the single-value hash. For example, A=1
			// then A=2 first stores hash(1), then hash(1,2). This second pass enumerates
			// tableProperties again.
			foreach (var propName in dupleTableProperties)
			{
				var hvb = HashValueBuilder.CreateHashValueBuilder();
				foreach (var propertyReference in tableProperties)
				{
					if (propertyReference.ManagedDataProperty.Metadata.Name == propName)
					{
						DataPropertyReference.AddDataPropertyValue(propertyReference.ManagedDataProperty.Value, hvb);
					}
				}
				hashedTableProperties[propName] = hvb.Build();
			}

			hashedColumnProperties = new Dictionary<string, HashValue>();

			// Column property definitions are looked up in the DataManager registry of the source
			// table's context.
			DataPropertyRegistry columnPropertyRegistry = sourceTable.Context.GetService<DataManager>().Properties;
			foreach (KeyValuePair<string, HashSet<QualifiedName>> referencedColumnProperties in columnPropertyToColumns)
			{
				HashValueBuilder hvb = HashValueBuilder.CreateHashValueBuilder();
				string name = referencedColumnProperties.Key;
				DataProperty property;
				// Names of referenced columns that are not in the source table add nothing to the
				// builder.
				if (columnPropertyRegistry.TryGetProperty(DataPropertyClass.Column, name, out property))
				{
					foreach (QualifiedName usedColumn in referencedColumnProperties.Value)
					{
						DataColumn col;
						if (sourceTable.Columns.TryGetValue(usedColumn.Name, out col))
						{
							object val = col.Properties.GetProperty(property.Name);

							// Formatter and Comparer values get their own hashing, and their names
							// are matched case-insensitively. Every other property value is hashed
							// through DataPropertyReference.
							if (property.Name.Equals("Formatter", StringComparison.OrdinalIgnoreCase))
							{
								AddFormatterHashCode(val, hvb);
							}
							else if (property.Name.Equals("Comparer", StringComparison.OrdinalIgnoreCase))
							{
								AddComparerHashCode(val, col.DataType, hvb);
							}
							else
							{
								DataPropertyReference.AddDataPropertyValue(val, hvb);
							}
						}
					}
				}
				else
				{
					// A property missing from the registry gets a fresh random Guid, so its hash
					// differs on every construction and the context never equals another.
					hvb.Add(Guid.NewGuid());
				}

				hashedColumnProperties.Add(name, hvb.Build());
			}
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private CalculatedColumnProducerContext(SerializationInfo info, StreamingContext context)
				: base(info, context)
		{
			rowCount = info.GetInt32("RowCount");

			// The persisted version decides which keys are present in the stream.
			PersistenceVersionAttribute version = context.GetPersistedVersion(info, typeof(CalculatedColumnProducerContext));

			hashedColumnProperties = (Dictionary<string, HashValue>)info.GetValue("HashedColumnProperties", typeof(Dictionary<string, HashValue>));
			hashedDocumentProperties = (Dictionary<string, HashValue>)info.GetValue("HashedDocumentProperties", typeof(Dictionary<string, HashValue>));
			hashedTableProperties = (Dictionary<string, HashValue>)info.GetValue("HashedTableProperties", typeof(Dictionary<string, HashValue>));
			columns = (SortedDictionary<string, string>)info.GetValue("Columns", typeof(SortedDictionary<string, string>));
			lowLevelTableId = new CxxTableId(info.GetString("LowLevelTableId"));

			// Streams written before version 14.0 carry no function definitions, so an empty map
			// is used instead of a failing lookup.
			if (version.IsLessThan(14, 0))
			{
				hashedFunctionDefinitions = new Dictionary<string, HashValue>();
			}
			else
			{
				hashedFunctionDefinitions = (Dictionary<string, HashValue>)info.GetValue("HashedFunctionDefinitions", typeof(Dictionary<string, HashValue>));
			}
		}

		public override bool IsPrivate => true;

		/// <summary>
		/// Cheap scalar checks run before the dictionary comparisons.
		/// </summary>
		public override bool Equals(ColumnProducerContext other)
		{
			CalculatedColumnProducerContext that = other as CalculatedColumnProducerContext;
			if (that == null)
			{
				return false;
			}

			if (!lowLevelTableId.Equals(that.lowLevelTableId))
			{
				return false;
			}

			if (rowCount != that.rowCount)
			{
				return false;
			}

			if (!AreEqual(columns, that.columns))
			{
				return false;
			}

			if (!AreEqual(hashedColumnProperties, that.hashedColumnProperties))
			{
				return false;
			}

			if (!AreEqual(hashedDocumentProperties, that.hashedDocumentProperties))
			{
				return false;
			}

			if (!AreEqual(hashedTableProperties, that.hashedTableProperties))
			{
				return false;
			}

			if (!AreEqual(hashedFunctionDefinitions, that.hashedFunctionDefinitions))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks if two specified Dictionaries hold the same keys with equal values.
		/// </summary>
		/// <typeparam name="TKey">The type of the keys in the Dictionary.</typeparam>
		/// <typeparam name="TValue">The type of they values in the Dictionary.</typeparam>
		/// <param name="thisDict">The first dictionary to compare.</param>
		/// <param name="thatDict">The second dictionary to compare.</param>
		/// <returns>True if the Dictionaries are equal otherwise false.</returns>
		private static bool AreEqual<TKey, TValue>(IDictionary<TKey, TValue> thisDict, IDictionary<TKey, TValue> thatDict)
		{
			// Two null dictionaries count as equal, which happens when both contexts skipped
			// construction after failed validation. A null dictionary against a non-null one is
			// never equal.
			if (thisDict == null || thatDict == null)
			{
				return thisDict == null && thatDict == null;
			}

			if (thisDict.Count != thatDict.Count)
			{
				return false;
			}

			foreach (TKey key in thisDict.Keys)
			{
				TValue value;
				// Each key of the first dictionary must exist in the second with an equal value.
				// Because the counts already match, this proves both hold the same set of keys.
				if (thatDict.TryGetValue(key, out value) && value.Equals(thisDict[key]))
				{
					continue;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false if any column reference is null or unresolved, or if any document or table
		/// property reference is unresolved. Once the result is false, the later checks are
		/// skipped.
		/// </summary>
		private static bool ValidateReferences(IEnumerable<DataColumnReference> columns, IEnumerable<PropertyReference> documentProperties, IEnumerable<PropertyReference> tableProperties)
		{
			var result = true;
			foreach (var columnReference in columns)
			{
				if (columnReference == null || columnReference.HasReference == false)
				{
					result = false;
					break;
				}
			}

			if (result)
			{
				result = ValidatePropertyReferences(documentProperties);
			}

			if (result)
			{
				result = ValidatePropertyReferences(tableProperties);
			}

			return result;
		}

		private static bool ValidatePropertyReferences(IEnumerable<PropertyReference> propertyReferences)
		{
			foreach (PropertyReference propertyReference in propertyReferences)
			{
				if (propertyReference.HasReference == false)
				{
					return false;
				}
			}
			return true;
		}

		private static int CompareKeys<TKey, TValue>(KeyValuePair<TKey, TValue> first, KeyValuePair<TKey, TValue> second) where TKey : IComparable<TKey>
		{
			return first.Key.CompareTo(second.Key);
		}

		/// <summary>
		/// Copies the pairs into a list sorted by key, so the hash does not depend on the
		/// dictionary's enumeration order.
		/// </summary>
		private static IEnumerable<KeyValuePair<TKey, TValue>> SortByKey<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> hashValues) where TKey : IComparable<TKey>
		{
			var sortables = new List<KeyValuePair<TKey, TValue>>(hashValues);
			sortables.Sort(CompareKeys);
			return sortables;
		}

		private static void AddFormatterHashCode(object propertyValue, HashValueBuilder hvb)
		{
			DataFormatterBase formatter = propertyValue as DataFormatterBase;

			// A value that is not a DataFormatterBase gets a random Guid, so such a column never
			// matches a previous context.
			if (formatter == null)
			{
				hvb.Add(Guid.NewGuid().ToByteArray());
				return;
			}

			formatter.AddToHashValue(hvb);
		}

		private static void AddComparerHashCode(object propertyValue, DataType dataType, HashValueBuilder hvb)
		{
			//Check if the comparator is default.
			if (dataType.DefaultComparer.Equals(propertyValue))
			{
				hvb.Add("default comparer");
				return;
			}

			// The visitor dispatches on the column's data type. A ListComparer of that element
			// type contributes its own hash, and any other comparer falls through to a random
			// Guid.
			var visitor = new AddComparerHashCodeVisitor(hvb, propertyValue);
			if (dataType.Accept(visitor))
				return;

			hvb.Add(Guid.NewGuid().ToByteArray());
		}

		private class AddComparerHashCodeVisitor : DataTypeVisitorAdapter<bool>
		{
			private readonly HashValueBuilder hvb;
			private readonly object propertyValue;

			public AddComparerHashCodeVisitor(HashValueBuilder hvb, object propertyValue)
			{
				this.hvb = hvb;
				this.propertyValue = propertyValue;
			}

			/// <summary>
			/// T is the element type chosen by the data type. The method returns true only when the
			/// property value is a ListComparer of exactly that T.
			/// </summary>
			protected override bool Visit<T>(DataType dataType)
			{
				ListComparer<T> comparer = propertyValue as ListComparer<T>;
				if (comparer != null)
				{
					comparer.AddToHashValue(hvb);
					return true;
				}
				return false;
			}
		}

		public override bool Equals(object obj)
		{
			// A non-context argument becomes null, which the typed Equals rejects.
			return Equals(obj as ColumnProducerContext);
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = " It would make the code less readable to split the method into several functions.")]
		public override int GetHashCode()
		{
			// Seeded with 23, then each field is folded in by multiplying the running hash by 37
			// and adding the field's hash.
			int hash = 23;

			hash = (hash * 37) + lowLevelTableId.GetHashCode();
			hash = (hash * 37) + rowCount.GetHashCode();
			// When validation failed, every dictionary is null and only the table id and row count
			// contribute. This matches Equals, which treats those null dictionaries as equal.
			if (columns != null)
			{
				// The columns map is already sorted, so it needs no SortByKey.
				foreach (var column in columns)
				{
					hash = (hash * 37) + column.Key.GetHashCodeOrdinal();

					hash = (hash * 37) + column.Value.GetHashCodeOrdinal();
				}

				foreach (var hashValue in SortByKey(hashedColumnProperties))
				{
					string propName = hashValue.Key;
					hash = (hash * 37) + propName.GetHashCodeOrdinal();

					HashValue val = hashValue.Value;
					hash = (hash * 37) + val.GetHashCode();
				}

				foreach (var hashValue in SortByKey(hashedDocumentProperties))
				{
					string propName = hashValue.Key;
					hash = (hash * 37) + propName.GetHashCodeOrdinal();

					HashValue val = hashValue.Value;
					hash = (hash * 37) + val.GetHashCode();
				}

				foreach (var hashValue in SortByKey(hashedTableProperties))
				{
					string propName = hashValue.Key;
					hash = (hash * 37) + propName.GetHashCodeOrdinal();

					HashValue val = hashValue.Value;
					hash = (hash * 37) + val.GetHashCode();
				}

				foreach (var hashValue in SortByKey(hashedFunctionDefinitions))
				{
					string defName = hashValue.Key;
					hash = (hash * 37) + defName.GetHashCodeOrdinal();

					HashValue val = hashValue.Value;
					hash = (hash * 37) + val.GetHashCode();
				}
			}

			return hash;
		}

		/// <summary>
		/// The key names written here must match those read in the serialization constructor.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("LowLevelTableId", lowLevelTableId.LowLevelRepresentation);
			info.AddValue("RowCount", rowCount);
			info.AddValue("Columns", columns);
			info.AddValue("HashedColumnProperties", hashedColumnProperties);
			info.AddValue("HashedDocumentProperties", hashedDocumentProperties);
			info.AddValue("HashedTableProperties", hashedTableProperties);
			info.AddValue("HashedFunctionDefinitions", hashedFunctionDefinitions);
		}
	}
}
