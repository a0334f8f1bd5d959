using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// This class is used to write data with which to load into an analysis.
/// </summary>
[DataAccessApi]
public abstract class QueryResultWriter2
{
    /// <summary>
    /// Creates and returns a <see cref="TableWriter"/> associated with this query result.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The column names defined within {nameparamref name="metadata"/> define how this query result writer is written to by the
    /// specific streaming query result. Normally the column names defined within metadata will be a subset of the
    /// automatically generated columns available to the streaming query result. This is done to limit column
    /// names used to columns that are determined by a given current marking.
    /// <br/><br/>
    /// If eliminating columns not containing values for the current set of marked rows is desired, see
    /// <see cref="StdfTableMetadata.WithoutEmptyColumns()"/>.
    /// </para>
    /// <para>
    /// This method can only be called once. Multiple calls will result in exceptions thrown, or possibly undefined behavior and output.
    /// </para>
    /// <para>
    /// Once done writing all your column thenks, dispose the returned <see cref="TableWriter"/> to signal completion to the implementation.
    /// </para>
    /// </remarks>
    /// <param name="metadata">
    /// The table metadata containing the definitions of columns to write to the table.
    /// </param>
    /// <returns>A table writer instance.</returns>
    public abstract TableWriter GetWriter(StdfTableMetadata metadata);
}
