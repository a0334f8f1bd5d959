using System;
using System.IO;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// This class is used for writing data that is to be loaded into an analysis.
/// </summary>
/// <remarks>
/// Classes inheriting from <see cref="DataAdapter"/> are responsible for creating instances of this class.
/// </remarks>
[DataAccessApi]
public sealed class QueryResultWriter
{
    /// <summary>
    /// Rows per slice handed to the table writer when the query result is not aggregated;
    /// aggregated results use the smaller hint below.
    /// </summary>
    private const int SliceHintUnaggregatedData = 10000;
    private const int SliceHintAggregatedData = 1000;

    private readonly BinaryWriter binaryWriter;
    private readonly Action<int>? onProgressAction;
    private readonly int sliceHint;

    internal QueryResultWriter(BinaryWriter binaryWriter)
        : this(binaryWriter, null, false)
    {
    }

    internal QueryResultWriter(BinaryWriter binaryWriter, Action<int>? onProgressAction, bool isAggregatingHint = false)
    {
        this.binaryWriter = binaryWriter;
        this.onProgressAction = onProgressAction;
        // The hint is fixed here for the writer's lifetime; it is passed on to the single table
        // writer created by AcquireSbdfTableWriter.
        this.sliceHint = isAggregatingHint ? SliceHintAggregatedData : SliceHintUnaggregatedData;
    }

    internal StdfTableMetadata? SbdfTableMetadata { get; set; }

    private BinaryWriter BinaryWriter => this.binaryWriter;

    /// <summary>
    /// Instantiate a <see cref="QueryResultWriter"/> over a <see cref="BinaryWriter"/>.
    /// </summary>
    /// <remarks>
    /// Prefer <see cref="QueryResultWriter2"/> over this API unless you have a specific reason to use this class.
    /// </remarks>
    /// <param name="binaryWriter">The target BinaryWriter to create <see cref="QueryResultWriter"/> over.</param>
    /// <returns>The created <see cref="QueryResultWriter"/>.</returns>
    public static QueryResultWriter Create(BinaryWriter binaryWriter) => new(binaryWriter);

    /// <summary>
    /// Aquires the only table writer that can be used to write data for the table associated with the streaming query 
    /// result. It is important that the table writer is created with the same metadata parameter as passed to this
    /// method as it will affect what data that is read from this query result writer.
    /// </summary>
    /// <remarks>
    /// Prefer <see cref="QueryResultWriter2"/> over this API unless you have a specific reason to use this class.
    /// </remarks>
    /// <param name="metadata">
    /// The metadata to use for creation of the table writer.
    /// <br/><br/>
    /// The column names defined within metadata define how this query result writer is written to by the
    /// specific streaming query result. Normally the column names defined within metadata will be a 
    /// subset of the auto generated columns available to the streaming query result. This is done to 
    /// limit column names used to columns that are density by a given current marking.
    /// </param>
    /// <returns>A table writer instance.</returns>
    /// <exception cref="InvalidOperationException">Thrown when AcquireSbdfTableWriter has been called more than 
    /// once.</exception>
    public SbdfTableWriter AcquireSbdfTableWriter(StdfTableMetadata metadata)
    {
        // The metadata property doubles as the "already acquired" flag, so a second call fails
        // before anything more is written to the stream.
        if (this.SbdfTableMetadata is not null)
        {
            throw new InvalidOperationException("Cannot acquire sbdf table writer more than once.");
        }

        // The header must go first, then the metadata, and only then the table writer; readers of
        // the stream expect that order. The metadata is stored before it is written, so if writing
        // it throws, later calls still fail instead of writing a second header.
        SbdfFileHeader.WriteCurrentVersion(this.BinaryWriter);
        this.SbdfTableMetadata = metadata;
        metadata.Write(this.BinaryWriter);

        return new SbdfTableWriter(this.BinaryWriter, metadata, this.sliceHint, this.onProgressAction);
    }
}
