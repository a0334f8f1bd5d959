using System.Xml;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
    /// <summary>
    /// Describes named sets for a MOLAP data adapter.
    /// </summary>
    internal class MdolapNamedSetMetadata : NamedSetDefinition
    {
        /// <summary>
        /// Constructor of MdolapNamedSetMetadata class
        /// </summary>
        /// <param name="uniqueName">Unique identifier by which the named set is referenced.</param>
        /// <param name="caption">Name of the named set which is shown in the user interface.</param>
        /// <param name="expression">Expression</param>
        public MdolapNamedSetMetadata(string uniqueName, string caption, string expression) : base(uniqueName, caption)
        {
            // A null expression is stored as an empty string.
            Expression = expression ?? string.Empty;
            ExtendedProperties = new PropertyContainer();
        }

        /// <summary>
        /// GetCaption is static because it runs in the chained constructor call, before the
        /// instance exists.
        /// </summary>
        protected MdolapNamedSetMetadata(XmlElement element, MetadataContainer metadata) : this(
            element.GetAttribute("UniqueIdentifier"), GetCaption(element), element.GetAttribute("Expression"))
        {
            // Replaces the empty container created by the chained constructor.
            ExtendedProperties = new PropertyContainer(element);
            AttributeHierarchyUniqueName = element.GetAttribute("AttributeHierarchyUniqueIdentifier");
            var result = element.GetAttribute("Result");
            // Levels must already be registered in the container. An unknown identifier leaves
            // TopLevel null.
            if (!string.IsNullOrEmpty(result))
            {
                TopLevel = metadata.LookUpLevel(result);
            }
        }

        /// <summary>
        /// Gets the MDX expression for the named set.
        /// </summary>
        public string Expression { get; private set; }

        /// <summary>
        /// Gets or sets MDX extended properties of this named set.
        /// </summary>
        public PropertyContainer ExtendedProperties { get; set; }

        public string[] HierarchyNames
        {
            get
            {
                // There is no trimming. "[A],[B]" gives two entries, and a missing DIMENSIONS
                // gives one empty string rather than an empty array.
                return ExtendedProperties.GetStringValue("DIMENSIONS", string.Empty).Split(',');
            }
        }

        public static MdolapNamedSetMetadata Create(XmlElement element, MetadataContainer metadata)
        {
            MdolapNamedSetMetadata instance = new MdolapNamedSetMetadata(element, metadata);
            // A duplicate UniqueIdentifier makes the dictionary add throw ArgumentException.
            metadata.AddNamedSet(instance);
            return instance;
        }

        protected static string GetCaption(XmlElement element)
        {
            // An existing Caption attribute wins even when empty. Otherwise SET_CAPTION is used,
            // then the unique identifier.
            if(element.HasAttribute("Caption"))
            {
                return element.GetAttribute("Caption");
            }
            else
            {
                PropertyContainer extendedProperties = new PropertyContainer(element);
                return extendedProperties.GetStringValue("SET_CAPTION", element.GetAttribute("UniqueIdentifier"));
            }
        }
    }
}
