/*
 * Pairs an optional name with an SplusObject value for XML serialization; the XmlElement
 * attributes list the concrete subclasses the Value element may hold. Value keeps whatever object
 * was assigned, including any Generic wrappers. InnerValue strips those wrappers, so callers see
 * the first object in the chain that is not a Generic.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    public class Component
    {
        private SplusObject rawValue;

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElementAttribute(typeof(Generic))]
        [XmlElementAttribute(typeof(Function))]
        [XmlElementAttribute(typeof(NameObject))]
        [XmlElementAttribute(typeof(MultiDimensionalArray))]
        [XmlElementAttribute(typeof(Null))]
        [XmlElementAttribute(typeof(Vector))]
        [XmlElementAttribute(typeof(List))]
        [XmlElementAttribute(typeof(Matrix))]
        [XmlElementAttribute(typeof(DataFrame))]
        [XmlElementAttribute(typeof(CallObject))]
        [XmlElementAttribute(typeof(ExpressionObject))]
        public SplusObject Value
        {
            get { return rawValue; }
            set { rawValue = value; }
        }

        /// <summary>
        /// Computed on each read and not cached, so it reflects later changes to Value.
        /// </summary>
        public SplusObject InnerValue
        {
            get { return PeelOffGeneric(rawValue); }
        }

        public Component(SplusObject value)
        {
            this.Value = value;
        }

        public Component(string name, SplusObject value)
        {
            this.Name = name;
            this.Value = value;
        }
        public Component()
            : base()
        {
        }

        /// <summary>
        /// Recurses through nested Generic wrappers and stops at the first value that is not a
        /// Generic; a null value stops it too and is returned as is.
        /// </summary>
        private SplusObject PeelOffGeneric(SplusObject value)
        {
            SplusObject result = value;
            Generic aGeneric = value as Generic;
            if (aGeneric != null)
            {
                result = PeelOffGeneric(aGeneric.Value);
            }
            return result;
        }

    }
}
