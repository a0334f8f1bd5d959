/*
 * An immutable value type that wraps a 3D shape type, supplies the mesh used to draw it and
 * compares by that type. Equals and GetHashCode depend only on the type field. == and != go
 * through object.Equals, so two null references are equal and null never equals an instance.
 * Serialization writes and reads only the type, under the key "Type".
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A shape used for markers in 3D visualizations.
    /// </summary>
    [Serializable]
    [ApiVersion("2.2.0")]
    [PersistenceVersion(4, 0)]
    public sealed class Shape3D : ISerializable
    {
        private readonly Shape3DType type;

        internal Shape3D(Shape3DType type)
        {
            this.type = type;
        }

        internal Mesh Mesh
        {
            get
            {
                // Each known type maps to a shared mesh from Meshes. Any other enum value throws,
                // so a new Shape3DType needs a case here.
                switch (type)
                {
                    case Shape3DType.Cube:
                        return Meshes.Cube;
                    case Shape3DType.Sphere:
                        return Meshes.Sphere;
                    case Shape3DType.Tetrahedron:
                        return Meshes.Tetrahedron;
                    case Shape3DType.Diamond:
                        return Meshes.Diamond;
                    case Shape3DType.Plus:
                        return Meshes.Plus;
                    case Shape3DType.HorizontalBar:
                        return Meshes.HorizontalBar;
                    case Shape3DType.VerticalBar:
                        return Meshes.VerticalBar;
                    case Shape3DType.Dodecahedron:
                        return Meshes.Dodecahedron;
                    default:
                        throw new NotImplementedException("No mesh found for shape.");
                }
            }
        }

        internal Shape3DType Type
        {
            get
            {
                return type;
            }
        }

        [ApiVersion("2.2.0")]
        public static bool operator ==(Shape3D shape1, Shape3D shape2)
        {
            return Equals(shape1, shape2);
        }

        [ApiVersion("2.2.0")]
        public static bool operator !=(Shape3D shape1, Shape3D shape2)
        {
            return !Equals(shape1, shape2);
        }

        [ApiVersion("2.2.0")]
        public override bool Equals(object obj)
        {
            // Returns false for null and for any object of another runtime type.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Shape3D other = (Shape3D)obj;
            return type == other.type;
        }

        [ApiVersion("2.2.0")]
        public override int GetHashCode()
        {
            // Matches Equals, since both look only at the type.
            return type.GetHashCode();
        }

        #region serialization

        internal Shape3D(SerializationInfo info, StreamingContext context)
        {
            // Reads back the key that GetObjectData writes, so the two must stay the same.
            type = (Shape3DType)info.GetValue("Type", typeof(Shape3DType));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Type", type, typeof(Shape3DType));
        }

        #endregion serialization
    }
}
