/*
 * Describes one ODBC data source by server name, description and access level.
 */
using Elteno.Dxp.Data.Adapters.Internals.Common;
using System;

namespace Elteno.Dxp.Data.Access.Odbc
{
	public class DataSource
	{
		public DataSource(string serverName, string description, DsnAccessLevel dsnAccessLevel)
		{
			ServerName = serverName;
			Description = description;
			DsnType = dsnAccessLevel;
		}

		public string ServerName { get; }

		public string Description { get; }

		public DsnAccessLevel DsnType { get; }

		/// <summary>
		/// Compares ServerName and Description ordinally and ignores DsnType, so two sources that
		/// differ only in access level are equal. The types must match exactly, so a subclass never
		/// equals a base instance.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (null == obj)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			return obj.GetType() == GetType() && Equals((DataSource) obj);
		}

		public override int GetHashCode()
		{
			// Null fields count as 0, and unchecked keeps the multiply by 397 wrapping even in a
			// checked build.
			unchecked
			{
				return ((ServerName != null) ? ServerName.GetHashCodeOrdinal() : 0)*397 ^
				       ((Description != null) ? Description.GetHashCodeOrdinal() : 0);
			}
		}

		protected bool Equals(DataSource other)
		{
			return string.Equals(ServerName, other.ServerName, StringComparison.Ordinal) &&
			       string.Equals(Description, other.Description, StringComparison.Ordinal);
		}
	}
}
