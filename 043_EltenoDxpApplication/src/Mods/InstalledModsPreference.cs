/*
 * Persists the installed-mod list as one JSON array string in ModPreferences.InstalledMods. A copy
 * is held in threadSafePreferenceValue under a lock on modPreferences, so GetEntries can run on
 * any thread. Reset, Save and Synchronize must run on the application thread, and they refresh
 * that copy from the preference or write it back. InstalledModEntry is the per-mod record,
 * converted to and from a JsonBundle with keys Id, Name, Hash and Origin. Until one of those three
 * methods has run, the copy is null and GetEntries yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using JetBrains.Annotations;

using log4net;

using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// 
	/// Preference:
	/// [ { JSON for an InstalledModEntry }, ...]
	/// 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class InstalledModsPreference : IInstalledModsPreference
	{
		public InstalledModsPreference([NotNull]InternalPreferenceManager preferenceManager)
		{
			modPreferences = preferenceManager.ValidateNotNull().GetPreference<ModPreferences>().ValidateNotNull();
		}

		public static string GetPreferenceJson(IEnumerable<InstalledMod >installedMods)
		{
			return InstalledModEntry.ToJsonArray(installedMods.Select(InstalledModEntry.Create).ToArray());
		}

		/// <summary>
		/// An iterator: nothing runs until it is enumerated. The string is copied under the lock
		/// and parsed outside it; unparsable JSON is logged and yields no entries, and each
		/// malformed element is skipped.
		/// </summary>
		public IEnumerable<InstalledModEntry> GetEntries()
		{
			string v;
			lock (modPreferences)
			{
				v = threadSafePreferenceValue;
			}

			if (!String.IsNullOrEmpty(v))
			{

				JsonBundle[] bundles = null;
				try
				{
					bundles = JsonSerializer.Deserialize<JsonBundle[]>(v);
				}
				catch(ArgumentException ex)
				{
					if (Log.IsWarnEnabled)
					{
						Log.Warn("Failed to read preference value for saved mods: " + v, ex);
					}
				}

				if (bundles != null)
				{
					foreach(var b in bundles)
					{
						var ime = InstalledModEntry.FromJsonBundle(b);
						if (ime == null)
						{
							Log.InfoFormat("Failed to parse installed mod entry: '{0}'", b.ToJson());
						}
						else
						{
							yield return ime;
						}
					}
				}
			}
		}

		public void Reset()
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();

			lock (modPreferences)
			{
				modPreferences.ResetInstalled();
				threadSafePreferenceValue = modPreferences.InstalledMods;
			}
		}

		public void Save(IEnumerable<InstalledMod> installedMods)
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			// The JSON is built before taking the lock, so the lock is held only for the
			// assignment and save.
			var preferenceJson = GetPreferenceJson(installedMods);

			lock (modPreferences)
			{
				threadSafePreferenceValue = preferenceJson;
				// The cached copy and the stored preference are set to the same string, so a later
				// GetEntries sees exactly what was saved.
				modPreferences.InstalledMods = threadSafePreferenceValue;
				modPreferences.Save();
			}
		}

		public void Synchronize()
		{
			lock (modPreferences)
			{
				ApplicationThread.ValidateCurrentThreadIsApplicationThread();

				// Pulls the current preference value into the copy that GetEntries reads.
				threadSafePreferenceValue = modPreferences.InstalledMods;
			}
		}


		public class InstalledModEntry
		{
			public string Hash { get; }
			public string Id { get; }
			public string Name { get; }
			public ModOrigin Origin { get; }

			public static InstalledModEntry Create(InstalledMod installedMod)
			{
				return new InstalledModEntry(installedMod.Id, installedMod.Name, installedMod.Hash, installedMod.Origin);
			}

			/// <summary>
			/// Any missing key or unreadable origin returns null instead of throwing; GetEntries
			/// logs and skips such elements.
			/// </summary>
			public static InstalledModEntry FromJsonBundle(JsonBundle bundle)
			{
				if (!bundle.TryGet("Id", out string modId))
				{
					return null;
				}

				if (!bundle.TryGet("Name", out string name))
				{
					return null;
				}

				if (!bundle.TryGet("Hash", out string modHash))
				{
					return null;
				}

				var modOriginBundle = bundle.GetBundle("Origin");
				if (modOriginBundle == null)
				{
					return null;
				}

				var modOrigin = ModOrigin.FromBundle(modOriginBundle);
				if (modOrigin == null)
				{
					return null;
				}

				return new InstalledModEntry(modId, name, modHash, modOrigin);
			}

			/// <summary>
			/// Joins each entry's JSON with commas inside brackets; no entries give "[]".
			/// </summary>
			public static string ToJsonArray(params InstalledModEntry[] entries)
			{
				var sb = new StringBuilder();
				sb.Append('[');
				var first = true;
				foreach (var e in entries)
				{
					if (!first)
					{
						sb.Append(',');
					}

					sb.Append(e.ToJson());
					first = false;
				}

				sb.Append(']');
				return sb.ToString();
			}

			public string ToJson()
			{
				return new JsonBundle()
					.Add("Id", Id)
					.Add("Name", Name)
					.Add("Hash", Hash)
					.Add("Origin", Origin.ToBundle())
					.ToJson();
			}

			private InstalledModEntry(string modId, string modName, string modHash, ModOrigin modOrigin)
			{
				Id = modId.ValidateNotNullOrEmpty();
				Name = modName.ValidateNotNullOrEmpty();
				Hash = modHash.ValidateNotNullOrEmpty();
				Origin = modOrigin.ValidateNotNull();
			}
		}


		private static readonly ILog Log = LogManager.GetLogger(typeof(InstalledModsPreference));
		private readonly ModPreferences modPreferences;
		private string threadSafePreferenceValue;
	}
}
