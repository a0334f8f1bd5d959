using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// <para>
    /// This class provides a mechanism to preserve types in serialization that cannot be resolved at
    /// runtime and allows for late resolution of those types when needed.
    /// </para>
    /// <para>
    /// Special care must be taken to ensure that instances of this type will always exist in one single instance per unique value. Reference comparison will be done to determine equality.
    /// </para>
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class UnknownObject : ISerializable, IExplicitlyClonable
    {
        /// <summary>
        /// Name-value pairs in the order they were read, written back in that same order on
        /// serialization.
        /// </summary>
        private readonly KeyValuePair<string, object>[] fields;
        private readonly SerializedTypeInfo typeInfo;

        private UnknownObject()
        {
        }

        #region Deserialization constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="UnknownObject"/> class for Deserialization.
        /// <para>
        /// This method should never be called directly, it is a required constructor for Deserialization.
        /// </para>
        /// </summary>
        /// <param name="sInfo"></param>
        /// <param name="context"></param>
        protected UnknownObject(SerializationInfo sInfo, StreamingContext context)
        {
            // Sized from MemberCount, so every entry of the info must be filled by the loop below.
            this.fields = new KeyValuePair<string, object>[sInfo.MemberCount];
            var i = 0;
            foreach (var serKeyValuePair in sInfo)
            {
                var localField = new KeyValuePair<string, object>(serKeyValuePair.Name, serKeyValuePair.Value);
                this.fields[i] = localField;
                i++;
            }

            // Needs a DeserializationContext, so this type can be read only through this
            // persistence layer and not by a plain formatter.
            var deserializationContext = (DeserializationContext)context.Context;
            this.typeInfo = deserializationContext.GetSerializedType(sInfo);
        }
        #endregion

        #region ISerializable
        /// <summary>
        /// This method is called by a serialization system to serialize this instance.
        /// </summary>
        /// <param name="sInfo"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo sInfo, StreamingContext context)
        {
            Array.ForEach(this.fields, field => sInfo.AddValue(field.Key, field.Value));

            // Records the original type information so the output keeps the unresolved type name
            // instead of UnknownObject.
            var serializationContext = (SerializationContext)context.Context;
            serializationContext.RecordSerializedType(sInfo, this.typeInfo);
        }

        #endregion

        #region IExplicitlyClonable Members

        object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
        {
            return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
        }

        void IExplicitlyClonable.UpdateReferences(CloneDict dict)
        {
            StandInHelper.UpdateReferences(this.fields, dict);
        }
        #endregion

        #region Properties
        internal SerializedTypeInfo TypeInfo { get { return this.typeInfo; } }
        #endregion

        #region Public Methods
        /// <inheritdoc/>
        public override string ToString()
        {
            // Debug text with one "Key = Value" line per stored field.
            return string.Join(Environment.NewLine, Array.ConvertAll(this.fields, f => string.Format("{0} = {1}", f.Key, f.Value)));
        }
        #endregion
    }
}
