/*
 * Keeps OLE DB import settings whose connection string loses selected keys when saved, and which
 * carry a document title through serialization. Both public constructors seed the removal list
 * with "User ID" and "Password"; the second one appends caller-supplied keys. GetObjectData writes
 * the connection string, the key list and the title, stripping the listed keys only for
 * persistence serialization. The deserialization constructor reads the same three values back and
 * passes the stored connection string to InitConnectionString.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using StreamingContext = System.Runtime.Serialization.StreamingContext;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// This class is needed to remove specific username and password fields from the oledb connection string when serializing
	/// and to persist the document title in an invisible way so that we can reset the oledb connection string for the administrator
	/// to be the ones saved to file.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class OleDbDataSourceSettings : DatabaseDataSourceSettings, ISerializable
	{
		/// <summary>
		/// Keys removed from the connection string on persistence; this list is itself serialized,
		/// so keys added at construction survive a save and load.
		/// </summary>
		private List<string> nonPersistableEntries;

		private string title = string.Empty;

		public OleDbDataSourceSettings(string connectionString, string sqlStatement) : base("System.Data.OleDb", connectionString, sqlStatement)
		{
			InitNonPersistableEntries();
		}

		/// <summary>
		/// Creates an instance of OleDbDataSourceSettings with specified non persistable entries.
		/// </summary>
		public OleDbDataSourceSettings(string connectionString, string sqlStatement, string[] nonPersistableEntries, bool enableAllowSavingCredentials)
			: base("System.Data.OleDb", connectionString, sqlStatement, false, enableAllowSavingCredentials)
		{
			InitNonPersistableEntries();
			// A null array throws here. Duplicates of the default keys are kept, and they are
			// harmless because removing an absent key has no effect.
			foreach (string nonPersistableEntry in nonPersistableEntries)
			{
				this.nonPersistableEntries.Add(nonPersistableEntry);
			}
		}

		private void InitNonPersistableEntries()
		{
			this.nonPersistableEntries = new List<string>();
			this.nonPersistableEntries.Add("User ID");
			this.nonPersistableEntries.Add("Password");
		}
		
		/// <summary>
		/// Sets/gets the internal Document title.
		/// </summary>
		public string DocumentTitle
		{
			get => this.title;
			set => this.title = value;
		}

		/// <summary>
		/// Special constructor for the deserialization process
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected OleDbDataSourceSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Value names must match those written in GetObjectData; a stream without them makes
			// the SerializationInfo getters throw.
			nonPersistableEntries = (List<string>)info.GetValue("NonPersistableEntries", typeof(List<string>));

			string connectionString = info.GetString("OleDbConnectionString");

			// The string passed here is the one that was saved, so after a persistence round trip
			// it lacks the stripped credential keys.
			InitConnectionString(connectionString);
			title = info.GetString("Title");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			var text = ConnectionString;
			// Other serialization contexts keep the full connection string, credentials included.
			if (context.IsPersistenceSerialization() && nonPersistableEntries != null)
			{
				var sb = new OleDbConnectionStringBuilder(ConnectionString);
				foreach (string entry in nonPersistableEntries)
				{
					// For example, "Data Source=x;User ID=u;Password=p" comes out as "Data
					// Source=x". Keys that are not present are skipped without error.
					sb.Remove(entry);
				}
				 text = sb.ToString();
			}

			info.AddValue("OleDbConnectionString", text, typeof(string));
			info.AddValue("NonPersistableEntries", nonPersistableEntries, typeof(List<string>));
			info.AddValue("Title", title, typeof(string));
		}
	}
}
