/*
 * Registers the SSAS connection dialog with the add-in's views and registers a preference that
 * remembers recently used SSAS connections. The preference keeps a list of at most eight entries,
 * newest first, with one entry per server name, compared ignoring case. Each lookup searches that
 * list by server name and returns the stored value, or null when the server is not listed. AddUsed
 * builds a new list and assigns it back through the preference property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Adapters.Ssas;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Forms.Data.Adapters.Ssas
{
	internal class FormsAddIn : AddIn
	{
		protected override void RegisterViews(ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);
			registrar.Register(typeof(Form), typeof(SsasAdapterViewModel), typeof(SsasConnectionDialog));
		}

		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<MostRecentSsasServers>();
		}
	}

	[PersistenceVersion(1, 0)]
	internal sealed class MostRecentSsasServers : CustomPreference
	{
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		/// <summary>
		/// Returns a fresh list of names in stored order, so changing it does not alter the
		/// preference.
		/// </summary>
		public IList<string> MostRecentServers => mostRecentlyUsed.Value.Select(x => x.ServerName).ToList();

		public override string Category => "Adapters";

		public override string SubCategory => "MostRecentSsasServers";

		public MostRecentSsasServers()
		{
			mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentSsasServers", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		public bool? GetMostRecentIntegratedSecuritySettingOnServer(string server)
		{
			// The result is null only when no entry matches the server, since IntegratedSecurity
			// itself is never null.
			return mostRecentlyUsed.Value.FirstOrDefault((RecentServer x) => x.ServerName.Equals(server, StringComparison.OrdinalIgnoreCase))?.IntegratedSecurity;
		}

		public string GetMostRecentDatabaseOnServer(string server)
		{
			return mostRecentlyUsed.Value.FirstOrDefault((RecentServer x) => x.ServerName.Equals(server, StringComparison.OrdinalIgnoreCase))?.DatabaseName;
		}

		public string GetMostRecentCubeOnServer(string server)
		{
			return mostRecentlyUsed.Value.FirstOrDefault((RecentServer x) => x.ServerName.Equals(server, StringComparison.OrdinalIgnoreCase))?.CubeName;
		}

		public int? GetMostRecentLocaleIdentifierOnServer(string server)
		{
			return mostRecentlyUsed.Value.FirstOrDefault((RecentServer x) => x.ServerName.Equals(server, StringComparison.OrdinalIgnoreCase))?.LocaleIdentifier;
		}

		public void AddUsed(SsasAdapterBuilder builder, string userName)
		{
			IEnumerable<RecentServer> value = mostRecentlyUsed.Value;
			RecentServer recentServer = new RecentServer(builder, userName);
			// Any older entry for the same server is removed, so that server keeps only its newest
			// settings.
			IEnumerable<RecentServer> second = from x in value
				where !x.ServerName.Equals(builder.ServerName, StringComparison.OrdinalIgnoreCase)
				select x;
			// For example, [A, B] plus a new "a" becomes [a, B], with the old A gone.
			value = new RecentServer[1] { recentServer }.Concat(second);
			// Take keeps the first eight entries and so drops the oldest ones.
			mostRecentlyUsed.Value = value.Take(MaxItemCount).ToList();
		}

		[Serializable]
		[PersistenceVersion(1, 1)]
		internal class RecentServer
		{
			public RecentServer(SsasAdapterBuilder builder, string userName)
			{
				if (builder != null)
				{
					ServerName = builder.ServerName;
					IntegratedSecurity = builder.IntegratedSecurity;
					// A null user name is stored as an empty string.
					UserName = userName ?? string.Empty;
					DatabaseName = builder.DatabaseName;
					CubeName = builder.CubeName;
					LocaleIdentifier = builder.LocaleIdentifier;
				}
			}

			/// <summary>
			/// Passing null to the other constructor leaves every property at its default value.
			/// </summary>
			public RecentServer()
				: this(null, null)
			{
			}

			public string ServerName { get; }

			public bool IntegratedSecurity { get; }

			public string UserName { get; }

			public string DatabaseName { get; }

			public string CubeName { get; }

			public int? LocaleIdentifier { get; }
		}
	}
}
