/*
 * An XML-serializable request carrying a list of Argument elements, whose result is always
 * requested as SPXML.
 */
using System.Collections.Generic;
using Tibco.SplusServer.Api.Domain.Binary;

namespace Tibco.SplusServer.Api.Domain
{
    public class SplusDataRequest : DataRequest
    {
        /// <summary>
        /// Keeps the caller's list object itself, so later changes to that list show up in this
        /// request.
        /// </summary>
        public SplusDataRequest(List<Argument> aArguments)
        {
            Arguments = aArguments;
        }

        /// <summary>
        /// Copies the arguments into a new list.
        /// </summary>
        public SplusDataRequest(params Argument[] aArguments)
        {
            Arguments = new List<Argument>(aArguments);
        }

        /// <summary>
        /// Leaves Arguments null, so ArgumentCount and getArgument throw NullReferenceException
        /// until it is set, for example by XmlSerializer.
        /// </summary>
        public SplusDataRequest()
        {
        }

        /// <summary>
        /// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public DataRequestArgument getArgument(int index)
        {
            return Arguments[index];
        }

        [System.Xml.Serialization.XmlIgnore]
        public int ArgumentCount
        {
            get { return Arguments.Count; }
        }

		[System.Xml.Serialization.XmlIgnore]
		public SerializationType ResultSerializationType
		{
            // Fixed; nothing in this class ever selects another format.
            get { return SerializationType.SPXML; }
		}

        [System.Xml.Serialization.XmlElement("Argument", typeof (Argument))]
        public List<Argument> Arguments { get; set; }
    }
}
