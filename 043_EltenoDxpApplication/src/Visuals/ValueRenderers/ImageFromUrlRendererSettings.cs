using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Specifies settings for an <see cref="ImageValueRenderer"/>.
    /// </summary>
    [Serializable]
    [Framework.Persistence.PersistenceVersion(8, 0)]
    [ApiVersion("3.3.0")]
    public sealed class ImageFromUrlRendererSettings : ValueRendererSettings
    {
        /// <summary>
        /// Holds the template through an undoable document property, so edits take part in undo and
        /// change notification.
        /// </summary>
        private readonly UndoableProperty<string> urlTemplate;
        internal const string DefaultUrlTemplate = "{$}";
        /// <summary>
        /// Width and height placeholders are declared here but the shown code never substitutes
        /// them; only the template as a whole is stored.
        /// </summary>
        internal const string DefaultUrlWidthTemplate = "{$width}";
        internal const string DefaultUrlHeightTemplate = "{$height}";

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageFromUrlRendererSettings"/> class.
        /// </summary>
        internal ImageFromUrlRendererSettings()
        {
            // New settings start with the template "{$}", which uses the cell value itself as the
            // address.
            CreateProperty<string>(PropertyNames.UrlTemplate, out urlTemplate, DefaultUrlTemplate);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageFromUrlRendererSettings"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        internal ImageFromUrlRendererSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The field is readonly, so deserialization must assign it here; the name must match
            // the one written by GetObjectData.
            DeserializeProperty<string>(info, context, PropertyNames.UrlTemplate, out urlTemplate);
        }

        /// <summary>
        /// Gets or sets the pattern to use when fetching an url value,
        /// the default value is "{$}" which means that the value of the cell exactly.
        /// The string "{$}" is replaced with the value of the table column cell.
        /// </summary>
        [DefaultValueProviderAttribute()]
        public string UrlTemplate
        {
            [ApiVersion("3.3.0")]
            get { return urlTemplate.Value; }
            [ApiVersion("3.3.0")]
            set { urlTemplate.Value = value; }
        }

        internal override bool GeneratesImages
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Writes the template under the same property name that the deserializing constructor
            // reads back.
            this.SerializeProperty(info, context, urlTemplate);
        }

        /// <summary>
        /// Gets the render triggers dynamically.
        /// </summary>
        /// <returns>A trigger on the url template property.</returns>
        protected override Trigger GetRenderTriggerCore()
        {
            // Only a change to the URL template triggers a re-render; the base trigger is not
            // combined here.
            return Trigger.CreatePropertyTrigger(this, PropertyNames.UrlTemplate);
        }

        /// <summary>
        /// A list of <see cref="PropertyName"/> for all public properties of this class.
        /// </summary>
        [ApiVersion("3.3.0")]
        public abstract new class PropertyNames : ValueRendererSettings.PropertyNames
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames()
                : base()
            {
            }

            /// <summary>
            /// The property name of the <see cref="UrlTemplate"/> property.
            /// </summary>
            [ApiVersion("3.3.0")]
            public static readonly PropertyName UrlTemplate = DocumentNode.PropertyNames.CreatePropertyName("UrlTemplate");
        }
    }
}
