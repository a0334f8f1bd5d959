/*
 * Wraps IRowIndexMap instances in immutable, serializable holders and restores them when persisted
 * data is read back. Wrap and WrapManyToMany choose one of five private subclasses from the
 * concrete map type: many-to-many, IndexMap, IdentityIndexMap, empty many-to-many, or a null
 * placeholder. On save, GetObjectData writes a 6/0 persistence version pair and then calls the
 * subclass's GetObjectDataCore. Most subclasses store their map as a BinaryFormatter payload
 * inside an EmbeddedResource through SerializeEmbeddedIndexMap, and their deserialization
 * constructors read it back through DeserializeEmbeddedIndexMap. The empty many-to-many wrapper
 * stores only its two row counts and rebuilds the map from them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Data.IndexMaps;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// Represents immutable records of instances <see cref="IRowIndexMap"/>.
    /// </summary>
    [Immutable]
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal abstract class ImmutableRowIndexMap
        : ISerializable
    {
        /// <summary>
        /// Key under which the EmbeddedResource object is stored in SerializationInfo;
        /// SerializeEmbeddedIndexMap writes it and DeserializeEmbeddedIndexMap reads it, so both
        /// must use the same string.
        /// </summary>
        private const string EmbeddedResource = "EmbeddedResource";
        /// <summary>
        /// Name given to the EmbeddedResource that holds the binary-serialized map.
        /// </summary>
        private const string EmbeddedIndexMap = "EmbeddedIndexMap";

        /// <summary>
        /// Gets the wrapped item.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
        public abstract IRowIndexMap RowIndexMap
        {
            get;
        }

        /// <summary>
        /// Default constructor for derived classes.
        /// </summary>
        protected ImmutableRowIndexMap()
        {
        }

        /// <summary>
        /// Deserialization constructor for derived classes.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        protected ImmutableRowIndexMap(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Wraps an existing <see cref="IRowIndexMap"/> as an <see cref="ImmutableRowIndexMap"/>.
        /// </summary>
        /// <param name="rowIndexMap">An instance of <see cref="IRowIndexMap"/>; all valid types of instances are supported except <see cref="ManyToManyRowIndexMap"/> (see remarks).</param>
        /// <returns>An immutable instance that wraps the supplied mutable index map.</returns>
        /// <remarks>
        /// As <see cref="IndexMap"/> is immutable it can be passed directly to the constructor's
        /// <paramref name="rowIndexMap"/> parameter. Other <see cref="IRowIndexMap"/> implementations
        /// are mutable as data can be added by e.g. calling <see cref="ManyToManyRowIndexMap.AddBaseRow"/>.
        /// The <see cref="ManyToManyRowIndexMap"/> class is treated as a special case as its serialized 
        /// version is constructed from the <see cref="IndexSet"/> instances returned by the 
        /// <see cref="ManyToManyRowIndexMap.GetEnumerator"/> method, that are internally cached to save memory.
        /// </remarks>
        public static ImmutableRowIndexMap Wrap(IRowIndexMap rowIndexMap)
        {
            // The many-to-many case is handled here, before Create, because Create throws
            // InvalidOperationException for ManyToManyRowIndexMap.
            if (rowIndexMap is ManyToManyRowIndexMap manyToManyRowIndexMap)
            {
                return new ImmutableManyToManyRowIndexMap(manyToManyRowIndexMap);
            }

            // Every other input, including null, goes through Create, which picks the wrapper by
            // type or throws.
            return Create(rowIndexMap);
        }

        /// <summary>
        /// Wraps an enumerable of <see cref="IndexSet"/> instances as an <see cref="ImmutableManyToManyRowIndexMap"/>.
        /// </summary>
        /// <param name="derivedRowMappings">An enumerable of <see cref="IndexSet"/> instances that are the
        /// mapping target for subsequent base rows. These instances will be used for serialization.</param>
        /// <param name="baseRowCountIfNoMappings">If <paramref name="derivedRowMappings"/> is empty, return a <see cref="ImmutableManyToManyRowIndexMap"/> with this many base rows.</param>
        /// <returns>An immutable instance that wraps the supplied mutable index map.</returns>
        public static ImmutableRowIndexMap WrapManyToMany(IEnumerable<IndexSet> derivedRowMappings, int baseRowCountIfNoMappings)
        {
            // The enumerator is advanced once to find out whether the sequence is empty without
            // enumerating it twice.
            var enumerator = derivedRowMappings.GetEnumerator();
            if (!enumerator.MoveNext())
            {
                // On the empty path nothing else will use the enumerator, so it is disposed here
                // before returning.
                enumerator.Dispose();
                // With no mappings the result is an empty many-to-many map with
                // baseRowCountIfNoMappings base rows and zero derived rows; for example, 5 gives
                // BaseRowCount 5 and DerivedRowCount 0.
                return new ImmutableEmptyManyToManyRowIndexMap(new EmptyManyToManyRowIndexMap(baseRowCountIfNoMappings, 0));
            }
            // The enumerator already sits on the first IndexSet and is handed to
            // ManyToManyRowIndexMap as is; this method does not dispose it on this path.
            return new ImmutableManyToManyRowIndexMap(new ManyToManyRowIndexMap(enumerator));
        }

        #region ISerializable Members
        /// <summary>
        /// Implementation of <see cref="ISerializable"/>
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These two values are written for every subclass before its own data, so each
            // serialized wrapper starts with the same version pair.
            info.AddValue("PersistenceVersionMajor", 6);
            info.AddValue("PersistenceVersionMinor", 0);

            // Subclass data follows the version entries; the null wrapper adds nothing here.
            this.GetObjectDataCore(info, context);
        }

        /// <summary>
        /// Deserializes an instance of IndexMap or ManyToManyRowIndexMap from a resource named EmbeddedIndexMap.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="type">The type to deserialize.</param>
        /// <returns>Deserialized instance.</returns>
        internal static IRowIndexMap DeserializeEmbeddedIndexMap(SerializationInfo info, Type type)
        {
            // The argument is checked for null through Robustness.ValidateArgumentNotNull before
            // the stream is opened.
            Robustness.ValidateArgumentNotNull("type", type);

            // Reads the EmbeddedResource stored under the EmbeddedResource key and opens it for
            // reading; the using block closes the stream after deserialization.
            using (Stream stream = ((Elteno.Dxp.Framework.Persistence.EmbeddedResource)info.GetValue(EmbeddedResource, typeof(Elteno.Dxp.Framework.Persistence.EmbeddedResource))).OpenRead())
            {
                // The formatter uses
                // PersistentDataContainer.AssemblyVersionAgnosticSerializationBinder as its binder
                // when resolving the types named in the stream.
                var formatter = new BinaryFormatter()
                {
                    Binder = new PersistentDataContainer.AssemblyVersionAgnosticSerializationBinder()
                };
                // The result is cast to IRowIndexMap; each caller casts it again to its own
                // concrete map type, so a stream holding a different type ends in
                // InvalidCastException.
                return (IRowIndexMap)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Serializes instance of IndexMap or ManyToManyRowIndexMap to a resource named EmbeddedIndexMap.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="type">The type to serialize.</param>
        [Protected]
        internal void SerializeEmbeddedIndexMap(SerializationInfo info, Type type)
        {
            // The resource's writer delegate serializes the RowIndexMap property of this instance,
            // so each subclass only supplies the declared type and the override decides which map
            // is written.
            var resource = new Elteno.Dxp.Framework.Persistence.EmbeddedResource(EmbeddedIndexMap,
                                                stream =>
                                                    {
                                                        var formatter = new BinaryFormatter();
                                                        formatter.Serialize(stream, RowIndexMap);
                                                    },
                                                null);
            // The resource is added under the shared EmbeddedResource key, which is the key
            // DeserializeEmbeddedIndexMap reads.
            info.AddValue(EmbeddedResource, resource, type);

        }
        #endregion

        /// <summary>
        /// Maps a non-many-to-many IRowIndexMap to its wrapper; the checks run in a fixed order,
        /// and an unknown type ends in an exception naming the type.
        /// </summary>
        private static ImmutableRowIndexMap Create(IRowIndexMap rowIndexMap)
        {
            // Null is checked first, both because a null map has its own wrapper and because the
            // Immutable check below would dereference it.
            if (rowIndexMap == null)
            {
                // The null wrapper returns null from RowIndexMap and writes only the version
                // entries.
                return new ImmutableNullIndexMap();
            }

            // Only maps whose Immutable property is true are accepted; the check comes before any
            // type test, so an IndexMap or IdentityIndexMap that is not immutable is rejected too.
            Robustness.Validate(rowIndexMap.Immutable, "The object must be immutable.");

            // ManyToManyRowIndexMap is supported but we expect a WrapManyToMany call.
            if (rowIndexMap is ManyToManyRowIndexMap)
                throw new InvalidOperationException("ImmutableRowIndexMap.Create does not support ManyToManyRowIndexMap. Instead use WrapManyToMany.");

            // IndexMap and IdentityIndexMap are the normal values that are set by DataStorage.

            if (rowIndexMap is IndexMap indexMap)
                return new ImmutableIndexMap(indexMap);

            // IdentityIndexMap is tested after IndexMap, so an object matching both would get the
            // IndexMap wrapper.
            if (rowIndexMap is IdentityIndexMap identityIndexMap)
                return new ImmutableIdentityIndexMap(identityIndexMap);


            // EmptyManyToManyRowIndexMap is the value used for both source-to-table and table-to-source when there 
            // is a many-to-many relation.
            if (rowIndexMap is EmptyManyToManyRowIndexMap emptyManyToManyRowIndexMap)
                return new ImmutableEmptyManyToManyRowIndexMap(emptyManyToManyRowIndexMap);

            // Reached for any IRowIndexMap implementation not tested above; the message includes
            // the full type name of the object.
            throw ExceptionHelper.InvalidOperation("Unexpected type of index map: '{0}'.", rowIndexMap.GetType().FullName);
        }

        #region Persistence code for derived classes
        /// <summary>
        /// Implementation of <see cref="ISerializable"/>.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        protected abstract void GetObjectDataCore(SerializationInfo info, StreamingContext context);
        #endregion

        #region Implementations of embedded IRowIndexMap
        /// <summary>
        /// Wrapper for <see cref="ManyToManyRowIndexMap"/>.
        /// </summary>
        /// <remarks>
        /// This class is serializable, but enforced by this constructor:
        /// <code>public ImmutableRowIndexMap(SerializationInfo info, StreamingContext context)</code>
        /// </remarks>
        [Serializable]
        [Immutable]
        [PersistenceVersion(6, 0)]
        private sealed class ImmutableManyToManyRowIndexMap
            : ImmutableRowIndexMap
        {
            /// <summary>
            /// Holds the map reference exactly as passed in; the wrapper does not copy it.
            /// </summary>
            private readonly ManyToManyRowIndexMap indexMap;

            /// <summary>
            /// Used by Wrap for an existing map and by WrapManyToMany for one built from a
            /// non-empty enumerator.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public ImmutableManyToManyRowIndexMap(ManyToManyRowIndexMap indexMap)
            {
                this.indexMap = indexMap;
            }

            /// <exception cref="SerializationException">The embedded resource is missing.</exception>
            /// <exception cref="SerializationException">The serialized type has a name that doesn't match any type in the current assembly.</exception>
            public ImmutableManyToManyRowIndexMap(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // Rebuilds the map from the embedded resource written by GetObjectDataCore below.
                this.indexMap = (ManyToManyRowIndexMap)DeserializeEmbeddedIndexMap(info, typeof(ManyToManyRowIndexMap));
            }

            /// <summary>
            /// The embedded <see cref="ManyToManyRowIndexMap"/>.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Nothing that can be done. Well, maybe adding an exception to the documentation...")]
            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public override IRowIndexMap RowIndexMap => this.indexMap;

            protected override void GetObjectDataCore(SerializationInfo info, StreamingContext context)
            {
                // Embeds the map as a binary payload; the map itself is read through the
                // RowIndexMap override.
                SerializeEmbeddedIndexMap(info, typeof(ManyToManyRowIndexMap));
            }
        }

        /// <summary>
        /// Wraps an instance of <see cref="IndexMap"/>.
        /// </summary>
        /// <remarks>
        /// This class is serializable, but enforced by this constructor:
        /// <code>public ImmutableRowIndexMap(SerializationInfo info, StreamingContext context)</code>
        /// </remarks>
        [Serializable]
        [Immutable]
        [PersistenceVersion(6, 0)]
        private sealed class ImmutableIndexMap
            : ImmutableRowIndexMap
        {
            /// <summary>
            /// The wrapped IndexMap reference, stored as given and returned by RowIndexMap.
            /// </summary>
            private readonly IndexMap indexMap;

            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public ImmutableIndexMap(IndexMap indexMap)
            {
                this.indexMap = indexMap;
            }

            /// <exception cref="SerializationException">The embedded resource is missing.</exception>
            /// <exception cref="SerializationException">The serialized type has a name that doesn't match any type in the current assembly.</exception>
            public ImmutableIndexMap(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // Reads back the payload written by GetObjectDataCore and casts it to IndexMap.
                this.indexMap = (IndexMap)DeserializeEmbeddedIndexMap(info, typeof(IndexMap));
            }

            /// <summary>
            /// The embedded <see cref="IndexMap"/>.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public override IRowIndexMap RowIndexMap => this.indexMap;

            protected override void GetObjectDataCore(SerializationInfo info, StreamingContext context)
            {
                // Writes the IndexMap as an embedded binary resource declared as IndexMap.
                SerializeEmbeddedIndexMap(info, typeof(IndexMap));
            }
        }

        /// <summary>
        /// Wraps an instance of <see cref="IdentityIndexMap"/>.
        /// </summary>
        /// <remarks>
        /// This class is serializable, but enforced by this constructor:
        /// <code>public ImmutableRowIndexMap(SerializationInfo info, StreamingContext context)</code>
        /// </remarks>
        [Serializable]
        [Immutable]
        [PersistenceVersion(6, 0)]
        private sealed class ImmutableIdentityIndexMap
            : ImmutableRowIndexMap
        {
            /// <summary>
            /// The wrapped IdentityIndexMap reference, stored as given.
            /// </summary>
            private readonly IdentityIndexMap indexMap;

            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public ImmutableIdentityIndexMap(IdentityIndexMap indexMap)
            {
                this.indexMap = indexMap;
            }

            /// <exception cref="SerializationException">The embedded resource is missing.</exception>
            /// <exception cref="SerializationException">The serialized type has a name that doesn't match any type in the current assembly.</exception>
            public ImmutableIdentityIndexMap(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // Reads back the payload written by GetObjectDataCore and casts it to
                // IdentityIndexMap.
                this.indexMap = (IdentityIndexMap)DeserializeEmbeddedIndexMap(info, typeof(IdentityIndexMap));
            }

            /// <summary>
            /// The embedded <see cref="IdentityIndexMap"/>.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public override IRowIndexMap RowIndexMap => this.indexMap;

            protected override void GetObjectDataCore(SerializationInfo info, StreamingContext context)
            {
                // Writes the IdentityIndexMap as an embedded binary resource.
                SerializeEmbeddedIndexMap(info, typeof(IdentityIndexMap));
            }
        }

        /// <summary>
        /// Wraps a <code>null</code> instance of <see cref="IRowIndexMap"/>.
        /// </summary>
        /// <remarks>
        /// This class is serializable, but enforced by this constructor:
        /// <code>public ImmutableRowIndexMap(SerializationInfo info, StreamingContext context)</code>
        /// </remarks>
        [Serializable]
        [Immutable]
        [PersistenceVersion(6, 0)]
        private sealed class ImmutableNullIndexMap
            : ImmutableRowIndexMap
        {
            /// <summary>
            /// Created by Create when the input map is null.
            /// </summary>
            public ImmutableNullIndexMap()
            {
            }

            /// <summary>
            /// Nothing is read on deserialization because GetObjectDataCore writes nothing.
            /// </summary>
            public ImmutableNullIndexMap(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            /// <summary>
            /// The embedded <code>null</code>.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public override IRowIndexMap RowIndexMap => null;

            /// <summary>
            /// Left empty, so a serialized null wrapper holds only the two version entries from
            /// GetObjectData.
            /// </summary>
            protected override void GetObjectDataCore(SerializationInfo info, StreamingContext context)
            {
            }
        }

        /// <summary>
        /// Wraps an instance of <see cref="EmptyManyToManyRowIndexMap"/>
        /// </summary>
        /// <remarks>
        /// This class is serializable, but enforced by this constructor:
        /// <code>public ImmutableRowIndexMap(SerializationInfo info, StreamingContext context)</code>
        /// </remarks>
        [Serializable]
        [Immutable]
        [PersistenceVersion(7, 0)]
        private sealed class ImmutableEmptyManyToManyRowIndexMap
            : ImmutableRowIndexMap
        {
            /// <summary>
            /// The two counts are the only data persisted for this wrapper; the map itself is
            /// rebuilt from them on load.
            /// </summary>
            private readonly int baseRowCount;
            private readonly int derivedRowCount;

            /// <summary>
            /// Excluded from serialization; the deserialization constructor recreates it from the
            /// two counts.
            /// </summary>
            [NonSerialized]
            private readonly EmptyManyToManyRowIndexMap indexMap;

            /// <summary>
            /// The counts are copied from the map at construction, so the map must not be null
            /// here.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public ImmutableEmptyManyToManyRowIndexMap(EmptyManyToManyRowIndexMap indexMap)
            {
                this.indexMap = indexMap;
                this.derivedRowCount = indexMap.DerivedRowCount;
                this.baseRowCount = indexMap.BaseRowCount;
            }

            /// <exception cref="SerializationException">The embedded resource is missing.</exception>
            /// <exception cref="SerializationException">The serialized type has a name that doesn't match any type in the current assembly.</exception>
            public ImmutableEmptyManyToManyRowIndexMap(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // Reads the keys written by GetObjectDataCore; the names must stay identical on
                // both sides.
                baseRowCount = info.GetInt32("BaseRowCount");
                derivedRowCount = info.GetInt32("DerivedRowCount");

                // A new EmptyManyToManyRowIndexMap is built from the restored counts, so the
                // reloaded map has the same base and derived row counts as the saved one.
                this.indexMap = new EmptyManyToManyRowIndexMap(baseRowCount, derivedRowCount);
            }

            /// <summary>
            /// The embedded <see cref="ManyToManyRowIndexMap"/>.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Breaking change")]
            public override IRowIndexMap RowIndexMap => this.indexMap;

            /// <summary>
            /// Writes only the two counts; no embedded resource is used for this type.
            /// </summary>
            protected override void GetObjectDataCore(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("BaseRowCount", baseRowCount);
                info.AddValue("DerivedRowCount", derivedRowCount);
            }
        }
        #endregion
    }
}
