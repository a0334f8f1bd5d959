/*
 * Represents a scale axis in a 3D visual that owns one read-only Scale3D child. The child is
 * created alongside the axis, written during serialization and restored during deserialization
 * under the same private property name. The axis exposes it both as Scale3D and, for base-class
 * code, as ScaleBase.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A scale axis in a 3D visual.
    /// </summary>
    [Serializable]
    [ApiVersion("2.2.0")]
    [PersistenceVersion(4, 0)]
    public sealed class ScaleAxis3D : ScaleAxisBase
    {
        /// <summary>
        /// A class with all the PropertyName names for the ScaleAxes
        /// </summary>
        [ApiVersion("2.2.0")]
        public abstract class PropertyNames : ScaleAxisBase.PropertyNames
        {
            /// <summary>
            /// As PropertyNames holds only constants, no need to make public constructor.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Keeps the Scale property name out of the public PropertyNames class.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// Serves as the single key for creating, serializing and deserializing the scale, so
            /// those three calls stay consistent.
            /// </summary>
            public static readonly PropertyName Scale = DocumentNode.PropertyNames.CreatePropertyName("Scale");
        }

        private readonly Scale3D scale;

        internal ScaleAxis3D(string name, AxisConfiguration configuration, Alignment alignment) : base(name, configuration)
        {
            // The scale takes the axis name plus the given alignment.
            CreateReadOnlyProperty(PrivatePropertyNames.Scale, new Scale3D(name, alignment), out scale);
        }

        private ScaleAxis3D(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the scale back under the same key that GetObjectData writes.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Scale, out scale);
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The base state is written first, then the scale.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Scale, scale);
        }

        /// <summary>
        /// Gives base-class code the 3D scale through its ScaleBase type.
        /// </summary>
        internal override ScaleBase ScaleBase {
            get { return Scale; }
        }

        /// <summary>
        /// Gets the scale.
        /// </summary>
        public Scale3D Scale {
            [ApiVersion("2.2.0")]
            get { return scale; }
        }
    }

}
