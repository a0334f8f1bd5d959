using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;


namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// An element descriptor.
    /// </summary>
    [ApiVersion("2.2.0")]
    public class InformationModelElementDescriptor
    {

        /// <summary>
        /// Every public member reads from this element on each call. Only the properties view is
        /// cached.
        /// </summary>
        private InformationModelElement element;
        private IDictionary<string, string> properties;


        [DoNotUseOutsideAssembly]
        internal InformationModelElementDescriptor(InformationModelElement element)
        {
            this.element = element;
        }


        /// <summary>
        /// Gets the Id that uniquely identifies this element.
        /// </summary>
        /// <remarks>
        /// The information model is responsible for generating unique ids that can identify items in the information model.
        /// </remarks>
        [ApiVersion("2.2.0")]
        [Obsolete("Use Identifier instead.")]
        public string Id
        {
            [ApiVersion("2.2.0")]
            get
            {
                // Kept for the older string form of the id. The conversion is done anew on each
                // call.
                return GuidConverter.Convert(element.Id);
            }
        }

        /// <summary>
        /// Gets the unique identifier for this element.
        /// </summary>
        public Guid Identifier
        {
            [ApiVersion("3.1.0")]
            get
            {
                // Returns the raw Guid from the element, so it carries the same value as Id
                // without the string conversion.
                return element.Id;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        [ApiVersion("2.2.0")]
        public string Name
        {
            [ApiVersion("2.2.0")]
            get
            {
                return element.Name;
            }
        }


        /// <summary>
        /// Gets the description.
        /// </summary>
        [ApiVersion("2.2.0")]
        public string Description
        {
            [ApiVersion("2.2.0")]
            get
            {
                return element.Description;
            }
        }


        /// <summary>
        /// Gets the properties.
        /// </summary>
        [ApiVersion("2.2.0")]
        public IDictionary<string, string> Properties
        {
            [ApiVersion("2.2.0")]
            get
            {
                // Built lazily on first access and then reused. Later changes to
                // element.Properties are not seen after that.
                if (properties == null)
                {
                    // Wraps the element's properties in an immutable dictionary so callers cannot
                    // change the model through this descriptor. Without the check, each read would
                    // build a new wrapper.
                    properties = new ImmutableDictionary<string, string>(element.Properties);
                }
                return properties;
            }
        }


        /// <summary>
        /// Gets the path to the element.
        /// </summary>
        [ApiVersion("2.2.0")]
        public string Path
        {
            [ApiVersion("2.2.0")]
            get
            {
                return element.Path;
            }
        }
    }
}
