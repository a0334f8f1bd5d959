/*
 * Orders member references by ordinal comparison of unique names, e.g. "[A]" before "[a]",
 * whatever the culture.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	internal sealed class HierarchyMembersLexicalSorter : IComparer<HierarchyMemberReference>
	{
		public int Compare(HierarchyMemberReference x, HierarchyMemberReference y)
		{
			return String.CompareOrdinal(x.UniqueName, y.UniqueName);
		}
	}
}
