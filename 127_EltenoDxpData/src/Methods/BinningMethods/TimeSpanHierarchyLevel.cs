/*
 * Time span hierarchy levels: None is 0, then Days through Milliseconds run from 1 to 5.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Methods.BinningMethods
{
	[PersistenceVersion(21, 0)]
	[Serializable]
	internal enum TimeSpanHierarchyLevel
	{
		None = 0,
		Days,
		Hours,
		Minutes,
		Seconds,
		Milliseconds
	}
}
