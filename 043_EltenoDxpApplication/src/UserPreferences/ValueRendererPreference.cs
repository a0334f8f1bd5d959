/*
 * Pairs a content type string and a type identifier with value renderer settings, persists the
 * three through ISerializable and compares instances field by field. The private constructor and
 * the explicit GetObjectData use the same three keys, ContentType, TypeIdentifier and Settings, so
 * changing one side requires changing the other.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.UserPreferences
{
    [Serializable]
    [PersistenceVersion(4, 0)]
    internal sealed class ValueRendererPreference : ISerializable, IEquatable<ValueRendererPreference>
    {
        private string contentType;

        public string ContentType
        {
            get { return contentType; }
            set { contentType = value; }
        }

        private TypeIdentifier typeIdentifier;

        public TypeIdentifier TypeIdentifier
        {
            get { return typeIdentifier; }
            set { typeIdentifier = value; }
        }

        private ValueRendererSettings settings;

        public ValueRendererSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        internal ValueRendererPreference(string contentType, TypeIdentifier typeIdentifier, ValueRendererSettings settings)
        {
            this.contentType = contentType;
            this.typeIdentifier = typeIdentifier;
            this.settings = settings;
        }

        #region ISerializable Members

        private ValueRendererPreference(SerializationInfo info, StreamingContext context)
        {
            this.contentType = info.GetString("ContentType");
            this.typeIdentifier = (TypeIdentifier)info.GetValue("TypeIdentifier", typeof(TypeIdentifier));
            this.settings = (ValueRendererSettings)info.GetValue("Settings", typeof(ValueRendererSettings));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ContentType", contentType);
            // TypeIdentifier and Settings are added with their declared types and read back with
            // GetValue and a cast, so both types must themselves be serializable.
            info.AddValue("TypeIdentifier", typeIdentifier, typeof(TypeIdentifier));
            info.AddValue("Settings", settings, typeof(ValueRendererSettings));
        }

        #endregion

        #region IEquatable<ValueRendererPreference> Members

        public bool Equals(ValueRendererPreference other)
        {
            // Each field is compared with its own Equals, so other must not be null and this
            // instance's three fields must be non-null, or a NullReferenceException is thrown;
            // settings equality is whatever ValueRendererSettings.Equals defines.
            return this.contentType.Equals(other.contentType) && this.typeIdentifier.Equals(other.typeIdentifier) && this.settings.Equals(other.settings);
        }

        #endregion
    }
}
