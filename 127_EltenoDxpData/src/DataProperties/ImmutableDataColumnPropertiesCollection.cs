/*
 * Holds a fixed list of per-column property containers and serializes that list with custom
 * serialization. The internal constructor rejects a null list or a null element and then copies
 * the list. The serialization constructor and GetObjectData read and write the same list under one
 * key. The public property builds a new ImmutableList from the stored list on each call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Immutable property collection for <see cref="ImmutableDataColumnProperties"/>.
    /// </summary>
    [Serializable]
    [Immutable]
    [PersistenceVersion(6, 0)]
    internal sealed class ImmutableDataColumnPropertiesCollection : ISerializable
    {
        private readonly List<UnboundPropertyContainer> dataColumnPropertiesCollection;

        /// <summary>
        /// Creates a new ImmutableDataColumnPropertiesCollection instance.
        /// </summary>
        /// <param name="dataColumnPropertiesCollection">The collection of ImmutableDataColumnProperties instances.</param>
        internal ImmutableDataColumnPropertiesCollection(IList<UnboundPropertyContainer> dataColumnPropertiesCollection)
        {
            // A null argument list is rejected before the element check below runs over it.
            Robustness.ValidateArgumentNotNull("dataColumnPropertiesCollection", dataColumnPropertiesCollection);
            // Each element is checked for null, so every container in the stored list is non-null.
            Robustness.ValidateArgumentElements<UnboundPropertyContainer>("dataColumnPropertiesCollection", dataColumnPropertiesCollection, Robustness.ValidateArgumentNotNull);

            // Copying keeps this instance's contents apart from later changes to the caller's
            // list.
            this.dataColumnPropertiesCollection = new List<UnboundPropertyContainer>(dataColumnPropertiesCollection);
        }

        private ImmutableDataColumnPropertiesCollection(SerializationInfo info, StreamingContext context)
        {
            // The key must match the one written in GetObjectData, or saved documents no longer
            // load.
            this.dataColumnPropertiesCollection = (List<UnboundPropertyContainer>)info.GetValue("DataColumnPropertiesCollection", typeof(List<UnboundPropertyContainer>));
        }

        #region SerializableObject members

        /// <summary>
        /// Gets object data when serializing.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // This key is the only thing written, so the list is the whole persisted state.
            info.AddValue("DataColumnPropertiesCollection", this.dataColumnPropertiesCollection);
        }

        #endregion

        /// <summary>
        /// Gets the collection of column properties as a list.
        /// </summary>
        public IList<UnboundPropertyContainer> DataColumnPropertiesCollection
        {
            // A new ImmutableList is built on every read, so callers get no handle to the private
            // list field.
            get { return new ImmutableList<UnboundPropertyContainer>(this.dataColumnPropertiesCollection); }
        }
    }
}
