/*
 * Describes the server's configuration as returned by an admin call. It extends AdminResult with a
 * service id, an authentication flag and the server and engine types, all as XML attributes. The
 * enum values are exposed as strings so the XML carries their names.
 */
using System;
using System.Xml.Serialization;
using Tibco.SplusServer.Api.Domain.Exceptions;

namespace Tibco.SplusServer.Api.Domain.Configuration
{
    public class ConfigurationInfo : AdminResult
    {
        private ServerType _serverType;
	    private EngineType _engineType;

	    public ConfigurationInfo()
	    {
	    }

        public ConfigurationInfo(String serviceId, EngineType engineType,  bool isAuthenticationEnabled,  ServerType serverType)
	    {
            ServiceId = serviceId;
		    _engineType = engineType;
            IsAuthenticationEnabled = isAuthenticationEnabled;
		    _serverType = serverType;
	    }

	    /// <summary>
	    /// Casts the integer to ResponseCode, for building an error result.
	    /// </summary>
	    public ConfigurationInfo(string errorMessage, int responseCode)
            : base(errorMessage, (ResponseCode)responseCode)
	    {
	    }

	    [XmlAttribute("serverType")]
	    public string ServerType
	    {
		    get {
			    return _serverType.ToString();
		    }
		    set {
			    // Parsing ignores case and throws if the text is not a member name of ServerType.
			    _serverType = (ServerType) Enum.Parse(typeof(ServerType), value, true);
		    }
	    }

	    [XmlAttribute("engineType")]
	    public string EngineType
	    {
            get
            {
                return _engineType.ToString();
            }
            set
            {
                _engineType = (EngineType) Enum.Parse(typeof(EngineType), value,true);
            }
	    }

	    [XmlAttribute("serviceId")]
	    public String ServiceId
	    {
            get;
		    set;
	    }

        [XmlAttribute("isAuthenticationEnabled")]
        public bool IsAuthenticationEnabled
	    {
            get;
            set;
	    }

	    /// <summary>
	    /// Throws GenericException for any non-SUCCESS code, without the id-specific mapping that
	    /// GetException applies.
	    /// </summary>
	    public void ThrowExceptionIfError()
	    {
            ResponseCode responseCode = ResponseCode;
            if (responseCode != ResponseCode.SUCCESS)
		    {
			    throw new GenericException(ErrorMessage);
		    }
	    }
    }
}
