/*
 * Orders levels by ascending LevelNumber, e.g. comparing 2 with 5 gives -3.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	internal sealed class LevelNumberComparer : IComparer<HierarchyLevelDefinition>
	{
		public int Compare(HierarchyLevelDefinition x, HierarchyLevelDefinition y)
		{
			return x.LevelNumber - y.LevelNumber;
		}
	}
}
