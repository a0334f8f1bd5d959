using System.Collections.Generic;
using System.ComponentModel;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
	/// <summary>
	/// Column metadata as read from the database. Values are set only in the constructor.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class PostgreSqlBaseColumn
	{
		/// <summary>Initializes a new instance of <see cref="PostgreSqlBaseColumn"/>.</summary>
		/// <param name="owner">The owner.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="columnType">Type of the column.</param>
		/// <param name="numericPrecision">The numeric precision.</param>
		/// <param name="numericScale">The numeric scale.</param>
		/// <param name="dateTimePrecision">The date time precision.</param>
		/// <param name="ordinalPosition">The ordinal position.</param>
		/// <param name="attributes">Optional attributes.</param>
		public PostgreSqlBaseColumn(TableIdentifier owner,
									string columnName,
									string columnType,
									int numericPrecision,
									int numericScale,
									int? dateTimePrecision,
									int ordinalPosition,
									IDictionary<string, string> attributes = null)
		{
			this.Owner = owner;
			this.ColumnName = columnName;
			this.ColumnType = columnType;
			this.NumericPrecision = numericPrecision;
			this.NumericScale = numericScale;
			this.DateTimePrecision = dateTimePrecision;
			this.OrdinalPosition = ordinalPosition;
			// A null attributes argument becomes an empty set, so Attributes is never null.
			this.Attributes = new ReadOnlyAttributes(attributes ?? new Dictionary<string, string>());
		}

		/// <summary>Gets the owner.</summary>
		/// <value>The owner.</value>
		public TableIdentifier Owner { get; private set; }

		/// <summary>Gets the name of the column.</summary>
		/// <value>The name of the column.</value>
		public string ColumnName { get; private set; }

		/// <summary>Gets the type of the column.</summary>
		/// <value>The type of the column.</value>
		public string ColumnType { get; private set; }

		/// <summary>Gets the numeric precision.</summary>
		/// <value>The numeric precision.</value>
		public int NumericPrecision { get; private set; }

		/// <summary>Gets the numeric scale.</summary>
		/// <value>The numeric scale.</value>
		public int NumericScale { get; private set; }

		/// <summary>Gets the date time precision.</summary>
		/// <value>The date time precision.</value>
		public int? DateTimePrecision { get; private set; }

		/// <summary>Gets the ordinal position.</summary>
		/// <value>The ordinal position.</value>
		public int OrdinalPosition { get; private set; }

		/// <summary>Gets the attributes.</summary>
		/// <value>The attributes.</value>
		public ReadOnlyAttributes Attributes { get; private set; }
	}
}
