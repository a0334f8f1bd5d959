/*
 * Lists the response codes the server can return. XmlEnum makes XML carry the numeric text, such
 * as "201" for FORBIDDEN, and StringValue gives a readable label. The explicit values matter
 * because result classes compare them numerically.
 */
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    public enum ResponseCode
    {
        [XmlEnum("0"), StringValue("Success")]
        SUCCESS = 0,

        [XmlEnum("100"), StringValue("Id not specified")]
        ID_NOT_SPECIFIED = 100,

        [XmlEnum("101"), StringValue("Id not found")]
        ID_NOT_FOUND = 101,

        [XmlEnum("102"), StringValue("Id invalid")]
        ID_INVALID = 102,

        [XmlEnum("103"), StringValue("Wrong version")]
        WRONG_VERSION = 103,

        [XmlEnum("200"), StringValue("General error")]
        GENERAL_ERROR = 200,

        [XmlEnum("201"), StringValue("Forbidden")]
        FORBIDDEN = 201,

        [XmlEnum("202"), StringValue("Not Enough Resources")]
        NOT_ENOUGH_RESOURCES = 202
    }
}
