using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    /// <summary>
    /// A Value is written as an element named after its type. A SplusObject subtype missing from
    /// the XmlElement list on Value cannot be serialized there.
    /// </summary>
    public class Attr
    {
        #region static constants

        /// <summary>
        /// Dim attribute.
        /// </summary>
        public const string DIM_ATTRIBUTE = ".Dim";

        /// <summary>
        /// Dimnames attribute
        /// </summary>
        public const string DIMNAMES_ATTRIBUTE = ".Dimnames";

        /// <summary>
        /// Label attribute
        /// </summary>
        public const string LABEL_ATTRIBUTE = ".Label";

        /// <summary>
        /// Names attribute.
        /// </summary>
        public const string NAMES_ATTRIBUTE = ".Names";

        /// <summary>
        /// Row names attribute.
        /// </summary>
        public const string ROW_NAMES_ATTRIBUTE = "row.names";

        /// <summary>
        /// Tsp attribute.
        /// </summary>
        public const string TSP_ATTRIBUTE = ".Tsp";

        #endregion

        #region Properties

        /// <summary>
        /// Name of the attribute. In addition it is defined as xml attribute.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// value of this attribute. Value can be any object extending SplusObject class.
        /// </summary>
        [XmlElement(typeof(List))]
        [XmlElement(typeof(CallObject))]
        [XmlElement(typeof(ExpressionObject))]
        [XmlElement(typeof(Function))]
        [XmlElement(typeof(Generic))]
        [XmlElement(typeof(Matrix))]
        [XmlElement(typeof(NameObject))]
        [XmlElement(typeof(MultiDimensionalArray))]
        [XmlElement(typeof(Null))]
        [XmlElement(typeof(Vector))]
        [XmlElement(typeof(DataFrame))]
        public SplusObject Value { get; set; }

        #endregion

        /// <summary>
        /// The name is matched exactly by AttrFinder. The constants above include "row.names",
        /// which has no leading dot.
        /// </summary>
        public Attr(string name, SplusObject value)
        {
            Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Needed by XmlSerializer.
        /// </summary>
        public Attr()
        {}
    }
}
