/*
 * Persisted document node for the Data Relationships tool that holds no fields of its own. The
 * public constructor, the deserialization constructor and GetObjectData each pass straight through
 * to CustomNode, so the serialized content is whatever the base class writes, tagged with
 * PersistenceVersion 3.0.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
    /// <summary>
    /// Represents the persisted state of the Data Relationships tool.
    /// </summary>
    [Serializable, PersistenceVersion(3, 0), Internal.DoNotUseOutsideAssembly]
    internal sealed class DataRelationshipsToolState : CustomNode
    {
        [Internal.DoNotUseOutsideAssembly]
        public DataRelationshipsToolState()
            : base()
        {
        }

#pragma warning disable SA1600 // Elements should be documented
        /// <summary>
        /// Deserialization constructor for the ISerializable pattern; it reads nothing beyond what
        /// the base reads.
        /// </summary>
        private DataRelationshipsToolState(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
#pragma warning restore SA1600 // Elements should be documented
    }
}
