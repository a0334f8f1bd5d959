/*
 * Stores, as a server-scoped preference used at group level, the list of aggregation names to
 * offer in the top-level aggregation menu, falling back to a fixed list of ten names, and hands it
 * out as a case-insensitive set.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.Computations
{
	[PersistenceVersion(7, 0)]
	internal class AggregationMenuSettings : PreferenceBase
	{
		private readonly PreferenceProperty<string[]> aggregationsToShow;

        public AggregationMenuSettings()
		{
			this.aggregationsToShow = base.AddPreference(new PreferenceProperty<string[]>("AggregationsToShow", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.GroupOnly, new PreferenceProperty<string[]>.DefaultValueCalculatorCallback(DefaultAggregationsToShow)));
		}

		public override string Category
		{
			get
			{
				return "AggregationMenu";
			}
		}

		public override string SubCategory
		{
			get
			{
				return "AggregationsInTopLevelMenu";
			}
		}

		public HashSet<string> AggregationsToShow
		{
			get
			{
				// A new set is built on each read, so callers can change it without touching the
				// stored array; OrdinalIgnoreCase merges names that differ only in case, and null
				// or empty entries are dropped.
				HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (string item in this.aggregationsToShow.Value)
				{
					if (!String.IsNullOrEmpty(item))
					{
						set.Add(item);
					}
				}

				return set;
			}
		}

		private static string[] DefaultAggregationsToShow()
		{
			return new List<string>
			{
				"Sum",
				"Count",
				"Avg",
				"UniqueCount",
				"Min",
				"Max",
				"Median",
				"StdDev",
				"StdErr",
				"Var"
			}.ToArray();
		}
	}
}
