using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel {
	/// <summary>
	/// Fault codes come in many forms. This class lists the various faults that you may encounter.
	/// </summary>
	internal enum InformationModelExceptionFaultCode
	{
		/// <summary>
		/// The client is offline.
		/// </summary>
		ClientOffline,
		/// <summary>
		/// The name is in conflict with another data model element. This fault usually 
		/// happens when the same name has been used on two locations in the data model.
		/// </summary>
		ConflictingName,
		/// <summary>
		/// An operation failed due to a data source error.
		/// </summary>
		DataSourceError,
		/// <summary>
		/// A file was not found.
		/// </summary>
		FileNotFound,
		/// <summary>
		/// A data model folder is not empty.
		/// </summary>
		FolderNotEmpty,
		/// <summary>
		/// The join was unsuccessful because the join path was incomplete.
		/// </summary>
		IncompleteJoinPath,
		/// <summary>
		/// An unexpected internal error has occurred.
		/// </summary>
		InternalError,
		/// <summary>
		/// An invalid argument has been specified.
		/// </summary>
		InvalidArgument,
		/// <summary>
		/// An invalid data source identifier has been specified.
		/// </summary>
		InvalidDataSourceId, 
		/// <summary>
		/// An invalid data source item was encountered.
		/// </summary>
		InvalidDataSourceItem,
		/// <summary>
		/// An invalid data source item path was encountered.
		/// </summary>
		InvalidDataSourceName, 
		/// <summary>
		/// An invalid data model element id has been specified.
		/// </summary>
		InvalidElementId,
		/// <summary>
		/// An invalid element type has been specified.
		/// </summary>
		InvalidElementType,
		/// <summary>
		/// The specified expression was invalid.
		/// </summary>
		InvalidExpression,
		/// <summary>
		/// An invalid job id has been specified.
		/// </summary>
		InvalidJobId,
		/// <summary>
		/// The search expression was invalid.
		/// </summary>
		InvalidSearchExpression,
		/// <summary>
		/// No login credentials have been specified for the data source.
		/// </summary>
		NoDataSourceCredentials,
		/// <summary>
		/// No such group or user exists.
		/// </summary>
		NoSuchPrincipal,
		/// <summary>
		/// No data source was writable.
		/// </summary>
		NoWritableDataSource,
		/// <summary>
		/// A null argument has been specified.
		/// </summary>
		NullArgument, 
		/// <summary>
		/// The server is busy.
		/// </summary>
		ServerBusy,
		/// <summary>
		/// Unauthorized.
		/// </summary>
		Unauthorized,
		/// <summary>
		/// There was a validation error.
		/// </summary>
		ValidationError,
		/// <summary>
		/// The data source is busy.
		/// </summary>
		DataSourceBusy,
		/// <summary>
		/// A column library item lacks an expected property.
		/// </summary>
		ColumnElementMissingLibraryProperty,
		/// <summary>
		/// A data model element could not be updated.
		/// </summary>
		CouldNotUpdateElement,
		/// <summary>
		/// The information model manager reported an error.
		/// </summary>
		InformationModelManagerError,
		/// <summary>
		/// The information model manager could not answer a request for information.
		/// </summary>
		InformationModelManagerRequestInformationError,
		/// <summary>
		/// The item is not registered.
		/// </summary>
		Unregistered,
		/// <summary>
		/// The communication with the server failed.
		/// </summary>
		CommunicationError,
		/// <summary>
		/// The description of a data model item is invalid.
		/// </summary>
		InformationModelItemInvalidDescription,
		/// <summary>
		/// The connection to the information model service failed.
		/// </summary>
		WcfConnectionFailure,
		/// <summary>
		/// No connection of the data source pool was free.
		/// </summary>
		ConnectionPoolExhausted
	};
}
