/*
 * Holds one data source's SQL: the generated pre-commands, query and post-commands, which stay
 * fixed and are exposed read-only, alongside modified versions that callers edit. Build turns the
 * current state back into an InformationLinkSql, and Equals compares all seven values.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class SqlPart : IEquatable<SqlPart>
	{
		private readonly Guid dataSourceId;
		private readonly List<string> generatedPreCommands;
		private readonly string generatedQuery;
		private readonly List<string> generatedPostCommands;

		/// <summary>
		/// The modified lists are handed out by reference through their properties, so callers edit
		/// them in place, and Build and Equals see those edits.
		/// </summary>
		private  readonly ReplaceableList<string> modifiedPreCommands;
		private readonly ReplaceableList<string> modifiedPostCommands;
		private string modifiedQuery;

		internal SqlPart(InformationLinkSql editableSQL)
		{
			Robustness.ValidateArgumentNotNull("editableSQL", editableSQL);
			dataSourceId = editableSQL.DataSourceId;
			// The generated commands are copied into new lists, so later changes to the source's
			// collections do not reach this part.
			generatedPreCommands = new List<string>(editableSQL.GeneratedPreCommands);
			generatedQuery = editableSQL.GeneratedQuery;
			generatedPostCommands = new List<string>(editableSQL.GeneratedPostCommands);
			modifiedPostCommands = new ReplaceableList<string>(editableSQL.ModifiedPostCommands);
			modifiedPreCommands = new ReplaceableList<string>(editableSQL.ModifiedPreCommands);
			modifiedQuery = editableSQL.ModifiedQuery;
		}

		internal InformationLinkSql Build()
		{
			// Passes the modified values as they stand now, so edits made through ModifiedQuery
			// and the modified command lists are included.
			return new InformationLinkSql(dataSourceId, modifiedQuery, generatedQuery, modifiedPreCommands, generatedPreCommands, modifiedPostCommands, generatedPostCommands);
		}

		public Guid DataSourceId
		{
			get
			{
				return dataSourceId;
			}
		}

		public IList<string> GeneratedPreCommands
		{
			get
			{
				// Returns a read-only wrapper over the live list, so callers cannot change the
				// generated commands through it.
				return generatedPreCommands.AsReadOnly();
			}
		}

		public string GeneratedQuery
		{
			get
			{
				return generatedQuery;
			}
		}

		public IList<string> GeneratedPostCommands
		{
			get
			{
				return generatedPostCommands.AsReadOnly();
			}
		}

		public ReplaceableList<string> ModifiedPreCommands
		{
			get
			{
				return modifiedPreCommands;
			}
		}

		public string ModifiedQuery
		{
			get
			{
				return modifiedQuery;
			}
			set
			{
				modifiedQuery = value;
			}
		}

		public ReplaceableList<string> ModifiedPostCommands
		{
			get
			{
				return modifiedPostCommands;
			}
		}

		public bool Equals(SqlPart other)
		{
			if (other == null)
				return false;

            // Counts are compared first, so the index loops below never read past the end of the
            // other part's lists.
            if (other.dataSourceId != this.dataSourceId
                || other.generatedQuery != this.generatedQuery
                || other.modifiedQuery != this.modifiedQuery
                || other.generatedPostCommands.Count != this.generatedPostCommands.Count
                || other.generatedPreCommands.Count != this.generatedPreCommands.Count
                || other.modifiedPostCommands.Count != this.modifiedPostCommands.Count
                || other.modifiedPreCommands.Count != this.modifiedPreCommands.Count)
				return false;

			// Entries are compared with the string != operator, which is ordinal and
			// case-sensitive. For example, pre-commands a, b and a, B differ at index 1, and the
			// same commands in a different order also differ.
			int index = 0;
			while (index < this.modifiedPostCommands.Count)
			{
				if (this.modifiedPostCommands[index] != other.modifiedPostCommands[index])
					return false;
				index++;
			}
			index = 0;
			while (index < this.modifiedPreCommands.Count)
			{
				if (this.modifiedPreCommands[index] != other.modifiedPreCommands[index])
					return false;
				index++;
			}
			index = 0;
			while (index < this.generatedPostCommands.Count)
			{
				if (this.generatedPostCommands[index] != other.generatedPostCommands[index])
					return false;
				index++;
			}
			index = 0;
			while (index < this.generatedPreCommands.Count)
			{
				if (this.generatedPreCommands[index] != other.generatedPreCommands[index])
					return false;
				index++;
			}
			return true;
		}
	}
}
