using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Specifies settings for <see cref="LinkValueRenderer"/>.
    /// </summary>
    [Serializable]
    [Framework.Persistence.PersistenceVersion(4, 0)]
    [ApiVersion("2.2.0")]
    public class LinkValueRendererSettings : ValueRendererSettings
    {
        private readonly UndoableProperty<string> linkTemplate;
        private const string defaultLinkTemplate = "{$}";

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkValueRendererSettings"/> class.
        /// </summary>
        internal LinkValueRendererSettings()
        {
            CreateProperty(PropertyNames.LinkTemplate, out linkTemplate, defaultLinkTemplate);
        }

        internal override bool GeneratesImages
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the render triggers.
        /// </summary>
        /// <returns>
        /// The render triggers.
        /// </returns>
        protected override Trigger GetRenderTriggerCore()
        {
            // Re-renders on any base setting change as well as on a LinkTemplate change.
            return Trigger.CreateCompositeTrigger(base.GetRenderTriggerCore(), Trigger.CreatePropertyTrigger(this, PropertyNames.LinkTemplate));
        }

        internal override void AutoConfigureCore(TableColumn tableColumn)
        {
            base.AutoConfigureCore(tableColumn);
            if (tableColumn != null && tableColumn.DataColumn != null)
            {
                // A column property named "LinkTemplate" overrides the template during auto
                // configuration; a missing or non-string property keeps the current template.
                var configDataValue = tableColumn.DataColumn.Properties.GetProperty("LinkTemplate") as string;
                if (configDataValue != null)
                {
                    LinkTemplate = configDataValue;
                }
            }
        }


        /// <summary>
        /// Gets or sets the pattern to use when creating a link from
        /// the cell value, the default value is "{$}" which means
    /// that the url is exactly the value of the cell. The string "{$}" is replaced with the value of
    /// the table column cell in order to create the final link.
        /// </summary>
        [DefaultValueProvider()]
        [ApiVersion("2.2.0")]
        public string LinkTemplate
        {
            [ApiVersion("2.2.0")]
            get { return linkTemplate.Value; }
            [ApiVersion("2.2.0")]
            set { linkTemplate.Value = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkValueRendererSettings"/> class.
        /// </summary>
        /// <param name="info">The info to deserialize instance from.</param>
        /// <param name="context">The context for this deserialization.</param>
        protected LinkValueRendererSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The readonly field must be assigned here; the name must match the one written in
            // GetObjectData.
            DeserializeProperty(info, context, PropertyNames.LinkTemplate, out linkTemplate);
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, linkTemplate);
        }

        /// <summary>
        /// A list of <see cref="PropertyName"/> for all public properties of this class.
        /// </summary>
        [ApiVersion("2.2.0")]
        public new abstract class PropertyNames : ValueRendererSettings.PropertyNames
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames()
                : base()
            {
            }

            /// <summary>
            /// The property name of the <see cref="LinkTemplate"/> property.
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName LinkTemplate = DocumentNode.PropertyNames.CreatePropertyName("LinkTemplate");
        }
    }
}
