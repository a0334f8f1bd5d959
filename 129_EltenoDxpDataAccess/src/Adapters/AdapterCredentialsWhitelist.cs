using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// A whitelist which defines which data source is allowed to use a credentials profile.
	/// </summary>
	internal sealed class AdapterCredentialsWhitelist
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(AdapterCredentialsWhitelist));

		/// <summary>
		/// With no entries, IsAllowed lets every data source use the profile.
		/// </summary>
		public static readonly AdapterCredentialsWhitelist Empty = new AdapterCredentialsWhitelist(Array.Empty<Entry>());

		/// <summary>
		/// A whitelist entry.
		/// </summary>
		public sealed class Entry
		{
			/// <summary>
			/// Initializes instances of type <see cref="Entry"/>.
			/// </summary>
			/// <param name="typeId">The connector type identifier to which the entry applies.</param>
			/// <param name="serverRegex">The server regular expression to which the entry applies.</param>
			public Entry(string typeId, string serverRegex)
			{
				TypeId = typeId;
				if (serverRegex != null)
				{
					// The pattern must match the whole server name (checked in IsMatch), matching
					// ignores case, and an invalid pattern throws here at construction.
					ServerRegex = new Regex(serverRegex, RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
				}
			}

			/// <summary>
			/// Gets the connector type identifier to which the current entry applies.
			/// </summary>
			public string TypeId { get; }

			/// <summary>
			/// Gets the server regular expression to which the entry applies.
			/// </summary>
			public Regex ServerRegex { get; }

			/// <summary>
			/// Returns a string that represents the current entry.
			/// </summary>
			/// <returns>A <see cref="string"/> that represents the current entry.</returns>
			public override string ToString()
				=> $"TypeId: '{TypeId}', Server pattern: '{ServerRegex}'";
		}
		private readonly IReadOnlyList<Entry> entries;

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterCredentialsWhitelist"/> type.
		/// </summary>
		/// <param name="entries">The list of entries to populate the whitelist with.</param>
		public AdapterCredentialsWhitelist(IEnumerable<Entry> entries)
		{
			// Copied once so later changes to the source sequence do not alter the whitelist.
			this.entries = entries.ToList();
		}

		internal bool IsAllowed(AdapterCredentialsContext context)
		{
			if (!entries.Any())
			{
				return true;
			}

			Logger.DebugFormat("Checking whether any entry matches context {0}.", context);

			// Entries are alternatives: one matching entry is enough to allow the context.
			var entry = entries.FirstOrDefault(t => IsMatch(t, context));
			if (entry != null)
			{
				Logger.DebugFormat("Found match: {0}.", entry);
				return true;
			}

			return false;
		}

		private static bool IsMatch(Entry entry, AdapterCredentialsContext context)
		{
			// A null TypeId on the entry matches every connector type; the name comparison ignores
			// case.
			if (entry.TypeId != null && !context.TypeId.Name.Equals(entry.TypeId, StringComparison.OrdinalIgnoreCase))
			{
				Logger.DebugFormat("Current type ID '{0}' does not match required '{1}'.", context.TypeId, entry.TypeId);
				return false;
			}

			// Gives better control compared to the normal wildcard operators in Elteno.
			if (entry.ServerRegex != null && context.ServerName != null)
			{
				var match = entry.ServerRegex.Match(context.ServerName);
				// Requires the match to span the whole name, e.g. pattern "db" against "db01"
				// finds a match of length 2, not 4, so it is rejected.
				var result = match.Success && match.Length == context.ServerName.Length;
				if (!result)
				{
					Logger.DebugFormat("Current server name '{0}' does not match required regex '{1}'.", context.ServerName, entry.ServerRegex);
				}

				return result;
			}

			// Reached when the entry has no pattern or the context has no server name, so the
			// server check is skipped.
			return true;
		}
	}
}
