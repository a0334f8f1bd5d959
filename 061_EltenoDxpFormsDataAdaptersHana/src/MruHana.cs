/*
 * Keeps a list of up to eight recently used HANA servers, each with the connection settings last
 * used for it, stored as a preference with server persistence scope and single-user usage. AddUsed
 * moves the given server to the front, and each getter finds a server by name, ignoring case.
 * Every getter except GetLanguage returns null when the server has no entry, so callers can tell a
 * server with no entry from a stored false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Hana;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Hana
{
	[PersistenceVersion(1, 0)]
	internal sealed class MruHana : CustomPreference
	{
		/// <summary>
		/// Cap on the list length. Adding a ninth distinct server drops the entry at the end, which
		/// is the one used longest ago.
		/// </summary>
		private const int MaxItemCount=8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		public MruHana()
		{
			// The default is an empty list, so the getters see no entries until AddUsed runs.
			mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentHana", "1.1", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		public override string Category
		{
			get { return "Adapters"; }
		}

		public IList<string> MostRecentServers
		{
			get { return mostRecentlyUsed.Value.Select(x => x.Server).ToList(); }
		}


		public override string SubCategory
		{
			get { return "MostRecentHana"; }
		}

		public void AddUsed(string server, string authenticationMode, string typeOfConnectionData, bool useSsl, bool includeSystemSchemas, bool useDisplayName, string language)
		{
			IEnumerable<RecentServer> servers = mostRecentlyUsed.Value;
			RecentServer currentServer = new RecentServer{ Server= server, AuthenticationMode = authenticationMode, TypeOfConnectionData = typeOfConnectionData, UseSsl = useSsl, IncludeSystemSchemas = includeSystemSchemas, UseDisplayName = useDisplayName, LanguageCode= language};
			// This drops any earlier entry for the same name, so "HOST" replaces "host" instead of
			// adding a second entry.
			IEnumerable<RecentServer> otherServers = servers.Where(x => !x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			// Example: with [A, B, C], calling AddUsed("b") yields [b, A, C], with the settings
			// just passed.
			servers = new RecentServer[] { currentServer }.Concat(otherServers);
			// ToList runs the deferred query over the old list before Value is replaced with the
			// new list.
			mostRecentlyUsed.Value = servers.Take(MaxItemCount).ToList();
		}

		public HanaAuthenticationType GetAuthenticationModeOnServer(string server)
		{
			var match = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			if (match == null)
				return null;
			// The stored authentication mode is a type name string, turned back into a
			// HanaAuthenticationType here.
			return HanaAuthenticationType.FromTypeName(match.AuthenticationMode);
		}

		public HanaTypeOfConnectionData GetTypeOfConnectionData(string server)
		{
			var match = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			if (match == null)
				return null;
			return HanaTypeOfConnectionData.FromTypeName(match.TypeOfConnectionData);
		}

		public bool? GetUseSsl(string server)
		{
			var match = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			if (match == null)
				return null;
			return match.UseSsl;
		}

		public bool? GetIncludeSystemSchemas(string server)
		{
			var match = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			if (match == null)
				return null;
			return match.IncludeSystemSchemas;
		}

		public bool? GetUseDisplayName(string server)
		{
			var match = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			if (match == null)
				return null;
			return match.UseDisplayName;
		}

		public string GetLanguage(string server)
		{
			var match = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			// Null here can mean either that the server has no entry or that its entry stored a
			// null language.
			return match?.LanguageCode;
		}
		#region Serialization

		[Serializable]
		[PersistenceVersion(1, 1)]
		internal class RecentServer
		{
			public string Server { get; set; }
			public string AuthenticationMode { get; set; }
			public string TypeOfConnectionData { get; set; }
			public bool UseSsl { get; set; }
			public bool IncludeSystemSchemas { get; set; }
			public bool UseDisplayName { get; set; }
			public string LanguageCode { get; set; }
		}
		#endregion
	}
}
