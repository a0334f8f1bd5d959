using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.BigQuery
{
	/// <summary>
	/// The external project lists most recently used in the BigQuery connection dialog, newest
	/// first, each as the joined text the dialog shows (for example "a, b").
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class MruExternalBigQueryProjects : CustomPreference
	{
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<string>> mostRecentlyUsed;

		public MruExternalBigQueryProjects()
		{
			mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<string>>("MostRecentExternalBigQueryProjects", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<string>()));
		}

		public override string Category
		{
			get { return "Adapters"; }
		}

		public override string SubCategory
		{
			get { return "MostRecentExternalBigQueryProjects"; }
		}

		/// <summary>
		/// The remembered lists, newest first.
		/// </summary>
		public IList<string> MostRecentExternalProjects
		{
			get { return mostRecentlyUsed.Value.ToList(); }
		}

		/// <summary>
		/// Puts the list first, drops an older equal entry (ignoring case) and keeps at most eight.
		/// </summary>
		public void AddUsed(string externalProjects)
		{
			var newList = new[] { externalProjects }.Concat(mostRecentlyUsed.Value.Where(x => !string.Equals(x, externalProjects, StringComparison.OrdinalIgnoreCase)));
			mostRecentlyUsed.Value = newList.Take(MaxItemCount).ToList();
		}
	}
}
