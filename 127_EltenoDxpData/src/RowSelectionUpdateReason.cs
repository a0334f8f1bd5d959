/*
 * Why a row selection was updated: nothing, replaced, rows removed, rows added, or a column join.
 * The enum is persisted with implicit values, so member order fixes what is stored.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Data
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(2, 0)]
	internal enum RowSelectionUpdateReason
	{
		None,
		Replaced,
		RowsRemoved,
		RowsAdded,
		ColumnJoin
	}
}
