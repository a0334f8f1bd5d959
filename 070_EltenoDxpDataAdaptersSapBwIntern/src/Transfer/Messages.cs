/*
 * Defines the binary messages of a request/response protocol. Each request class writes a one-byte
 * command code and then its fields. Each response writes a one-byte header code and then its
 * payload. A constructor taking a BinaryReader reads the same fields back in the same order. Those
 * reading constructors start at the first field after the code byte, so the receiving code must
 * read that byte and pick the type before calling them. Nested records (levels, variables,
 * members, qualified cube names, MDX columns and cells) carry no code byte and are read or written
 * inline by their container, and null strings are written as empty, so a round trip turns null
 * into empty except where a type maps empty back to null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    /// <summary>
    /// Record with no code byte of its own, so a container that embeds it must know where it
    /// starts. The reading constructor and WriteOn must list the same fields in the same order and
    /// with the same widths.
    /// </summary>
    internal class LevelMetadata
    {
        /// <summary>
        /// With the parameterless constructor and public setters, a producer can fill properties
        /// one at a time before calling WriteOn; strings left unset are then written as empty.
        /// </summary>
        public LevelMetadata()
        {
        }

        internal LevelMetadata(BinaryReader reader)
        {
            // Reads four length-prefixed strings, then an 8-byte, a 4-byte and an 8-byte integer,
            // then two more strings, exactly mirroring WriteOn.
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            Caption = reader.ReadString();
            Description = reader.ReadString();

            // LevelNumber and Cardinality are 64-bit here while LevelType is 32-bit. Changing any
            // property type changes how many bytes the reader consumes and misaligns every field
            // after it.
            LevelNumber = reader.ReadInt64();
            LevelType = reader.ReadInt32();
            Cardinality = reader.ReadInt64();

            OwnerHierarchy = reader.ReadString();
            OwnerDimension = reader.ReadString();
        }

        public string Name { get; set; }
        public string UniqueName { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }

        public long LevelNumber { get; set; }
        public int LevelType { get; set; }
        public long Cardinality { get; set; }

        public string OwnerHierarchy { get; set; }
        public string OwnerDimension { get; set; }

        public void WriteOn(BinaryWriter writer)
        {
            // Null strings are replaced by empty because BinaryWriter.Write(string) throws on
            // null, so the reader sees empty, never null, for unset fields.
            writer.Write(Name ?? string.Empty);
            writer.Write(UniqueName ?? string.Empty);
            writer.Write(Caption ?? string.Empty);
            writer.Write(Description ?? string.Empty);

            // The BinaryWriter overload is picked from the property's static type, so a long
            // writes 8 bytes and an int writes 4, matching ReadInt64 and ReadInt32 in the
            // constructor.
            writer.Write(LevelNumber);
            writer.Write(LevelType);
            writer.Write(Cardinality);

            writer.Write(OwnerHierarchy ?? string.Empty);
            writer.Write(OwnerDimension ?? string.Empty);
        }
    }

    /// <summary>
    /// Lists all the Catalogs present in an Open SAP BW connection.
    /// </summary>
    internal class ListCatalogsRequest
    {
        /// <summary>
        /// Command code 4, written as a single byte because the constant is typed byte. Command
        /// codes and response header codes reuse the same numbers (2 is both the application-server
        /// request command and the ListCatalogsResponse header), so a code byte only has meaning
        /// once the direction of the stream is known.
        /// </summary>
        public const byte CommandByte = 4;

        public ListCatalogsRequest(long connectionHandle, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            OperationTimeout = operationTimeout;
        }

        /// <summary>
        /// Reads only the payload, so the caller must already have consumed the command byte. The
        /// order is the 8-byte handle, then the 4-byte timeout, matching Write.
        /// </summary>
        public ListCatalogsRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }
        public int OperationTimeout { get; private set; }

        /// <summary>
        /// Emits the command byte and then the payload, for a total of 1 + 8 + 4 = 13 bytes.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ConnectionHandle);
            writer.Write(OperationTimeout);
        }
    }

    /// <summary>
    /// Lists all the Catalogs present in an Open SAP BW connection.
    /// </summary>
    internal class ListCatalogsResponse : Response
    {
        /// <summary>
        /// Header code 2 identifies this response on the reply stream.
        /// </summary>
        public const byte HeaderByte = 2;

        public ListCatalogsResponse(SortedSet<string> result)
        {
            Result = result;
        }

        /// <summary>
        /// Reads an Int32 count and then exactly that many strings. Duplicates collapse in the
        /// SortedSet, but the loop still consumes all reslen strings, so the stream stays aligned.
        /// A count of zero or below reads nothing and leaves the set empty.
        /// </summary>
        public ListCatalogsResponse(BinaryReader reader)
        {
            Result = new SortedSet<string>();

            int reslen = reader.ReadInt32();
            for (int i = 0; i < reslen; i++)
            {
                string value = reader.ReadString();
                Result.Add(value);
            }
        }

        /// <summary>
        /// Enumerating the set yields strings in the set's comparer order, so Write emits them
        /// sorted rather than in insertion order.
        /// </summary>
        public SortedSet<string> Result { get; private set; }

        /// <summary>
        /// Writes the header, the count, then each string, and Result must be non-null. The count
        /// comes from the set itself, so it matches the number of strings emitted. A null element
        /// goes out as empty; if the set also holds an empty string, the reader sees a duplicate
        /// and ends up with one entry fewer.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(Result.Count);

            foreach (string value in Result)
            {
                writer.Write(value ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// List all the Cubes belonging to a Catalog in an Open SAP BW connection.
    /// </summary>
    internal class ListCubesRequest
    {
        /// <summary>
        /// Command code 5.
        /// </summary>
        public const byte CommandByte = 5;

        public ListCubesRequest(long connectionHandle, string catalogName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            CatalogName = catalogName;
            OperationTimeout = operationTimeout;
        }

        /// <summary>
        /// The field order (handle, catalog name, timeout) must match Write. A catalog name that
        /// was null on the sending side arrives here as an empty string.
        /// </summary>
        public ListCubesRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            CatalogName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }
        public string CatalogName { get; private set; }
        public int OperationTimeout { get; private set; }

        /// <summary>
        /// The catalog string sits between two fixed-width fields, so the message length varies
        /// with the encoded length of the name.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ConnectionHandle);
            writer.Write(CatalogName ?? string.Empty);
            writer.Write(OperationTimeout);
        }
    }

    /// <summary>
    /// List all the Cubes belonging to a Catalog in an Open SAP BW connection.
    /// </summary>
    internal class ListCubesResponse : Response
    {
        /// <summary>
        /// Header code 3.
        /// </summary>
        public const byte HeaderByte = 3;

        public ListCubesResponse(IList<QualifiedCubeName> result)
        {
            Result = result;
        }

        /// <summary>
        /// Reads a count and then that many QualifiedCubeName records. Each record reads its own
        /// four strings, so no per-item length is sent, only the shared field order.
        /// </summary>
        public ListCubesResponse(BinaryReader reader)
        {
            Result = new List<QualifiedCubeName>();

            int reslen = reader.ReadInt32();
            for (int i = 0; i < reslen; i++)
            {
                var value = new QualifiedCubeName(reader);
                Result.Add(value);
            }
        }

        public IList<QualifiedCubeName> Result { get; private set; }

        /// <summary>
        /// Each cube name writes itself through QualifiedCubeName.Write, which emits no code byte;
        /// the count written first tells the reader how many records follow.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(Result.Count);

            foreach (var value in Result)
            {
                value.Write(writer);
            }
        }
    }

    /// <summary>
    /// Request to load the metadata for a specific Hierarchy member in an Open SAP BW connection.
    /// </summary>
    internal class LoadHierarchyMemberChildrenRequest
    {
        /// <summary>
        /// Command code 9. The same number is the MemberValidationResponse header code.
        /// </summary>
        public const byte CommandByte = 9;

        public LoadHierarchyMemberChildrenRequest(long connectionHandle, string catalogName, string cubeName, string hierarchyUniqueName, string memberUniqueName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            CatalogName = catalogName;
            CubeName = cubeName;
            HierarchyUniqueName = hierarchyUniqueName;
            MemberUniqueName = memberUniqueName;

            OperationTimeout = operationTimeout;
        }

        /// <summary>
        /// Reads the handle, then the catalog, cube, hierarchy and member unique names, then the
        /// timeout. The four strings must stay in this order because nothing on the wire labels
        /// them.
        /// </summary>
        public LoadHierarchyMemberChildrenRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            HierarchyUniqueName = reader.ReadString();
            MemberUniqueName = reader.ReadString();

            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }
        public string CatalogName { get; private set; }
        public string CubeName { get; private set; }
        public string HierarchyUniqueName { get; private set; }
        public string MemberUniqueName { get; private set; }

        public int OperationTimeout { get; private set; }

        /// <summary>
        /// Null names are sent as empty strings, so the receiver cannot tell a missing name from an
        /// empty one.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ConnectionHandle);
            writer.Write(CatalogName ?? string.Empty);
            writer.Write(CubeName ?? string.Empty);
            writer.Write(HierarchyUniqueName ?? string.Empty);
            writer.Write(MemberUniqueName ?? string.Empty);

            writer.Write(OperationTimeout);
        }
    }

    /// <summary>
    /// Result for loading a queried Member metadata in an Open SAP BW connection.
    /// </summary>
    internal class LoadHierarchyMemberChildrenResponse : Response
    {
        /// <summary>
        /// Header code 8, which is also the LoadHierarchyMembersRequest command code; only the
        /// direction of the stream tells them apart.
        /// </summary>
        public const byte HeaderByte = 8;

        public LoadHierarchyMemberChildrenResponse(IList<MemberData> result)
        {
            Result = result;
        }

        /// <summary>
        /// Reads a count and then that many MemberData records, each made of three strings and four
        /// Int32 fields.
        /// </summary>
        public LoadHierarchyMemberChildrenResponse(BinaryReader reader)
        {
            Result = new List<MemberData>();

            int reslen = reader.ReadInt32();
            for (int i = 0; i < reslen; i++)
            {
                var value = new MemberData(reader);
                Result.Add(value);
            }
        }

        public IList<MemberData> Result { get; private set; }

        /// <summary>
        /// Result must be non-null. Its count is written before the items so the reader knows where
        /// the list ends.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(Result.Count);

            foreach (var value in Result)
            {
                value.Write(writer);
            }
        }
    }

    /// <summary>
    /// Same layout as LoadHierarchyMemberChildrenRequest without the member unique name, under
    /// command code 8.
    /// </summary>
    internal class LoadHierarchyMembersRequest
    {
        public const byte CommandByte = 8;

        public LoadHierarchyMembersRequest(long connectionHandle, string catalogName, string cubeName, string hierarchyUniqueName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            CatalogName = catalogName;
            CubeName = cubeName;
            HierarchyUniqueName = hierarchyUniqueName;

            OperationTimeout = operationTimeout;
        }

        /// <summary>
        /// Reads the handle, catalog, cube, hierarchy and timeout in the order Write emits them.
        /// </summary>
        public LoadHierarchyMembersRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            HierarchyUniqueName = reader.ReadString();

            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }
        public string CatalogName { get; private set; }
        public string CubeName { get; private set; }
        public string HierarchyUniqueName { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ConnectionHandle);
            writer.Write(CatalogName ?? string.Empty);
            writer.Write(CubeName ?? string.Empty);
            writer.Write(HierarchyUniqueName ?? string.Empty);

            writer.Write(OperationTimeout);
        }
    }

    /// <summary>
    /// Uses the same payload layout as LoadHierarchyMemberChildrenResponse and
    /// MemberValidationResponse (a count plus MemberData records); only header code 7 distinguishes
    /// it.
    /// </summary>
    internal class LoadHierarchyMembersResponse : Response
    {
        public const byte HeaderByte = 7;

        public LoadHierarchyMembersResponse(IList<MemberData> result)
        {
            Result = result;
        }

        /// <summary>
        /// Reading stops after exactly reslen records, and a zero count leaves an empty list.
        /// </summary>
        public LoadHierarchyMembersResponse(BinaryReader reader)
        {
            Result = new List<MemberData>();

            int reslen = reader.ReadInt32();
            for (int i = 0; i < reslen; i++)
            {
                var value = new MemberData(reader);
                Result.Add(value);
            }
        }

        public IList<MemberData> Result { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(Result.Count);

            foreach (var value in Result)
            {
                value.Write(writer);
            }
        }
    }

    /// <summary>
    /// Request to load the metadata of a given cube in an Open SAP BW connection.
    /// </summary>
    internal class LoadMetadataRequest
    {
        /// <summary>
        /// Command code 6.
        /// </summary>
        public const byte CommandByte = 6;

        public LoadMetadataRequest(long connectionHandle, MetadataExtensionsEnum metadataExtensions, string catalogName, string cubeName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            MetadataExtensions = metadataExtensions;
            CatalogName = catalogName;
            CubeName = cubeName;
            OperationTimeout = operationTimeout;
        }

        /// <summary>
        /// MetadataExtensions travels as a raw Int32. The enum cast accepts any Int32, so a value
        /// with no named MetadataExtensionsEnum member is kept as that number.
        /// </summary>
        public LoadMetadataRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            MetadataExtensions = (MetadataExtensionsEnum)reader.ReadInt32();
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }
        public MetadataExtensionsEnum MetadataExtensions { get; private set; }
        public string CatalogName { get; private set; }
        public string CubeName { get; private set; }
        public int OperationTimeout { get; private set; }

        /// <summary>
        /// The enum is written as an int, matching ReadInt32 in the reader; changing the cast width
        /// would shift every field that follows.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ConnectionHandle);
            writer.Write((int)MetadataExtensions);
            writer.Write(CatalogName ?? string.Empty);
            writer.Write(CubeName ?? string.Empty);
            writer.Write(OperationTimeout);
        }
    }

    /// <summary>
    /// Result for loading a queried cube metadata in an Open SAP BW connection.
    /// </summary>
    internal class LoadMetadataResponse : Response
    {
        /// <summary>
        /// Header code 5.
        /// </summary>
        public const byte HeaderByte = 5;

        public LoadMetadataResponse(CubeMetadata metadata)
        {
            Metadata = metadata;
        }

        /// <summary>
        /// Everything after the header is passed to CubeMetadata's reading constructor, with no
        /// count or length in front of it.
        /// </summary>
        public LoadMetadataResponse(BinaryReader reader)
        {
            Metadata = new CubeMetadata(reader);
        }

        public CubeMetadata Metadata { get; private set; }

        /// <summary>
        /// Metadata must be non-null, since its WriteOn is called directly after the header byte.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);
            Metadata.WriteOn(writer);
        }
    }

    /// <summary>
    /// Entry of a log on the bridge side.
    /// </summary>
    internal class LogEntry
    {
        /// <summary>
        /// Header code 123 marks a log entry. This class does not derive from Response, but its
        /// Write also starts with a code byte.
        /// </summary>
        public const byte HeaderByte = 123;

        /// <summary>
        /// Null strings are replaced by empty at construction, which is why Write can pass them
        /// straight to BinaryWriter without the null-coalescing used elsewhere.
        /// </summary>
        public LogEntry(string clientId, string loggerName, LogLevelEnum logLevel, string message)
        {
            ClientId = clientId ?? string.Empty;
            LoggerName = loggerName ?? string.Empty;
            LogLevel = logLevel;
            Message = message ?? string.Empty;
        }

        public LogEntry(BinaryReader reader)
        {
            ClientId = reader.ReadString();
            LoggerName = reader.ReadString();
            // LogLevel travels as a 4-byte UInt32, and the cast accepts any value, including ones
            // with no named LogLevelEnum member.
            LogLevel = (LogLevelEnum)reader.ReadUInt32();
            Message = reader.ReadString();
        }

        public string ClientId { get; private set; }
        public string LoggerName { get; private set; }
        public LogLevelEnum LogLevel { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// The layout is code byte, client id, logger name, 4-byte level, message. Both
        /// constructors guarantee the strings are non-null by the time this runs.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);
            writer.Write(ClientId);
            writer.Write(LoggerName);
            writer.Write((uint)LogLevel);
            writer.Write(Message);
        }
    }

    /// <summary>
    /// Result of a multi-dimensional Cube query on an Open SAP BW connection.
    /// </summary>
    internal class MdxQueryResult
    {
        /// <summary>
        /// Reads the whole result in one pass: row count, column count and column descriptors, then
        /// a cell count and that many cells. The class has no Write method, so it is only built
        /// from a stream.
        /// </summary>
        public MdxQueryResult(BinaryReader reader)
        {
            // RowCount is stored as sent and is not used to size anything during reading.
            RowCount = reader.ReadInt32();

            int columnCount = reader.ReadInt32();
            // The array is sized from the sent count, and a negative value throws when the array
            // is allocated.
            Columns = new MdxColumn[columnCount];

            for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
            {
                Columns[columnIndex] = new MdxColumn(reader);
            }
            // ColumnCount is assigned only after every column has been read, so it equals
            // Columns.Length.
            ColumnCount = columnCount;

            // The cell count is read on its own rather than derived from RowCount and ColumnCount,
            // and cells are kept in a flat array in the order they arrive.
            int cellCount = reader.ReadInt32();
            this.Data = new MdxCell[cellCount];
            for (int cellIndex = 0; cellIndex < cellCount; cellIndex++)
            {
                this.Data[cellIndex] = new MdxCell(reader);
            }
        }

        public int ColumnCount { get; private set; }
        public int RowCount { get; private set; }
        public MdxColumn[] Columns { get; private set; }
        public MdxCell[] Data { get; private set; }
    }

    /// <summary>
    /// Result as MDX.
    /// </summary>
    internal class MdxCell
    {
        /// <summary>
        /// Each set bit marks something as absent. Only ValueIsNull, ValueTypeIsMissing,
        /// CurrencyIsMissing and UnitIsMissing change what is read; IsEmpty and IsNull are kept in
        /// Mask for the consumer and do not affect parsing.
        /// </summary>
        [Flags]
        public enum MaskValues : byte
        {
            None = 0,
            IsEmpty = 1,
            IsNull = 2,
            ValueIsNull = 4,
            ValueTypeIsMissing = 8,
            CurrencyIsMissing = 16,
            UnitIsMissing = 32
        }

        /// <summary>
        /// Reads one mask byte, then up to four strings in the fixed order Value, ValueType,
        /// Currency, Unit, skipping each one whose bit is set. For example, mask 36 (4 + 32) means
        /// Value and Unit are absent, so exactly two strings are read, ValueType then Currency.
        /// With mask 0, all four strings are read.
        /// </summary>
        internal MdxCell(BinaryReader reader)
        {
            Mask = (MaskValues)reader.ReadByte();

            // A skipped field stays null. This differs from the rest of the protocol, where absent
            // strings arrive as empty, so consumers of cells must handle null.
            Value = (Mask & MaskValues.ValueIsNull) == 0 ? reader.ReadString() : null;
            ValueType = (Mask & MaskValues.ValueTypeIsMissing) == 0 ? reader.ReadString() : null;
            Currency = (Mask & MaskValues.CurrencyIsMissing) == 0 ? reader.ReadString() : null;
            Unit = (Mask & MaskValues.UnitIsMissing) == 0 ? reader.ReadString() : null;
        }

        public MaskValues Mask { get; private set; }
        public string Value { get; private set; }
        public string ValueType { get; private set; }
        public string Currency { get; private set; }
        public string Unit { get; private set; }
    }

    /// <summary>
    /// Describes one result column as two strings, name then data type, read in that order.
    /// </summary>
    internal class MdxColumn
    {
        internal MdxColumn(BinaryReader reader)
        {
            ColumnName = reader.ReadString();
            DataType = reader.ReadString();
        }

        public string ColumnName { get; private set; }
        public string DataType { get; private set; }
    }

    /// <summary>
    /// One member record: three strings followed by four Int32 fields, which is 16 bytes of
    /// integers after the strings. It is the item type of the member-list responses.
    /// </summary>
    internal class MemberData
    {
        public MemberData(string uniqueName, string caption, string parentUniqueName, int memberType, int levelNumber, int ordinalNumber, int childrenCardinality)
        {
            UniqueName = uniqueName;
            Caption = caption;
            ParentUniqueName = parentUniqueName;

            MemberType = memberType;
            LevelNumber = levelNumber;
            OrdinalNumber = ordinalNumber;
            ChildrenCardinality = childrenCardinality;
        }

        /// <summary>
        /// Must read the fields in the same order and widths that Write emits them.
        /// </summary>
        internal MemberData(BinaryReader reader)
        {
            UniqueName = reader.ReadString();
            Caption = reader.ReadString();
            ParentUniqueName = reader.ReadString();

            MemberType = reader.ReadInt32();
            LevelNumber = reader.ReadInt32();
            OrdinalNumber = reader.ReadInt32();
            ChildrenCardinality = reader.ReadInt32();
        }

        public string UniqueName { get; private set; }
        public string Caption { get; private set; }
        public string ParentUniqueName { get; private set; }

        public int MemberType { get; private set; }
        public int LevelNumber { get; private set; }
        public int OrdinalNumber { get; private set; }
        public int ChildrenCardinality { get; private set; }

        /// <summary>
        /// Must mirror the reading constructor field for field. Null strings go out as empty, so a
        /// null ParentUniqueName arrives on the other side as an empty string.
        /// </summary>
        internal void Write(BinaryWriter writer)
        {
            writer.Write(UniqueName ?? string.Empty);
            writer.Write(Caption ?? string.Empty);
            writer.Write(ParentUniqueName ?? string.Empty);

            writer.Write(MemberType);
            writer.Write(LevelNumber);
            writer.Write(OrdinalNumber);
            writer.Write(ChildrenCardinality);
        }
    }

    /// <summary>
    /// Request to validate if a member is present in a hierarchy in an Open SAP BW connection.
    /// </summary>
    internal class MemberValidationRequest
    {
        /// <summary>
        /// Command code 10.
        /// </summary>
        public const byte CommandByte = 10;

        public MemberValidationRequest(long connectionHandle, string catalogName, string cubeName, string hierarchyUniqueName, string memberCaption, string memberUniqueName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            CatalogName = catalogName;
            CubeName = cubeName;
            HierarchyUniqueName = hierarchyUniqueName;
            // Blank inputs (null, empty or whitespace only) become null, and Write then sends them
            // as empty. For example, a caption of three spaces is stored as null, written as an
            // empty string, and read back as null.
            MemberCaption = string.IsNullOrWhiteSpace(memberCaption) ? null : memberCaption;
            MemberUniqueName = string.IsNullOrWhiteSpace(memberUniqueName) ? null : memberUniqueName;

            OperationTimeout = operationTimeout;
        }

        public MemberValidationRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            HierarchyUniqueName = reader.ReadString();
            string inputMemberCaption = reader.ReadString();
            // The reader checks only for null or empty, not for whitespace, so a whitespace-only
            // value from another producer is kept as it is.
            MemberCaption = string.IsNullOrEmpty(inputMemberCaption) ? null : inputMemberCaption;
            string inputMemberUniqueName = reader.ReadString();
            MemberUniqueName = string.IsNullOrEmpty(inputMemberUniqueName) ? null : inputMemberUniqueName;

            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }
        public string CatalogName { get; private set; }
        public string CubeName { get; private set; }
        public string HierarchyUniqueName { get; private set; }
        public string MemberCaption { get; private set; }
        public string MemberUniqueName { get; private set; }

        public int OperationTimeout { get; private set; }

        /// <summary>
        /// Both optional member fields are present on the wire even when null, written as empty
        /// strings, so the field sequence is the same whichever of them was supplied.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ConnectionHandle);
            writer.Write(CatalogName ?? string.Empty);
            writer.Write(CubeName ?? string.Empty);
            writer.Write(HierarchyUniqueName ?? string.Empty);
            writer.Write(MemberCaption ?? string.Empty);
            writer.Write(MemberUniqueName ?? string.Empty);

            writer.Write(OperationTimeout);
        }
    }

    /// <summary>
    /// Result for the result of member validation in an Open SAP BW connection.
    /// </summary>
    internal class MemberValidationResponse : Response
    {
        /// <summary>
        /// Header code 9, with the same count-plus-MemberData payload as the hierarchy member
        /// responses.
        /// </summary>
        public const byte HeaderByte = 9;

        public MemberValidationResponse(IList<MemberData> result)
        {
            Result = result;
        }

        public MemberValidationResponse(BinaryReader reader)
        {
            Result = new List<MemberData>();

            int reslen = reader.ReadInt32();
            for (int i = 0; i < reslen; i++)
            {
                var value = new MemberData(reader);
                Result.Add(value);
            }
        }

        public IList<MemberData> Result { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(Result.Count);

            foreach (var value in Result)
            {
                value.Write(writer);
            }
        }
    }

    /// <summary>
    /// Request to open an Application Server connection to SAP BW.
    /// </summary>
    internal class OpenApplicationServerConnectionRequest
    {
        /// <summary>
        /// Command code 2. This request carries server parameters instead of a connection handle.
        /// </summary>
        public const byte CommandByte = 2;

        public OpenApplicationServerConnectionRequest(string serverAddress, string client, string systemNumber, string sncPartnerName, string language, AuthenticationSettings authenticationSettings, int operationTimeout)
        {
            ServerAddress = serverAddress;
            Client = client;
            SystemNumber = systemNumber;
            SncPartnerName = sncPartnerName;
            Language = language;
            AuthenticationSettings = authenticationSettings;

            OperationTimeout = operationTimeout;
        }

        /// <summary>
        /// Reads five strings, then hands over to AuthenticationSettings' reading constructor, then
        /// reads the timeout. The nested settings must consume exactly what their Write emitted, or
        /// the timeout is read from the wrong bytes.
        /// </summary>
        public OpenApplicationServerConnectionRequest(BinaryReader reader)
        {
            ServerAddress = reader.ReadString();
            Client = reader.ReadString();
            SystemNumber = reader.ReadString();
            SncPartnerName = reader.ReadString();
            Language = reader.ReadString();
            AuthenticationSettings = new AuthenticationSettings(reader);

            OperationTimeout = reader.ReadInt32();
        }

        public string ServerAddress { get; private set; }
        public string Client { get; private set; }
        public string SystemNumber { get; private set; }
        public string SncPartnerName { get; private set; }
        public string Language { get; private set; }
        public AuthenticationSettings AuthenticationSettings { get; private set; }

        public int OperationTimeout { get; private set; }

        /// <summary>
        /// AuthenticationSettings must be non-null because its Write is called directly; it is
        /// embedded between Language and OperationTimeout.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ServerAddress ?? string.Empty);
            writer.Write(Client ?? string.Empty);
            writer.Write(SystemNumber ?? string.Empty);
            writer.Write(SncPartnerName ?? string.Empty);
            writer.Write(Language ?? string.Empty);
            AuthenticationSettings.Write(writer);

            writer.Write(OperationTimeout);
        }
    }

    /// <summary>
    /// Result for a connection open operation made in an Open SAP BW connection.
    /// </summary>
    internal class OpenedConnectionResponse : Response
    {
        /// <summary>
        /// Header code 1. The payload is a single 8-byte handle, so the whole message is 9 bytes.
        /// </summary>
        public const byte HeaderByte = 1;

        public OpenedConnectionResponse(long handle)
        {
            ConnectionHandle = handle;
        }

        /// <summary>
        /// Reads only the handle, because the header byte has already been consumed.
        /// </summary>
        public OpenedConnectionResponse(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
        }

        public long ConnectionHandle { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);
            writer.Write(ConnectionHandle);
        }
    }

    /// <summary>
    /// Request to open a Load Balanced connection to SAP BW.
    /// </summary>
    internal class OpenLoadBalancedConnectionRequest
    {
        /// <summary>
        /// Command code 3. It has the same structure as the application-server request but sends
        /// seven strings before the authentication settings.
        /// </summary>
        public const byte CommandByte = 3;

        public OpenLoadBalancedConnectionRequest(string hostAddress, string group, string messageServer, string client, string systemId, string language, string sncPartnerName, AuthenticationSettings authenticationSettings, int operationTimeout)
        {
            HostAddress = hostAddress;
            Group = group;
            MessageServer = messageServer;
            Client = client;
            SystemId = systemId;
            Language = language;
            SncPartnerName = sncPartnerName;
            AuthenticationSettings = authenticationSettings;

            OperationTimeout = operationTimeout;
        }

        /// <summary>
        /// Reads seven strings in the order host, group, message server, client, system id,
        /// language, SNC partner name, then the settings, then the timeout. Here Language comes
        /// before SncPartnerName, while the application-server request has them the other way
        /// round.
        /// </summary>
        public OpenLoadBalancedConnectionRequest(BinaryReader reader)
        {
            HostAddress = reader.ReadString();
            Group = reader.ReadString();
            MessageServer = reader.ReadString();
            Client = reader.ReadString();
            SystemId = reader.ReadString();
            Language = reader.ReadString();
            SncPartnerName = reader.ReadString();
            AuthenticationSettings = new AuthenticationSettings(reader);

            OperationTimeout = reader.ReadInt32();
        }

        public string HostAddress { get; private set; }
        public string Group { get; private set; }
        public string MessageServer { get; private set; }
        public string Client { get; private set; }
        public string SystemId { get; private set; }
        public string Language { get; private set; }
        public string SncPartnerName { get; private set; }
        public AuthenticationSettings AuthenticationSettings { get; private set; }

        public int OperationTimeout { get; private set; }

        /// <summary>
        /// Must keep the same order as the reading constructor, and AuthenticationSettings must be
        /// non-null.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(HostAddress ?? string.Empty);
            writer.Write(Group ?? string.Empty);
            writer.Write(MessageServer ?? string.Empty);
            writer.Write(Client ?? string.Empty);
            writer.Write(SystemId ?? string.Empty);
            writer.Write(Language ?? string.Empty);
            writer.Write(SncPartnerName ?? string.Empty);
            AuthenticationSettings.Write(writer);

            writer.Write(OperationTimeout);
        }
    }

    /// <summary>
    /// Four strings naming a cube (catalog, cube, description, type), with no code byte. It is the
    /// item type of ListCubesResponse.
    /// </summary>
    internal class QualifiedCubeName
    {
        public QualifiedCubeName(string catalogName, string cubeName, string description, string cubeType)
        {
            CatalogName = catalogName;
            CubeName = cubeName;
            Description = description;
            CubeType = cubeType;
        }

        internal QualifiedCubeName(BinaryReader reader)
        {
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            Description = reader.ReadString();
            CubeType = reader.ReadString();
        }

        public string CatalogName { get; private set; }
        public string CubeName { get; private set; }
        public string Description { get; private set; }
        public string CubeType { get; private set; }

        /// <summary>
        /// Writes the four strings in constructor order. Nulls become empty, so the reader never
        /// yields null for these fields.
        /// </summary>
        internal void Write(BinaryWriter writer)
        {
            writer.Write(CatalogName ?? string.Empty);
            writer.Write(CubeName ?? string.Empty);
            writer.Write(Description ?? string.Empty);
            writer.Write(CubeType ?? string.Empty);
        }
    }

    /// <summary>
    /// Base class for responses.
    /// </summary>
    internal abstract class Response
    {
        /// <summary>
        /// Each implementation writes its own header byte first and then its payload; a response
        /// with no payload writes only the byte.
        /// </summary>
        public abstract void Write(BinaryWriter writer);
    }

    /// <summary>
    /// Request to change the values of settings defined or updated in the Complimentary Settings Plugin Node for a specific connection.
    /// </summary>
    internal class SettingsDefinedRequest
    {
        /// <summary>
        /// Command code 14. The message holds four Int32 settings and no connection handle, so it
        /// is 1 + 16 = 17 bytes long.
        /// </summary>
        public const byte CommandByte = 14;

        public SettingsDefinedRequest(int operationTimeout, int pipeConnectTimeout, int terminateProcessDelay, int connectionIdleTime)
        {
            OperationTimeout = operationTimeout;
            PipeConnectTimeout = pipeConnectTimeout;
            TerminateProcessDelay = terminateProcessDelay;
            ConnectionIdleTime = connectionIdleTime;
        }

        public SettingsDefinedRequest(BinaryReader reader)
        {
            OperationTimeout = reader.ReadInt32();
            PipeConnectTimeout = reader.ReadInt32();
            TerminateProcessDelay = reader.ReadInt32();
            ConnectionIdleTime = reader.ReadInt32();
        }

        /// <summary>
        /// Thanks to the public setters, values can change after construction, and Write sends
        /// whatever they hold when it is called.
        /// </summary>
        public int OperationTimeout { get; set; }
        public int PipeConnectTimeout { get; set; }
        public int TerminateProcessDelay { get; set; }
        public int ConnectionIdleTime { get; set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(OperationTimeout);
            writer.Write(PipeConnectTimeout);
            writer.Write(TerminateProcessDelay);
            writer.Write(ConnectionIdleTime);
        }
    }

    /// <summary>
    /// Header code 125 with no payload, so the whole response is one byte. There is no reading
    /// constructor because nothing follows the header.
    /// </summary>
    internal class TrueResponse : Response
    {
        public const byte HeaderByte = 125;

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);
        }
    }

    /// <summary>
    /// Like LevelMetadata, a record without a code byte and with public setters, read by its
    /// constructor and written by WriteOn in the same field order.
    /// </summary>
    internal class VariableMetadata
    {
        public VariableMetadata()
        {
        }

        internal VariableMetadata(BinaryReader reader)
        {
            Name = reader.ReadString();
            Caption = reader.ReadString();
            Description = reader.ReadString();
            // OrdinalNumber and VariableType are read as 2-byte Int16 values, DataType and the
            // three processing fields as Int32, and MaxLength as Int64. These widths follow the
            // property types and must match WriteOn.
            OrdinalNumber = reader.ReadInt16();

            VariableType = reader.ReadInt16();
            AbapDataType = reader.ReadString();
            DataType = reader.ReadInt32();
            MaxLength = reader.ReadInt64();

            VariableProcessingType = reader.ReadInt32();
            VariableSelectionType = reader.ReadInt32();
            EntryType = reader.ReadInt32();

            DefaultValueMin = reader.ReadString();
            DefaultValueMinCaption = reader.ReadString();

            DefaultValueMax = reader.ReadString();
            DefaultValueMaxCaption = reader.ReadString();

            ReferenceHierarchy = reader.ReadString();
            ReferenceDimension = reader.ReadString();
        }

        public string Name { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public short OrdinalNumber { get; set; }
        public short VariableType { get; set; }
        public string AbapDataType { get; set; }
        public int DataType { get; set; }
        public long MaxLength { get; set; }
        public int VariableProcessingType { get; set; }
        public int VariableSelectionType { get; set; }
        public int EntryType { get; set; }
        public string DefaultValueMin { get; set; }
        public string DefaultValueMinCaption { get; set; }
        public string DefaultValueMax { get; set; }
        public string DefaultValueMaxCaption { get; set; }
        public string ReferenceHierarchy { get; set; }
        public string ReferenceDimension { get; set; }

        public void WriteOn(BinaryWriter writer)
        {
            writer.Write(Name ?? string.Empty);
            writer.Write(Caption ?? string.Empty);
            writer.Write(Description ?? string.Empty);
            // Because OrdinalNumber is a short, this call resolves to Write(short) and emits 2
            // bytes, matching ReadInt16. Changing the property to int would widen it to 4 bytes
            // and misalign the reader.
            writer.Write(OrdinalNumber);

            writer.Write(VariableType);
            writer.Write(AbapDataType ?? string.Empty);
            writer.Write(DataType);
            writer.Write(MaxLength);

            writer.Write(VariableProcessingType);
            writer.Write(VariableSelectionType);
            writer.Write(EntryType);

            // The default values and captions come in min/max pairs. Nulls are sent as empty, so
            // after reading, an unset bound cannot be told apart from an empty one.
            writer.Write(DefaultValueMin ?? string.Empty);
            writer.Write(DefaultValueMinCaption ?? string.Empty);
            writer.Write(DefaultValueMax ?? string.Empty);
            writer.Write(DefaultValueMaxCaption ?? string.Empty);

            writer.Write(ReferenceHierarchy ?? string.Empty);
            writer.Write(ReferenceDimension ?? string.Empty);
        }
    }
}
