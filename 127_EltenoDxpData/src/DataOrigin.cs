/*
 * Describes where a table's or column's data came from as an immutable value. The abstract
 * DataOrigin has one nested subclass per kind of source, and each holds only the strings, Guids,
 * type identifiers or lists that identify that source. Static factory methods build them, and the
 * stateless kinds are shared through the static instances. Most subclasses override Equals and
 * GetHashCode field by field, so two origins built from the same inputs compare equal. Each
 * implements ISerializable by writing named values in GetObjectData and reading the same keys back
 * in a private constructor, and Accept hands the origin to the DataOriginVisitor overload for its
 * concrete type.
 */
namespace Elteno.Dxp.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Data.Access.Authentication;
    using Elteno.Dxp.Data.DataFunctions;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using DocumentModel = Elteno.Dxp.Framework.DocumentModel;

    /// <summary>
    /// DataOrigin describes where data was gotten from.
    /// </summary>
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    internal abstract class DataOrigin : ISerializable
    {
        /// <summary>
        /// A data origin describing a column without history.
        /// </summary>
        public static readonly DataOrigin Persistence = new PersistenceOrigin();
        /// <summary>
        /// A data origin describing an empty table.
        /// </summary>
        public static readonly DataOrigin EmptyDataTable = new EmptyTopOrigin();
        /// <summary>
        /// A data origin describing a column from an ApiDataRowReader.
        /// </summary>
        public static readonly DataOrigin ApiDataRowReaderColumn = new ApiDataRowReaderColumnOrigin();
        /// <summary>
        /// Defines a data origin for temporary data
        /// </summary>
        public static readonly DataOrigin Temporary = new TemporaryDataOrigin();

        /// <summary>
        /// Origin with no state that does not override Equals or GetHashCode, so equality is by
        /// reference. Every use of the shared Temporary instance therefore compares equal only to
        /// itself. It is also the one kind that cannot be visited.
        /// </summary>
        [Serializable]
        [NotPersisted]
        internal sealed class TemporaryDataOrigin : DataOrigin
        {
            public TemporaryDataOrigin() : base()
            {
            }

            /// <summary>
            /// Reads nothing back because GetObjectData below writes nothing. The two must stay in
            /// step if a field is ever added.
            /// </summary>
            TemporaryDataOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                // Throws instead of dispatching, because DataOriginVisitor is never given an
                // overload for this kind. Any code that visits origins must not meet the Temporary
                // instance.
                throw ExceptionHelper.NotSupported("TemporaryDataOrigin is only used in contexts where no columns are created so should not need visiting");
            }
        }
        
        /// <summary>
        /// Identifies data read from a database by three strings: the connection string, the SQL
        /// statement and the data source name. Two origins are equal only when all three match
        /// exactly.
        /// </summary>
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        [Serializable]
        internal sealed class DatabaseDataSourceOrigin : DataOrigin
        {
            readonly string connectionString;
            readonly string sqlStatement;
            readonly string dataSourceName;

            public DatabaseDataSourceOrigin(string connectionString, string sqlStatement, string dataSourceName)
            {
                this.connectionString = connectionString;
                this.sqlStatement = sqlStatement;
                this.dataSourceName = dataSourceName;
            }

            /// <summary>
            /// Deserialization constructor called by the formatter. The keys "ConnectorString",
            /// "SqlStatement" and "DataSourceName" must match those written in GetObjectData, or
            /// reading a stored origin fails.
            /// </summary>
            DatabaseDataSourceOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                connectionString = info.GetString("ConnectionString");
                sqlStatement = info.GetString("SqlStatement");
                dataSourceName = info.GetString("DataSourceName");
            }

            /// <summary>
            /// Writes only this class's fields. The abstract base contributes no values, so there
            /// is nothing to chain to.
            /// </summary>
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("ConnectionString", connectionString);
                info.AddValue("SqlStatement", sqlStatement);
                info.AddValue("DataSourceName", dataSourceName);
            }

            public string ConnectionString
            {
                get { return connectionString; }
            }

            public string SqlStatement
            {
                get { return sqlStatement; }
            }

            public string DataSourceName
            {
                get { return dataSourceName; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            /// <summary>
            /// Compares the three strings ordinally, so case differences make origins unequal. It
            /// returns false at the first mismatch, in the order connection string, statement,
            /// name, and an object of any other type is never equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                DatabaseDataSourceOrigin other = obj as DatabaseDataSourceOrigin;
                if (other == null)
                {
                    return false;
                }
                if (!connectionString.EqualsOrdinal(other.connectionString))
                {
                    return false;
                }
                if (!sqlStatement.EqualsOrdinal(other.sqlStatement))
                {
                    return false;
                }
                return dataSourceName.EqualsOrdinal(other.dataSourceName);
            }

            /// <summary>
            /// Folds the three string hashes with multiplier 137, so field order affects the
            /// result. For example, hashes 1, 2 and 3 give 137*1+2 = 139, then 137*139+3 = 19046.
            /// Larger values wrap under unchecked arithmetic. Every field must be non-null, because
            /// GetHashCode is called on each one.
            /// </summary>
            public override int GetHashCode()
            {
                int result = connectionString.GetHashCode();
                result = 137 * result + sqlStatement.GetHashCode();
                result = 137 * result + dataSourceName.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// Fallback origin for data read through an IDataReader of a type with no specific origin.
        /// Only the full name of the reader's runtime type is kept, not the reader itself.
        /// </summary>
        [Serializable]
        [NotPersisted]
        internal sealed class UnknownIDataReaderOrigin : DataOrigin
        {
            readonly string fullTypeName;

            /// <summary>
            /// Stores Type.FullName, so origins made from any two readers of the same class compare
            /// equal.
            /// </summary>
            public UnknownIDataReaderOrigin(Type type)
            {
                this.fullTypeName = type.FullName;
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // The lowercase key "fullTypeName" must match the one read by the deserialization
                // constructor below.
                info.AddValue("fullTypeName", fullTypeName, typeof(string));
            }

            /// <summary>
            /// Does not chain to the base deserialization constructor. That base constructor does
            /// nothing, so no state is lost.
            /// </summary>
            UnknownIDataReaderOrigin(SerializationInfo info, StreamingContext context)
            {
                this.fullTypeName = info.GetString("fullTypeName");
            }

            public string FullTypeName
            {
                get { return fullTypeName; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                UnknownIDataReaderOrigin other = obj as UnknownIDataReaderOrigin;
                return other != null && this.fullTypeName.EqualsOrdinal(other.fullTypeName);
            }

            public override int GetHashCode()
            {
                return fullTypeName.GetHashCode();
            }
        }

        /// <summary>
        /// Stateless origin, reached through the static Persistence instance. Every instance equals
        /// every other, so a freshly deserialized copy equals the shared one.
        /// </summary>
        [Serializable]
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        internal sealed class PersistenceOrigin : DataOrigin
        {
            public PersistenceOrigin() : base()
            {
            }

            PersistenceOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            /// <summary>
            /// A fixed hash is consistent with Equals, since all instances are equal. Each
            /// stateless kind uses a different constant (37, 79, 13), which keeps them apart in
            /// hashed collections.
            /// </summary>
            public override int GetHashCode()
            {
                return 37;
            }

            public override bool Equals(object obj)
            {
                return obj is PersistenceOrigin;
            }
        }

        /// <summary>
        /// Stateless origin behind the static EmptyDataTable instance. Any two instances are equal,
        /// and the hash is the constant 79.
        /// </summary>
        [Serializable]
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        internal sealed class EmptyTopOrigin : DataOrigin
        {
            public EmptyTopOrigin() : base()
            {
            }

            EmptyTopOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override int GetHashCode()
            {
                return 79;
            }

            public override bool Equals(object obj)
            {
                return obj is EmptyTopOrigin;
            }
        }

        /// <summary>
        /// Stateless origin behind the static ApiDataRowReaderColumn instance. Equality is by type
        /// alone, with constant hash 13.
        /// </summary>
        [Serializable]
        [NotPersisted]
        internal sealed class ApiDataRowReaderColumnOrigin : DataOrigin
        {
            public ApiDataRowReaderColumnOrigin() : base()
            {
            }

            ApiDataRowReaderColumnOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override int GetHashCode()
            {
                return 13;
            }

            public override bool Equals(object obj)
            {
                return obj is ApiDataRowReaderColumnOrigin;
            }
        }

        /// <summary>
        /// Identifies data from a custom data source by the source type's full name and a display
        /// name. Both take part in equality, so the same type with a different display name gives a
        /// different origin.
        /// </summary>
        [Serializable]
        [NotPersisted]
        internal sealed class CustomDataSourceOrigin : DataOrigin
        {
            readonly string displayName;
            readonly string fullTypeName;

            public CustomDataSourceOrigin(string fullTypeName, string displayName)
            {
                this.fullTypeName = fullTypeName;
                this.displayName = displayName;
            }

            /// <summary>
            /// The keys "FullTypeName" and "DisplayName" must match those written by GetObjectData.
            /// </summary>
            CustomDataSourceOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                fullTypeName = info.GetString("FullTypeName");
                displayName = info.GetString("DisplayName");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("FullTypeName", fullTypeName);
                info.AddValue("DisplayName", displayName);
            }

            public string FullTypeName
            {
                get { return fullTypeName; }
            }

            public string DisplayName
            {
                get { return displayName; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                CustomDataSourceOrigin other = obj as CustomDataSourceOrigin;
                if (other == null)
                {
                    return false;
                }
                // Both strings are compared ordinally. A null field would reach GetHashCode below,
                // which is why the CustomDataSource factory turns a null display name into an
                // empty string.
                return fullTypeName.EqualsOrdinal(other.fullTypeName) && displayName.EqualsOrdinal(other.displayName);
            }

            public override int GetHashCode()
            {
                // Combines the two hashes as 137*h(type)+h(display). For example, hashes 5 and 7
                // give 692.
                return 137 * fullTypeName.GetHashCode() + displayName.GetHashCode();
            }
        }

        /// <summary>
        /// Identifies data produced by a custom calculation through its
        /// DocumentModel.TypeIdentifier. Equality and hashing rely entirely on that type's own
        /// Equals and GetHashCode.
        /// </summary>
        [Serializable]
        [NotPersisted]
        internal sealed class CustomCalculationOrigin : DataOrigin
        {
            readonly DocumentModel.TypeIdentifier typeIdentifier;

            public CustomCalculationOrigin(DocumentModel.TypeIdentifier typeIdentifier)
            {
                this.typeIdentifier = typeIdentifier;
            }

            CustomCalculationOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                // Reads the identifier back under the key "TypeIdentifier", the same key that
                // GetObjectData writes.
                typeIdentifier = info.GetValue<DocumentModel.TypeIdentifier>("TypeIdentifier");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("TypeIdentifier", typeIdentifier);
            }

            public DocumentModel.TypeIdentifier TypeIdentifier
            {
                get { return typeIdentifier; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override int GetHashCode()
            {
                return typeIdentifier.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                CustomCalculationOrigin other = obj as CustomCalculationOrigin;
                if (other == null)
                {
                    return false;
                }
                return typeIdentifier.Equals(other.typeIdentifier);
            }
        }

        /// <summary>
        /// Identifies data produced by a custom data transformation by the transformation type's
        /// full name only. Equality is an ordinal comparison of that name.
        /// </summary>
        [Serializable]
        [PersistenceVersion( 56, 0 )]
        [PersistenceCompatibilityTypeAdded( 56, 0 )]
        internal sealed class CustomDataTransformationOrigin : DataOrigin
        {
            readonly string fullTypeName;

            public CustomDataTransformationOrigin(string fullTypeName)
            {
                this.fullTypeName = fullTypeName;
            }

            CustomDataTransformationOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                fullTypeName = info.GetString("FullTypeName");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("FullTypeName", fullTypeName);
            }

            public string FullTypeName
            {
                get { return fullTypeName; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                CustomDataTransformationOrigin other = obj as CustomDataTransformationOrigin;
                if (other == null)
                {
                    return false;
                }
                return fullTypeName.EqualsOrdinal(other.fullTypeName);
            }

            public override int GetHashCode()
            {
                return fullTypeName.GetHashCode();
            }
        }

        /// <summary>
        /// Identifies columns from a virtual column producer by the name of the producer's type
        /// identifier, as taken by the VirtualColumnProducer factory. Nothing else about the
        /// producer is kept.
        /// </summary>
        [Serializable]
        [NotPersisted]
        internal sealed class VirtualColumnProducerOrigin : DataOrigin
        {
            readonly string typeIdentifierName;

            public VirtualColumnProducerOrigin(string typeIdentifierName)
            {
                this.typeIdentifierName = typeIdentifierName;
            }

            VirtualColumnProducerOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                // The lowercase key "typeIdentifierName" must match the one written in
                // GetObjectData.
                typeIdentifierName = info.GetString("typeIdentifierName");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("typeIdentifierName", typeIdentifierName, typeof(string));
            }

            public string TypeIdentifierName
            {
                get { return typeIdentifierName; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override int GetHashCode()
            {
                return typeIdentifierName.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                VirtualColumnProducerOrigin other = obj as VirtualColumnProducerOrigin;
                if (other == null)
                {
                    return false;
                }
                // string.Equals on a string argument compares ordinally, which matches the
                // EqualsOrdinal checks used elsewhere in this class.
                return typeIdentifierName.Equals(other.typeIdentifierName);
            }
        }

        /// <summary>
        /// Same shape as UnknownIDataReaderOrigin, but built from a DataReader. Because Equals
        /// checks the exact class, the two kinds never compare equal to each other, even for the
        /// same type name.
        /// </summary>
        [Serializable]
        [NotPersisted]
        internal sealed class UnknownDataReaderOrigin : DataOrigin
        {
            readonly string fullTypeName;

            public UnknownDataReaderOrigin(Type type)
            {
                this.fullTypeName = type.FullName;
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("fullTypeName", fullTypeName, typeof(string));
            }

            /// <summary>
            /// Like the IDataReader variant, this does not chain to the empty base deserialization
            /// constructor.
            /// </summary>
            UnknownDataReaderOrigin(SerializationInfo info, StreamingContext context)
            {
                this.fullTypeName = info.GetString("fullTypeName");
            }

            public string FullTypeName
            {
                get { return fullTypeName; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                UnknownDataReaderOrigin other = obj as UnknownDataReaderOrigin;
                return other != null && this.fullTypeName.EqualsOrdinal(other.fullTypeName);
            }

            public override int GetHashCode()
            {
                return fullTypeName.GetHashCode();
            }
        }

        /// <summary>
        /// Identifies data from an information link by its Guid and its name. Both must match for
        /// equality, with the id compared first and the name compared ordinally.
        /// </summary>
        [Serializable]
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        internal sealed class InformationLinkOrigin : DataOrigin
        {
            readonly Guid id;
            readonly string name;

            public InformationLinkOrigin(Guid id, string name)
            {
                this.id = id;
                this.name = name;
            }

            InformationLinkOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                id = info.GetValue<Guid>("Id");
                name = info.GetString("Name");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // The Guid is stored under "Id" and read back with the generic GetValue, so both
                // sides must keep the same key.
                info.AddValue("Id", id);
                info.AddValue("Name", name);
            }

            public Guid Id
            {
                get { return id; }
            }

            public string Name
            {
                get { return name; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                InformationLinkOrigin other = obj as InformationLinkOrigin;
                if (other == null)
                {
                    return false;
                }
                if (!id.Equals(other.id))
                {
                    return false;
                }
                if (!name.EqualsOrdinal(other.name))
                {
                    return false;
                }
                return true;
            }

            public override int GetHashCode()
            {
                // Hash is 137*h(id)+h(name), which follows the same order of fields that Equals
                // uses.
                int result = id.GetHashCode();
                result = 137 * result + name.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// Identifies data loaded from a library item by Guid and path. Origins built through the
        /// SbdfInLibrary factory always have a non-empty id and path.
        /// </summary>
        [Serializable]
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        internal sealed class SbdfInLibraryOrigin : DataOrigin
        {
            readonly Guid id;
            readonly string path;

            public SbdfInLibraryOrigin(Guid id, string path)
            {
                this.id = id;
                this.path = path;
            }

            SbdfInLibraryOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                id = info.GetValue<Guid>("Id");
                path = info.GetString("Path");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Id", id);
                info.AddValue("Path", path);
            }

            public Guid Id
            {
                get { return id; }
            }

            public string Path
            {
                get { return path; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                SbdfInLibraryOrigin other = obj as SbdfInLibraryOrigin;
                if (other == null)
                {
                    return false;
                }
                // Compares the id first and then the path ordinally, so the same id with a
                // differently cased path is a different origin.
                if (!id.Equals(other.id))
                {
                    return false;
                }
                if (!path.EqualsOrdinal(other.path))
                {
                    return false;
                }
                return true;
            }

            public override int GetHashCode()
            {
                int result = id.GetHashCode();
                result = 137 * result + path.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// Shared base for connector origins. It holds the connector type id, its display name, the
        /// credentials origin and an ordered list of key/value attributes. Subclasses add the table
        /// or query, serialize these fields through base.GetObjectData, and call base.Equals last.
        /// </summary>
        [Serializable]
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        internal abstract class ConnectorOrigin : DataOrigin
        {
            readonly string typeId;
            readonly string typeIdDisplayName;
            readonly CredentialsOrigin credentialsOrigin;
            readonly ImmutableList<KeyValuePair<string, string>> attributes;

            protected ConnectorOrigin(string typeId,
                                      string typeIdDisplayName,
                                      CredentialsOrigin credentialsOrigin,
                                      ImmutableList<KeyValuePair<string, string>> attributes)
            {
                this.typeId = typeId;
                this.typeIdDisplayName = typeIdDisplayName;
                this.credentialsOrigin = credentialsOrigin;
                this.attributes = attributes;
            }

            /// <summary>
            /// Protected deserialization constructor chained by each subclass. It reads the four
            /// shared keys, which the subclass's own keys must not reuse.
            /// </summary>
            protected ConnectorOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                typeId = info.GetString("TypeId");
                typeIdDisplayName = info.GetString("TypeIdDisplayName");
                credentialsOrigin = info.GetValue<CredentialsOrigin>("CredentialsOrigin");
                attributes = info.GetValue<ImmutableList<KeyValuePair<string, string>>>("Attributes");
            }

            public override void GetObjectData( SerializationInfo info, StreamingContext context )
            {
                info.AddValue("TypeId", typeId);
                info.AddValue("TypeIdDisplayName", typeIdDisplayName);
                // The credentials origin and the attribute list are stored as whole objects, so
                // their types must themselves be serializable by the formatter.
                info.AddValue("CredentialsOrigin", credentialsOrigin);
                info.AddValue("Attributes", attributes);
            }

            public string TypeId
            {
                get { return typeId; }
            }

            public string TypeIdDisplayName
            {
                get { return typeIdDisplayName; }
            }

            public CredentialsOrigin CredentialsOrigin
            {
                get { return credentialsOrigin; }
            }

            public ImmutableList<KeyValuePair<string, string>> Attributes
            {
                get { return attributes; }
            }

            public override bool Equals(object obj)
            {
                // Accepts any ConnectorOrigin subtype. The subclasses first check their own exact
                // type, so a table origin never equals a custom-query origin.
                ConnectorOrigin o = obj as ConnectorOrigin;
                if (o == null)
                {
                    return false;
                }
                if (!typeId.EqualsOrdinal(o.typeId))
                {
                    return false;
                }
                if (!typeIdDisplayName.EqualsOrdinal(o.typeIdDisplayName))
                {
                    return false;
                }
                if (credentialsOrigin != o.credentialsOrigin)
                {
                    return false;
                }
                // Attributes are compared by position, not as a set. For example, [(a,1),(b,2)]
                // and [(b,2),(a,1)] have the same count, but they differ at index 0 and so are
                // unequal.
                if (attributes.Count != o.attributes.Count)
                {
                    return false;
                }
                for (int i = 0; i < attributes.Count; i++)
                {
                    KeyValuePair<string, string> kv1 = attributes[i];
                    KeyValuePair<string, string> kv2 = o.attributes[i];
                    // Keys and values use string.Equals, which is ordinal, and a null key or value
                    // on this side would throw.
                    if (!kv1.Key.Equals(kv2.Key) || !kv1.Value.Equals(kv2.Value))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Folds the type id, display name and credentials hash, then each attribute's key and
            /// value in list order. This keeps the hash order-sensitive, like Equals.
            /// </summary>
            public override int GetHashCode()
            {
                int result = typeId.GetHashCode();
                result = 137 * result + typeIdDisplayName.GetHashCode();
                result = 137 * result + credentialsOrigin.GetHashCode();
                foreach (KeyValuePair<string, string> kv in attributes)
                {
                    result = 137 * result + kv.Key.GetHashCode();
                    result = 137 * result + kv.Value.GetHashCode();
                }
                return result;
            }
        }

        /// <summary>
        /// Connector origin for reading a whole table. It adds the table name and its display name
        /// to the shared connector fields.
        /// </summary>
        [Serializable]
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        internal sealed class ConnectorTableOrigin : ConnectorOrigin
        {
            readonly string table;
            readonly string tableDisplayName;

            public ConnectorTableOrigin(string typeId,
                                        string typeIdDisplayName,
                                        CredentialsOrigin credentialsOrigin,
                                        ImmutableList<KeyValuePair<string, string>> attributes,
                                        string table,
                                        string tableDisplayName) : base(typeId, typeIdDisplayName, credentialsOrigin, attributes)
            {
                this.table = table;
                this.tableDisplayName = tableDisplayName;
            }

            /// <summary>
            /// Chains to the base deserialization constructor first, so the shared connector keys
            /// are read before "Table" and "TableDisplayName".
            /// </summary>
            ConnectorTableOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                table = info.GetString("Table");
                tableDisplayName = info.GetString("TableDisplayName");
            }

            public override void GetObjectData( SerializationInfo info, StreamingContext context )
            {
                // Writes the shared connector keys before its own. This mirrors the
                // deserialization constructor and keeps all six values in one SerializationInfo.
                base.GetObjectData(info, context);
                info.AddValue("Table", table);
                info.AddValue("TableDisplayName", tableDisplayName);
            }

            public string Table
            {
                get { return table; }
            }

            public string TableDisplayName
            {
                get { return tableDisplayName; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            /// <summary>
            /// Checks the table strings before calling base.Equals, so cheap mismatches return
            /// early. Passing obj on to the base is correct because it has already been confirmed
            /// to be a ConnectorTableOrigin.
            /// </summary>
            public override bool Equals(object obj)
            {
                ConnectorTableOrigin other = obj as ConnectorTableOrigin;
                if (other == null)
                {
                    return false;
                }
                if (!table.EqualsOrdinal(other.table))
                {
                    return false;
                }
                if (!tableDisplayName.EqualsOrdinal(other.tableDisplayName))
                {
                    return false;
                }
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                // Extends the base hash with the table and then its display name, both scaled by
                // 137, in the same way as the other multi-field origins.
                int result = base.GetHashCode() * 137 + table.GetHashCode();
                result = 137 * result + tableDisplayName.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// Connector origin for a custom query. It adds a display name and the query text, and both
        /// take part in equality ordinally.
        /// </summary>
        [Serializable]
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        internal sealed class ConnectorCustomQueryOrigin : ConnectorOrigin
        {
            readonly string displayName;
            readonly string customQuery;

            public ConnectorCustomQueryOrigin(string typeId,
                                              string typeIdDisplayName,
                                              CredentialsOrigin credentialsOrigin,
                                              ImmutableList<KeyValuePair<string, string>> attributes,
                                              string displayName,
                                              string customQuery) : base(typeId, typeIdDisplayName, credentialsOrigin, attributes)
            {
                this.displayName = displayName;
                this.customQuery = customQuery;
            }

            /// <summary>
            /// Reads the shared connector keys through the base constructor, then "DisplayName" and
            /// "CustomQuery". These keys do not clash with the base keys.
            /// </summary>
            ConnectorCustomQueryOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                displayName = info.GetString("DisplayName");
                customQuery = info.GetString("CustomQuery");
            }

            public override void GetObjectData( SerializationInfo info, StreamingContext context )
            {
                base.GetObjectData(info, context);
                info.AddValue("DisplayName", displayName);
                info.AddValue("CustomQuery", customQuery);
            }

            public string DisplayName
            {
                get { return displayName; }
            }

            public string CustomQuery
            {
                get { return customQuery; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                ConnectorCustomQueryOrigin other = obj as ConnectorCustomQueryOrigin;
                if (other == null)
                {
                    return false;
                }
                if (!displayName.EqualsOrdinal(other.displayName))
                {
                    return false;
                }
                if (!customQuery.EqualsOrdinal(other.customQuery))
                {
                    return false;
                }
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                // Hash is (base*137 + h(displayName))*137 + h(customQuery).
                int result = base.GetHashCode() * 137 + displayName.GetHashCode();
                result = 137 * result + customQuery.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// Identifies one output of a data function. It holds the service type identifier, the
        /// script text or function name, the output parameter's name and display name, the function
        /// definition's display name, and the display names of all outputs in order.
        /// </summary>
        [Serializable]
        [PersistenceVersion(56, 0)]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        internal sealed class DataFunctionOrigin : DataOrigin
        {
            readonly DocumentModel.TypeIdentifier typeIdentifier;
            readonly string scriptOrFunctionName;
            readonly string outputParameterName;
            readonly string outputParameterDisplayName;
            readonly string functionDefinitionDisplayName;
            readonly ImmutableList<string> outputParameterDisplayNames;

            public DataFunctionOrigin(DocumentModel.TypeIdentifier typeIdentifier, 
                                      string scriptOrFunctionName, 
                                      string outputParameterName, 
                                      string outputParameterDisplayName, 
                                      string functionDefinitionDisplayName,
                                      ImmutableList<string> outputParameterDisplayNames)
            {
                this.typeIdentifier = typeIdentifier;
                this.scriptOrFunctionName = scriptOrFunctionName;
                this.outputParameterName = outputParameterName;
                this.outputParameterDisplayName = outputParameterDisplayName;
                this.functionDefinitionDisplayName = functionDefinitionDisplayName;
                this.outputParameterDisplayNames = outputParameterDisplayNames;
            }

            /// <summary>
            /// Does not chain to the base deserialization constructor, which does nothing. The keys
            /// mix lowercase names with "OutputParameterDisplayNames", and each must match
            /// GetObjectData exactly.
            /// </summary>
            DataFunctionOrigin(SerializationInfo info, StreamingContext context)
            {
                this.typeIdentifier = info.GetValue<DocumentModel.TypeIdentifier>("typeIdentifier");
                this.scriptOrFunctionName = info.GetString("scriptOrFunctionName");
                this.outputParameterName = info.GetString("outputParameterName");
                this.outputParameterDisplayName = info.GetString("outputParameterDisplayName");
                this.functionDefinitionDisplayName = info.GetString("functionDefinitionDisplayName");
                this.outputParameterDisplayNames = info.GetValue<ImmutableList<string>>("OutputParameterDisplayNames");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("typeIdentifier", typeIdentifier);
                info.AddValue("scriptOrFunctionName", scriptOrFunctionName);
                info.AddValue("outputParameterName", outputParameterName);
                info.AddValue("outputParameterDisplayName", outputParameterDisplayName);
                info.AddValue("functionDefinitionDisplayName", functionDefinitionDisplayName);
                info.AddValue("OutputParameterDisplayNames", outputParameterDisplayNames);
            }

            public DocumentModel.TypeIdentifier TypeIdentifier
            {
                get { return typeIdentifier; }
            }

            public string ScriptOrFunctionName
            {
                get { return scriptOrFunctionName; }
            }

            public string OutputParameterName
            {
                get { return outputParameterName; }
            }

            public string OutputParameterDisplayName
            {
                get { return outputParameterDisplayName; }
            }

            public ImmutableList<string> OutputParameterDisplayNames
            {
                get { return outputParameterDisplayNames; }
            }

            public string FunctionDefinitionDisplayName
            {
                get { return functionDefinitionDisplayName; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                DataFunctionOrigin other = obj as DataFunctionOrigin;
                if (other == null)
                {
                    return false;
                }
                // Compares every field, so two outputs of the same function are distinct origins
                // because their output parameter names differ.
                if (!typeIdentifier.Equals(other.typeIdentifier))
                {
                    return false;
                }
                if (!this.scriptOrFunctionName.EqualsOrdinal(other.scriptOrFunctionName))
                {
                    return false;
                }
                if (!this.outputParameterName.EqualsOrdinal(other.outputParameterName))
                {
                    return false;
                }
                if (!this.outputParameterDisplayName.EqualsOrdinal(other.outputParameterDisplayName))
                {
                    return false;
                }
                if (!this.functionDefinitionDisplayName.EqualsOrdinal(other.functionDefinitionDisplayName))
                {
                    return false;
                }
                // Output display name lists must have the same length and match element by element
                // in order, with ordinal string comparison.
                if (this.outputParameterDisplayNames.Count != other.outputParameterDisplayNames.Count)
                {
                    return false;
                }
                for (int i = 0; i < this.outputParameterDisplayNames.Count; i++)
                {
                    if (!this.outputParameterDisplayNames[i].Equals(other.outputParameterDisplayNames[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            public override int GetHashCode()
            {
                int result = typeIdentifier.GetHashCode();
                result = 137 * result + this.scriptOrFunctionName.GetHashCode();
                result = 137 * result + this.outputParameterName.GetHashCode();
                result = 137 * result + this.outputParameterDisplayName.GetHashCode();
                result = 137 * result + this.functionDefinitionDisplayName.GetHashCode();
                // Adds each output display name to the hash in list order, keeping it consistent
                // with the ordered comparison in Equals.
                foreach (var odn in this.outputParameterDisplayNames)
                {
                    result = 137 * result + odn.GetHashCode();
                }

                return result;
            }
        }

        /// <summary>
        /// Identifies a custom data function by its DocumentModel.TypeIdentifier alone. Equality
        /// and hashing rely on that identifier.
        /// </summary>
        [Serializable]
        [NotPersisted]
        internal sealed class CustomDataFunctionOrigin : DataOrigin
        {
            readonly DocumentModel.TypeIdentifier typeIdentifier;

            public CustomDataFunctionOrigin(DocumentModel.TypeIdentifier typeIdentifier)
            {
                this.typeIdentifier = typeIdentifier;
            }

            CustomDataFunctionOrigin(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                this.typeIdentifier = info.GetValue<DocumentModel.TypeIdentifier>("TypeIdentifier");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("TypeIdentifier", typeIdentifier);
            }

            public DocumentModel.TypeIdentifier TypeIdentifier
            {
                get { return this.typeIdentifier; }
            }

            public override T Accept<T>(DataOriginVisitor<T> visitor)
            {
                return visitor.Visit(this);
            }

            public override bool Equals(object obj)
            {
                CustomDataFunctionOrigin other = obj as CustomDataFunctionOrigin;
                if (other == null)
                {
                    return false;
                }
                return this.typeIdentifier.Equals(other.typeIdentifier);
            }

            public override int GetHashCode()
            {
                return this.typeIdentifier.GetHashCode();
            }
        }

        /// <summary>
        /// Creates a data origin for an output parameter of a data function.
        /// </summary>
        /// <param name="dfd">The data function definition.</param>
        /// <param name="outputParameter">The output parameter.</param>
        /// <returns>A data origin.</returns>
        public static DataFunctionOrigin DataFunction(DataFunctionDefinition dfd, OutputParameter outputParameter)
        {
            // The script text is preferred when TryGetScript succeeds. Otherwise the function name
            // is used.
            string scriptOrFunctionName;
            if (!dfd.TryGetScript(out scriptOrFunctionName))
            {
                scriptOrFunctionName = dfd.FunctionName;
            }
            // Throws when the chosen string is null or empty. This includes a script that is found
            // but empty, because the function name is consulted only when TryGetScript fails.
            if (string.IsNullOrEmpty(scriptOrFunctionName))
            {
                throw new InvalidOperationException("Expected a script or a function name");
            }
            // Takes the type identifier from dfd.ServiceType and copies every output parameter's
            // display name, in the order dfd.OutputParameters yields them, into a new
            // ImmutableList.
            return new DataFunctionOrigin(dfd.ServiceType, scriptOrFunctionName, outputParameter.Name, outputParameter.DisplayName, dfd.DisplayName, new ImmutableList<string>(dfd.OutputParameters.Select(p => p.DisplayName)));
        }

        public static DataOrigin UnknownIDataReader(IDataReader reader)
        {
            // Uses the reader's runtime type, not its declared type, so the stored name is that of
            // the concrete reader class.
            return new UnknownIDataReaderOrigin(reader.GetType());
        }

        public static DataOrigin CustomDataFunction(DocumentModel.TypeIdentifier typeIdentifier)
        {
            return new CustomDataFunctionOrigin(typeIdentifier);
        }

        public static DataOrigin ConnectorTable(string typeId,
                                                string typeIdDisplayName,
                                                CredentialsOrigin credentialsOrigin,
                                                ImmutableList<KeyValuePair<string, string>> attributes,
                                                string table,
                                                string tableDisplayName)
        {
            return new ConnectorTableOrigin(typeId, typeIdDisplayName, credentialsOrigin, attributes, table, tableDisplayName);
        }

        public static DataOrigin ConnectorCustomQuery(string typeId,
                                                      string typeIdDisplayName,
                                                      CredentialsOrigin credentialsOrigin,
                                                      ImmutableList<KeyValuePair<string, string>> attributes,
                                                      string displayName,
                                                      string customQuery)
        {
            return new ConnectorCustomQueryOrigin(typeId, typeIdDisplayName, credentialsOrigin, attributes, displayName, customQuery);
        }

        public static DataOrigin CustomCalculation(DocumentModel.TypeIdentifier typeIdentifier)
        {
            return new CustomCalculationOrigin(typeIdentifier);
        }

        public static CustomDataSourceOrigin CustomDataSource(Type type, string displayName)
        {
            // Replaces a null display name with an empty string, which keeps Equals and
            // GetHashCode in CustomDataSourceOrigin from being called on null.
            return new CustomDataSourceOrigin(type.FullName, displayName ?? string.Empty);
        }

        public static CustomDataTransformationOrigin CustomDataTransformation(Type type)
        {
            return new CustomDataTransformationOrigin(type.FullName);
        }

        public static DataOrigin InformationLink(Guid id, string name)
        {
            return new InformationLinkOrigin(id, name);
        }

        public static DataOrigin SbdfInLibrary(Guid id, string path)
        {
            // Rejects Guid.Empty and a null or empty path before building the origin. Unlike the
            // other factories, this one checks its arguments.
            if (id == Guid.Empty || string.IsNullOrEmpty(path))
            {
                throw ExceptionHelper.Argument("Expected id and path for sbdf in library origin");
            }
            return new SbdfInLibraryOrigin(id, path);
        }

        public static DataOrigin VirtualColumnProducer(VirtualColumns.VirtualColumnProducer p)
        {
            // Keeps only the name of the producer's TypeId, so all producers sharing that name
            // give equal origins.
            return new VirtualColumnProducerOrigin(p.TypeId.Name);
        }

        public static DataOrigin UnknownDataReader(DataReader reader)
        {
            return new UnknownDataReaderOrigin(reader.GetType());
        }

        public static DataOrigin DatabaseDataSource(string connectionString, string sqlStatement, string dataSourceName)
        {
            return new DatabaseDataSourceOrigin(connectionString, sqlStatement, dataSourceName);
        }

        protected DataOrigin()
        {
        }

        /// <summary>
        /// Base deserialization constructor that reads nothing, since the base class has no fields.
        /// Derived constructors read their own keys.
        /// </summary>
        protected DataOrigin(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Each subclass writes exactly the keys its deserialization constructor reads. The
        /// stateless kinds write none.
        /// </summary>
        public abstract void GetObjectData(SerializationInfo info, StreamingContext context);

        /// <summary>
        /// Double dispatch: each subclass calls visitor.Visit(this), so the overload is picked from
        /// the subclass's own static type. Adding a subclass needs a matching overload on
        /// DataOriginVisitor, or Accept must throw, as the temporary origin does.
        /// </summary>
        public abstract T Accept<T>(DataOriginVisitor<T> visitor);
    }
}
