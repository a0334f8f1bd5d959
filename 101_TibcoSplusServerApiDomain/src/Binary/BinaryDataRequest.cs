/*
 * Collects the BinaryArgument values of one binary request and the SerializationType the server
 * should use for the result. BinaryRequestSerializer reads ResultSerializationType and then
 * Arguments to build the byte stream.
 */
using System;
using System.Collections.Generic;

using Tibco.SplusServer.Api.Domain;

namespace Tibco.SplusServer.Api.Domain.Binary
{
    public class BinaryDataRequest : DataRequest
    {
	    private List<BinaryArgument> arguments;
	    private SerializationType resultSerializationType;

        /// <summary>
        /// Requires at least one argument and, with no explicit result type, reuses the first
        /// argument's type, e.g. two SPXML arguments yield an SPXML result.
        /// </summary>
        public BinaryDataRequest(params BinaryArgument[] arguments)
	    {
		    if (arguments == null || arguments.Length == 0)
		    {
			    throw new ArgumentException("At least one argument is required");
		    }

		    this.arguments = new List<BinaryArgument>(arguments);

		    resultSerializationType = this.arguments[0].SerializationType;
	    }

        public BinaryDataRequest(SerializationType resultSerializationType, params BinaryArgument[] arguments)
	    {
		    this.resultSerializationType = resultSerializationType;
		    this.arguments = new List<BinaryArgument>(arguments);
        }

        public void add(BinaryArgument argument)
        {
		    arguments.Add(argument);
	    }

	    public int ArgumentCount
	    {
            get
            {
                return arguments.Count;
            }
	    }

	    /// <summary>
	    /// Returns the live list, so changes made through it or through add show up when the
	    /// request is serialized.
	    /// </summary>
	    public List<BinaryArgument> Arguments
	    {
            get
            {
                return arguments;
            }
	    }

	    public SerializationType ResultSerializationType
	    {
            get
            {
                return resultSerializationType;
            }
	    }

        public DataRequestArgument getArgument(int index)
        {
            return arguments[index];
        } 
    }
}
