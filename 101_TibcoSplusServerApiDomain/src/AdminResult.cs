/*
 * Models an administrative server reply as a response code and an error message, both bound to XML
 * attributes, and turns a failing code into an exception. HasException reports any code other than
 * SUCCESS. GetException maps the three id-related codes to ArgumentException through overridable
 * hooks, maps SUCCESS to null, and maps every other code to a GenericException carrying
 * ErrorMessage.
 */
using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    public class AdminResult : ISplusResult
    {
        private ResponseCode responseCode;

	    [XmlAttribute("responseCode")]
	    public ResponseCode ResponseCode
	    {
            get
            {
		        return responseCode;
            }
            set
            {
		        responseCode = value;
            }
	    }

	    [XmlAttribute("errorMessage")]
	    public  string ErrorMessage
	    {
            get;
            set;
	    }

	    /// <summary>
	    /// The parameterless constructor lets XmlSerializer create the object before it fills in
	    /// the attributes.
	    /// </summary>
	    public AdminResult()
	    {
	    }

        public AdminResult(String errorMessage, ResponseCode responseCode)
	    {
		    if (errorMessage == null)
		    {
			    // Use the message from the ResponseCode
			    this.ErrorMessage = Utilities.GetStringValue(responseCode);
		    }
		    else
		    {
			    this.ErrorMessage = errorMessage;
		    }

            this.ResponseCode = responseCode;
	    }

        public bool HasException()
	    {
		    Boolean hasException = false;

		    ResponseCode responseCode = ResponseCode;
            if (responseCode != ResponseCode.SUCCESS)
		    {
			    hasException = true;
		    }
		
		    return hasException;
	    }

	    /// <summary>
	    /// Returns null for SUCCESS, so callers either check HasException first or test the result
	    /// for null.
	    /// </summary>
	    public virtual Exception GetException()
	    {
		    Exception exception = null;
		
		    switch (ResponseCode)
		    {
                case ResponseCode.ID_NOT_FOUND:
				    exception = GetIdNotFoundException();
				    break;
                case ResponseCode.ID_NOT_SPECIFIED:
				    exception = GetIdNotSpecifiedException();
				    break;
                case ResponseCode.ID_INVALID:
				    exception = GetIdInvalidException();
				    break;
		        case ResponseCode.SUCCESS:
			        break;
		        default:
			        exception = new Exceptions.GenericException(ErrorMessage);
			        break;
		    }
		
		    return exception;
	    }

        /// <summary>
        /// Subclasses override these three hooks to raise a more specific exception type; each base
        /// version wraps ErrorMessage in an ArgumentException.
        /// </summary>
        protected virtual Exception GetIdNotFoundException()
	    {
		    return new ArgumentException(ErrorMessage);
	    }

	    protected virtual Exception GetIdNotSpecifiedException()
	    {
		    return new ArgumentException(ErrorMessage);
	    }

	    protected virtual Exception GetIdInvalidException()
	    {
		    return new ArgumentException(ErrorMessage);
	    }
    }
}
