/*
 * A generic document node that owns one read-only child of type TContent and carries a Font
 * property filed under the export report header/footer font category. The default constructor
 * builds a fresh TContent through its parameterless constructor, while the serialization
 * constructor restores the existing child instead. GetObjectData writes Content and then Font
 * under the same property names that the serialization constructor reads, so the two must stay in
 * step.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    [Serializable, PersistenceVersion(33, 0), PersistenceCompatibilityTypeAdded(33, 0)]
    internal sealed class DecorationSection<TContent> : DocumentNode where TContent : DocumentNode, new()
    {
        private readonly TContent content;

        public DecorationSection()
            : base()
        {
            // The child is created here and bound to the readonly field, which is why TContent
            // needs the new() constraint; callers get this instance through Content and cannot
            // replace it.
            CreateReadOnlyProperty(PrivatePropertyNames.Content, new TContent(), out this.content);
        }

        #region Serialization

        public DecorationSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Deserialization fills the readonly field itself instead of building a new TContent,
            // so a restored section keeps its persisted child.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Content, out this.content);
            DeserializeProperty(info, context, PropertyNames.Font);
        }

        #endregion

        public TContent Content { get { return this.content; } }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Content, this.content);
            SerializeProperty(info, context, PropertyNames.Font);
        }

        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Font is public so outside code can address it; Content sits in the private name
            /// class and is reached only through the property.
            /// </summary>
            internal static readonly FontPropertyName Font = new FontPropertyName("Font", FontCategory.ExportReportHeaderFooter);
        }

        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            internal static readonly PropertyName Content = DocumentNode.PropertyNames.CreatePropertyName("Content");
        }
    }
}
