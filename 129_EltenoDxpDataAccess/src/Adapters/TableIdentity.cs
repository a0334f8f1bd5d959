using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// This class represents a database table identity. It is used when defining a relation, where
/// this class then represents the left or right table in the relation.
/// </summary>
[DataAccessApi]
[System.ComponentModel.ImmutableObject(true)]
public abstract class TableIdentity : IXmlSerializableObject
{
    /// <summary>
    /// The XML local name of <see cref="TableIdentity"/> instances. This will apply to all instances except those
    /// supporting deserialization in frameworks without automatic support for polymorphism. Those instances will
    /// instead be written as instances of <see cref="StandInTableIdentity"/>.
    /// </summary>
    public const string XmlLocalName = "Table";

    /// <summary>
    /// This method is defined on inheriting classes to write all data except the wrapping table element into the supplied writer.
    /// </summary>
    /// <param name="writer">The writer.</param>
    protected abstract void WriteToXmlCore(XmlWriter writer);

    /// <summary>
    /// This method must never be called from adapter implementations.
    /// </summary>
    /// <param name="writer">The writer.</param>
    public void WriteToXml(XmlWriter writer)
    {
        if (this is IXmlStandIn standIn)
        {
            standIn.WriteStandInXml(writer);
        }
        else
        {
            // The outer element is written here, so WriteToXmlCore must write only the element's
            // content.
            writer.WriteStartElement(XmlLocalName);
            this.WriteToXmlCore(writer);
            writer.WriteEndElement();
        }
    }
}
