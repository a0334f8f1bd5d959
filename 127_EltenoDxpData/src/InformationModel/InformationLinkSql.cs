using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using EditableSql = Elteno.Dxp.Services.ZalviniaSoapServices.EditableSql;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// Represents the SQL part of an information link.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class InformationLinkSql : ISerializable
	{
		private readonly Guid dataSourceId;
		
		private readonly string modifiedQuery;
		private readonly string generatedQuery;
		
		private readonly List<string> modifiedPreCommands;
		private readonly List<string> generatedPreCommands;
		
		private readonly List<string> modifiedPostCommands;
		private readonly List<string> generatedPostCommands;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="InformationLinkSql"/> class.
		/// </summary>
		/// <param name="dataSourceId">Unique identifier to the datasource</param>
		/// <param name="modifiedQuery">The modified query</param>
		/// <param name="generatedQuery">The generated query</param>
		/// <param name="modifiedPreCommands">The modified pre commands</param>
		/// <param name="generatedPreCommands">The generated pre commands</param>
		/// <param name="modifiedPostCommands">The modified post commands</param>
		/// <param name="generatedPostCommands">The generated post commands</param>
		public InformationLinkSql(Guid dataSourceId, string modifiedQuery, string generatedQuery, IEnumerable<string> modifiedPreCommands, IEnumerable<string> generatedPreCommands, IEnumerable<string> modifiedPostCommands, IEnumerable<string> generatedPostCommands)
		{
			this.dataSourceId = dataSourceId;

			this.modifiedQuery = modifiedQuery;
			this.generatedQuery = generatedQuery;

			// The enumerables are copied into private lists, so later changes by the caller do not
			// reach this object; a null argument here makes the List constructor throw.
			this.modifiedPreCommands = new List<string>(modifiedPreCommands);
			this.generatedPreCommands = new List<string>(generatedPreCommands);

			this.modifiedPostCommands = new List<string>(modifiedPostCommands);
			this.generatedPostCommands = new List<string>(generatedPostCommands);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InformationLinkSql"/> class.
		/// </summary>
		/// <param name="sql">The sql</param>
		[DoNotUseOutsideAssemblyAttribute]
		internal InformationLinkSql(EditableSql sql)
		{
			// Service-side ids are converted to Guid here, and ToInternalEditableSql converts them
			// back the same way.
			dataSourceId = GuidConverter.Convert(sql.dataSourceId);

			modifiedQuery = sql.modifiedQuery;
			generatedQuery = sql.generatedQuery;

			// Command arrays missing from the service object become empty lists, so the getters
			// never return null for an instance built this way.
			modifiedPreCommands = new List<string>();
			if (sql.modifiedPreCommands != null)
			{
				modifiedPreCommands.AddRange(sql.modifiedPreCommands);
			}

			modifiedPostCommands = new List<string>();
			if (sql.modifiedPostCommands != null)
			{
				modifiedPostCommands.AddRange(sql.modifiedPostCommands);
			}

			generatedPreCommands = new List<string>();
			if (sql.generatedPreCommands != null)
			{
				generatedPreCommands.AddRange(sql.generatedPreCommands);
			}

			generatedPostCommands = new List<string>();
			if (sql.generatedPostCommands != null)
			{
				generatedPostCommands.AddRange(sql.generatedPostCommands);
			}
		}

		/// <summary>
		/// Gets the data source id containing the sql.
		/// </summary>
		public Guid DataSourceId
		{
			get { return dataSourceId; }
		}

		/// <summary>
		/// Gets the modified query.
		/// </summary>
		public string ModifiedQuery
		{
			get { return modifiedQuery; }
		}

		/// <summary>
		/// Gets the modified pre commands.
		/// </summary>
		public IEnumerable<string> ModifiedPreCommands
		{
			get { return modifiedPreCommands; }
		}

		/// <summary>
		/// Gets the modified post commands.
		/// </summary>
		public IEnumerable<string> ModifiedPostCommands
		{
			get { return modifiedPostCommands; }
		}

		/// <summary>
		/// Gets the generated query.
		/// </summary>
		public string GeneratedQuery
		{
			get { return generatedQuery; }
		}

		/// <summary>
		/// Gets the generated pre commands.
		/// </summary>
		public IEnumerable<string> GeneratedPreCommands
		{
			get { return generatedPreCommands; }
		}

		/// <summary>
		/// Gets the generated post commands.
		/// </summary>
		public IEnumerable<string> GeneratedPostCommands
		{
			get { return generatedPostCommands; }
		}

		/// <summary>
		/// Adds library dependencies.
		/// </summary>
		/// <param name="dependencies">The dependencies in which to add the dependencies</param>
		public void AddLibraryDependencies(HashSet<Guid> dependencies)
		{
			// Only the data source is a library dependency of the SQL; the commands and queries
			// add nothing.
			dependencies.Add(dataSourceId);
		}

		/// <summary>
		/// Converts self to internal editable SQL.
		/// </summary>
		/// <returns>The internal editable SQL</returns>
		[DoNotUseOutsideAssemblyAttribute]
		internal EditableSql ToInternalEditableSql()
		{
			EditableSql result = new EditableSql();

			result.dataSourceId = GuidConverter.Convert(dataSourceId);
			
			// Only the modified query and modified commands are copied to the service object; the
			// generated query and generated commands are not sent.
			result.modifiedQuery = modifiedQuery;

			// These lists are always assigned by the constructors, so the null checks matter only
			// if deserialized data held a null list.
			if (modifiedPreCommands != null)
			{
				result.modifiedPreCommands = modifiedPreCommands.ToArray();
			}

			if (modifiedPostCommands != null)
			{
				result.modifiedPostCommands = modifiedPostCommands.ToArray();
			}

			return result;
		}

		#region Serialization

		/// <summary>
		/// Initializes a new instance of the <see cref="InformationLinkSql"/> class.
		/// </summary>
		/// <param name="info">The serialization information</param>
		/// <param name="context">The streaming context</param>
		protected InformationLinkSql(SerializationInfo info, StreamingContext context)
		{
			// Ids read back from storage pass through the redirector held in the streaming
			// context, so a saved data source id can be mapped to a different library entry on
			// load.
			LibraryEntryRedirector redirector = LibraryEntryRedirector.GetRedirector(context);

			dataSourceId = redirector.Redirect((Guid)info.GetValue("dataSourceId", typeof(Guid)));

			// Values are looked up by name, so the order here need not match GetObjectData, but
			// each name must match the one used when writing.
			generatedPreCommands = (List<string>)info.GetValue("generatedPreCommands", typeof(List<string>));
			generatedPostCommands = (List<string>)info.GetValue("generatedPostCommands", typeof(List<string>));

			modifiedQuery = info.GetString("modifiedQuery");
			generatedQuery = info.GetString("generatedQuery");

			modifiedPreCommands = (List<string>)info.GetValue("modifiedPreCommands", typeof(List<string>));
			modifiedPostCommands = (List<string>)info.GetValue("modifiedPostCommands", typeof(List<string>));
		}


		/// <summary>
		/// The implementation of ISerializable.GetObjectData
		/// </summary>
		/// <param name="info">The serialization information</param>
		/// <param name="context">The streaming context</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// These key names make up the stored format read by the deserialization constructor;
			// renaming one breaks loading of earlier saved data.
			info.AddValue("dataSourceId", dataSourceId);

			info.AddValue("modifiedQuery", modifiedQuery);
			info.AddValue("generatedQuery", generatedQuery);

			info.AddValue("modifiedPreCommands", modifiedPreCommands);
			info.AddValue("generatedPreCommands", generatedPreCommands);

			info.AddValue("modifiedPostCommands", modifiedPostCommands);
			info.AddValue("generatedPostCommands", generatedPostCommands);
		}

		#endregion
	}
}
