/*
 * Holds the SQL of an information link as an ordered list of SqlPart objects, one per
 * InformationLinkSql given, and compares two instances part by part in order.
 */
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class Sql : IEnumerable<SqlPart>, System.IEquatable<Sql>
	{
		readonly List<SqlPart> parts;

		internal Sql()
			: this(new List<InformationLinkSql>())
		{
		}

		internal Sql(IEnumerable<InformationLinkSql> informationLinkSqlParts)
		{
			Robustness.ValidateArgumentNotNull("informationLinkSqlParts", informationLinkSqlParts);
			parts = new List<SqlPart>();
			foreach (InformationLinkSql editableSQL in informationLinkSqlParts)
			{
				parts.Add(new SqlPart(editableSQL));
			}
		}

		internal Sql(Sql other)
		{
			parts = new List<SqlPart>();

			// Each part is rebuilt from its current state through Build, so the copy carries the
			// source's edits, but setting ModifiedQuery on a copied part does not change the
			// source part.
			foreach (SqlPart otherPart in other)
				parts.Add(new SqlPart(otherPart.Build()));
		}

		public IEnumerator<SqlPart> GetEnumerator()
		{
			foreach (SqlPart part in parts)
				yield return part;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool Equals(Sql other)
		{
			if (other == null)
				return false;
			if (parts.Count != other.parts.Count)
				return false;
			for (int index = 0; index < parts.Count; index++)
			{
				if (!parts[index].Equals(other.parts[index]))
					return false;
			}
			return true;
		}
	}
}
