using System;
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// This class represents a relation between two tables. The relation is one-to-many. Only primary-key relations are
/// supported, since many-to-many relations are not supported as of this version.
/// </summary>
[DataAccessApi]
[System.ComponentModel.ImmutableObject(true)]
public sealed class TableRelation
{
    private readonly TableIdentity foreignKeyTable;
    private readonly TableIdentity primaryKeyTable;

    /// <summary>
    /// Initializes a new instance of the <see cref="TableRelation"/> class.
    /// </summary>
    /// <param name="foreignKeyTable">The foreign key table.</param>
    /// <param name="primaryKeyTable">The primary key table.</param>
    public TableRelation(TableIdentity foreignKeyTable, TableIdentity primaryKeyTable)
    {
        // Both ends are required; Equals, GetHashCode and ToString rely on them being non-null.
        Robustness.ValidateArgumentNotNull(nameof(foreignKeyTable), foreignKeyTable);
        Robustness.ValidateArgumentNotNull(nameof(primaryKeyTable), primaryKeyTable);

        this.foreignKeyTable = foreignKeyTable;
        this.primaryKeyTable = primaryKeyTable;
    }

    /// <summary>
    /// Gets the left table in the relation.
    /// </summary>
    public TableIdentity ForeignKeyTable => this.foreignKeyTable;

    /// <summary>
    /// Gets the right table in the relation.
    /// </summary>
    public TableIdentity PrimaryKeyTable => this.primaryKeyTable;

    /// <inheritdoc />
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} -> {1}", this.foreignKeyTable, this.primaryKeyTable);
    
    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is TableRelation other && other.foreignKeyTable.Equals(this.foreignKeyTable) && other.primaryKeyTable.Equals(this.primaryKeyTable);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // For example, hashes 2 and 5 combine to 2 * 31 + 5 = 67, while the reversed relation
        // gives 5 * 31 + 2 = 157. Overflow wraps around silently in the default unchecked context.
        return this.foreignKeyTable.GetHashCode() * 31 + this.primaryKeyTable.GetHashCode();
    }
}
