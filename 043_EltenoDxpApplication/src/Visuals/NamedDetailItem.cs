/*
 * Adds a fixed, read-only name to a detail item. The name is set once at construction and carried
 * through serialization under a private Name property key.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a details item that has a name.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    public abstract class NamedDetailItem : DetailItem
    {
        private readonly string name;

        /// <summary>
        /// Internal constructors keep derivation to this assembly. The name is stored exactly as
        /// passed, with no check.
        /// </summary>
        internal NamedDetailItem(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets the name of this detail item.
        /// </summary>
        public string Name
        {
            [ApiVersion("2.0")]
            get { return this.name; }
        }

        internal NamedDetailItem(SerializationInfo info, StreamingContext context): base(info, context)
        {
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, out this.name);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written before the name, matching the deserialization constructor,
            // which runs the base first.
            base.GetObjectData(info, context);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, this.name);
        }

        /// <summary>
        /// Hides the inherited property-name class, so this Name key stays private to this type.
        /// </summary>
        new private abstract class PrivatePropertyNames : DocumentNode.PropertyNames 
        {
            public static readonly PropertyName Name = CreatePropertyName("Name");
        }
    }
}
