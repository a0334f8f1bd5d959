/*
 * Maps row indexes between base rows and derived rows in both directions and reports both row
 * counts. The single-index overloads return one int, while the set overloads return IndexSets, so
 * a row that maps to several rows needs the set forms. The map is serializable and is a data cache
 * value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	internal interface IRowIndexMap : IDataCacheValueType, ISerializable
	{
		int BaseRowCount { get; }
		IndexSet GetBaseRowIndexes(int derivedRowIndex);
		IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet);
		int GetBaseRowIndex(int derivedRowIndex);
		int GetDerivedRowIndex(int baseRowIndex);
		IndexSet GetDerivedRowIndexes(int baseRowIndex);
		IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet);
		int DerivedRowCount { get; }
	}
}
