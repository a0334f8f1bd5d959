/*
 * Data source for STDF files and streams. Connecting creates a legacy connection whose row readers
 * are StdfDataRowReader instances. Each reader works on the opened stream made seekable through
 * SeekableStream.MakeSeekable and gets this source's load report and a new origin. Serialization
 * stores nothing beyond the base class data. In the data overview the source appears either as
 * clipboard data or under its display name.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import;

[Serializable]
[ApiVersion("2.0")]
[PersistenceVersion(1, 0)]
public sealed class StdfFileDataSource : FileDataSource
{
    internal override string FileTypeDescription => Resources.FileTypeDescription_EltenoTextDataFormat;

    internal override bool PassWordRequired => false;

    [ApiVersion("2.0")]
    public StdfFileDataSource(string filePath)
        : base(filePath)
    {
    }

    [ApiVersion("2.0")]
    public StdfFileDataSource(Stream stream)
        : base(stream)
    {
    }

    internal StdfFileDataSource(IFileHandle fileHandle)
        : base(fileHandle)
    {
    }

    [DoNotUseOutsideAssembly]
    internal StdfFileDataSource()
    {
    }

    /// <summary>
    /// Deserialization constructor; all state is restored by the base class.
    /// </summary>
    private StdfFileDataSource(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    [ApiVersion("2.0")]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
    }

    internal override DataSourceNode GetDataOverviewDataSourceNode()
    {
        if (IsDataFromClipboard)
        {
            return DataSourceNode.Create("Clipboard.svg", Resources.Clipboard);
        }
        return DataSourceNode.Create("Stdf.svg", GetDisplayName());
    }

    protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
    {
        return DataSourceConnection.CreateLegacyConnection(this, CreateDataReader, CreateDataRowReader, serviceProvider);
    }

    /// <summary>
    /// Wraps a freshly created row reader, so each call goes through OpenStream again.
    /// </summary>
    private DataReader CreateDataReader(IServiceProvider serviceProvider)
    {
        return DataReader.CreateReader(CreateDataRowReader(serviceProvider));
    }

    private DataRowReader CreateDataRowReader(IServiceProvider serviceProvider)
    {
        // A seekable stream lets the row reader record its start position and later seek back
        // there for a direct load.
        return new StdfDataRowReader(SeekableStream.MakeSeekable(OpenStream(), "sst"), LoadReport, CreateOrigin());
    }
}
