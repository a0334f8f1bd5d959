namespace Elteno.Dxp.Data.Adapters.SapBw
{
	using DataTable = System.Data.DataTable;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using log4net;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
	using Elteno.Dxp.Data.Adapters.SapBw.Properties;

	/// <summary>
	/// Provides an abstraction of the SapBw client connection and operation methods.
	/// Used by the <see cref="SapBwClient"/> class. Not intended for external use.
	/// </summary>
	internal abstract class SapBwClientOperationProxy : IDisposable
	{
		/// <summary>
		/// Logger instance for issuing logging events.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwClientOperationProxy));

		#region Properties

		/// <summary>
		/// Gets a value that uniquely identifies this instance.
		/// </summary>
		internal abstract string LogId { get; }

		/// <summary>
		/// Gets the <see cref="SapBwClient"/> for this instance.
		/// </summary>
		internal abstract SapBwClient Client { get; }

		/// <summary>
		/// Gets a value indicating whether the instance has been disposed.
		/// </summary>
		internal bool IsDisposed
		{
			get
			{
				// Derived classes own the disposal flag; this wrapper only exposes it internally
				// so the client can check a proxy before reusing it.
				return this.IsDisposedCore;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the instance has been disposed.
		/// </summary>
		protected abstract bool IsDisposedCore { get; }

		#endregion Properties

		#region IDisposable Support

		/// <summary>
		/// SapBwClientOperationProxy finalizer.
		/// </summary>
		~SapBwClientOperationProxy()
		{
			// Runs on the finalizer thread with disposing set to false, so an override must touch
			// only unmanaged state here; managed members may already have been finalized.
			this.Dispose(false);
		}

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		public void Dispose()
		{
			// Dispose(true) runs before SuppressFinalize so that if the override throws, the
			// finalizer is still registered and gets another chance to release unmanaged state.
			this.Dispose(true);
			// Once explicit disposal has completed, the finalizer would only repeat the work, so
			// it is removed from the finalization queue.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Persuades this instance to connect.
		/// </summary>
		/// <returns>
		/// True if a connection was successfully made to the server; otherwise, false.
		/// </returns>
		internal bool Connect()
		{
			// The public members of this class are thin wrappers over the protected Core members,
			// so the derived class decides the connection behaviour and this base only fixes the
			// calling surface.
			return this.ConnectCore();
		}

		/// <summary>
		/// Persuades this instance to disconnect.
		/// </summary>
		internal void Disconnect()
		{
			this.DisconnectCore();
		}

		/// <summary>
		/// Attemps to open an instance of an SAP BW proxy connection to the specified SAP BW server as the
		/// specified user.
		/// </summary>
		/// <param name="connectionSettings">The setting applying to the connection being opened.</param>
		/// <param name="authenticationSettings">The credentials identifying the user to open the instance as.</param>
		/// <param name="connection">Contains the connection id of the connection opened if any; otherwise 0.</param>
		/// <param name="error">Contains information about the error if one occurred opening the connection.</param>
		/// <returns>True if the connection was successfully opened; otherwise, false.</returns>
		internal bool TryOpenConnection(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, out long connection, out DataAdapterMethodError error)
		{
			// On failure the connection id is expected to be 0 and the error populated; callers
			// rely on that pairing instead of checking the id alone.
			return this.TryOpenConnectionCore(connectionSettings, authenticationSettings, out connection, out error);
		}

		/// <summary>
		/// Determines whether this instance is valid.
		/// </summary>
		/// <returns>True if its state is valid; otherwise, false.</returns>
		internal bool IsValid()
		{
			// The client can use this to decide whether a proxy can be handed out again, alongside
			// the client-wide IsValid flag that HandleError may clear.
			return this.IsValidCore();
		}

		/// <summary>
		/// Attempts to cancel this instance of the SAP BW proxy.
		/// </summary>
		internal void CancelOperation()
		{
			// This may be called from a thread other than the one running the operation; the
			// running call is expected to return false with isCancelled set and no error.
			this.CancelOperationCore();
		}

		/// <summary>
		/// Releases control or ownership of this instance.
		/// </summary>
		internal void Release()
		{
			// Ownership goes back to the client that created this proxy, not to Dispose; after
			// Release the caller must not use this instance again.
			this.Client.ReturnProxy(this);
		}

		/// <summary>
		/// Queries the SAP BW server for the catalogs to which the specified connection settings apply to.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="result">Contains information about the catalogs if discovered; otherwise empty.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the operation successfully completed; otherwise, false.</returns>
		internal bool DiscoverCatalogs(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, out SortedSet<string> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			// For every operation below, exactly one of three outcomes holds: true with a result,
			// false with isCancelled true and a null error, or false with a non-null error.
			return this.DiscoverCatalogsCore(connectionSettings, authenticationSettings, out result, out isCancelled, out error);
		}

		/// <summary>
		/// Queries the SAP BW server for all the available cubes for a catalog specified along with the specified connection settings.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog to discover cubes for.</param>
		/// <param name="result">Contains information about the cubes if discovered; otherwise empty.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the operation successfully completed; otherwise, false.</returns>
		internal bool DiscoverCubes(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			// Same three-way outcome contract as DiscoverCatalogs; the cube list is empty, not
			// null, when discovery finds nothing.
			return this.DiscoverCubesCore(connectionSettings, authenticationSettings, catalogName, out result, out isCancelled, out error);
		}

		/// <summary>
		/// Queries the SAP BW server for all SAP BW metadata including the cube metadata and all hierarchy metadata for the cube
		/// specified by the catalog name and cube name identifying the cube.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="metadataExtensions">Extensions to the catalog metadata that should be included in the result.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="result">Contains information about the catalogs if discovered; otherwise empty.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the operation successfully completed; otherwise, false.</returns>
		internal bool LoadMetadata(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, MetadataExtensionsEnum metadataExtensions, string catalogName, string cubeName, out CubeMetadata result, out bool isCancelled, out DataAdapterMethodError error)
		{
			// The metadata extensions flag chooses which extra catalog metadata the implementation
			// loads along with the cube and hierarchy metadata.
			return this.LoadMetadataCore(connectionSettings, authenticationSettings, metadataExtensions, catalogName, cubeName, out result, out isCancelled, out error);
		}

		/// <summary>
		/// Executes the MDX query against the cube specified with the specified connection settings and credentials.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="queryInterface">Indicates which interface to use to execute the query.</param>
		/// <param name="mdxQuery">The MDX query to be executed.</param>
		/// <param name="catalogName">The name of the catalog the cube belongs to.</param>
		/// <param name="cubeName">The name of the cube to execute the query against.</param>
		/// <param name="result">Contains the result of the query if successfully completed; otherwise, null.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the query was successfully executed; otherwise, false.</returns>
		internal bool ExecuteMdxQuery(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, QueryInterface queryInterface, string mdxQuery, string catalogName, string cubeName, out DataTable result, out bool isCancelled, out DataAdapterMethodError error)
		{
			// The query interface argument picks which server interface runs the MDX text; the
			// result table is null whenever false is returned.
			return this.ExecuteMdxQueryCore(connectionSettings, authenticationSettings, queryInterface, mdxQuery, catalogName, cubeName, out result, out isCancelled, out error);
		}

		/// <summary>
		/// Loads the top level members of the specified hierarchy.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="hierarchyUniqueName">The fully qualified name of the hierarchy to load top level members for.</param>
		/// <param name="result">Contains the metadata if successfully completed; otherwise, null.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if metadata was successfully retrieved; otherwise, false.</returns>
		internal bool LoadHierarchyMembers(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			// Only the top level members are returned; deeper levels are fetched on demand through
			// LoadHierarchyMemberChildren.
			return this.LoadHierarchyMembersCore(connectionSettings, authenticationSettings, catalogName, cubeName, hierarchyUniqueName, out result, out isCancelled, out error);
		}

		/// <summary>
		/// Loads the child members of the specified member.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="hierarchyUniqueName">The fully qualified name of the hierarchy the member specified belongs to.</param>
		/// <param name="memberUniqueName">The fully qualified unique name of the member to load children for.</param>
		/// <param name="result">Contains the child members data if successfully retrieved; otherwise, null.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if metadata was successfully retrieved; otherwise, false.</returns>
		internal bool LoadHierarchyMemberChildren(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, string memberUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			// The hierarchy unique name is passed along with the member unique name so the
			// implementation can scope the child lookup to that hierarchy.
			return this.LoadHierarchyMemberChildrenCore(connectionSettings, authenticationSettings, catalogName, cubeName, hierarchyUniqueName, memberUniqueName, out result, out isCancelled, out error);
		}

		/// <summary>
		/// Loads the members of the specified level member with the given information by.
		/// </summary>
		/// <param name="connectionSettings">
		/// Additional settings specifying the connection to operate with.
		/// </param>
		/// <param name="authenticationSettings">
		/// The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="hierarchyUniqueName">
		/// The fully qualified name of the hierarchy member specified belongs to.
		/// </param>
		/// <param name="memberCaption">The member caption.</param>
		/// <param name="memberUniqueName">
		/// The fully qualified unique name of the member.
		/// </param>
		/// <param name="result">Contains the member information that match the given criteria.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if metadata was successfully retrieved; otherwise, false.</returns>
		internal bool MemberValidation(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, string memberCaption, string memberUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			// Both caption and unique name are passed so the implementation can match a member by
			// either; the result list holds every match, which may be several or none.
			return this.MemberValidationCore(connectionSettings, authenticationSettings, catalogName, cubeName, hierarchyUniqueName, memberCaption, memberUniqueName, out result, out isCancelled, out error);
		}

		/// <summary>
		/// Determines the hierarchies logical all member.
		/// </summary>
		/// <param name="connectionSettings">
		/// Additional settings specifying the connection to operate with.
		/// </param>
		/// <param name="authenticationSettings">
		/// The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="hierarchyUniqueName">
		/// The fully qualified name of the hierarchy.
		/// </param>
		/// <param name="allMember">Contains the unique name of the hierarchies logical all member, is empty if the hierarchy does not have an all member.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if hierarchies logical all member was successfully retrieved; otherwise, false.</returns>
		internal bool DetermineHierarchyAllMember(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, out string allMember, out bool isCancelled, out DataAdapterMethodError error)
		{
			// An empty allMember with a true return means the hierarchy has no all member; that is
			// a success, not an error.
			return this.DetermineHierarchyAllMemberCore(connectionSettings, authenticationSettings, catalogName, cubeName, hierarchyUniqueName, out allMember, out isCancelled, out error);
		}

		/// <summary>
		/// Loads the cube identifiers matching the catalog name and name passed.
		/// </summary>
		/// <param name="connectionSettings">The <see cref="SapBwConnectionSettings"/> required to make the requests to the SAP BW proxy.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">If not null matches cubes in this catalog; otherwise, match catalogs regardless of element value.</param>
		/// <param name="cubeName">> If not null matches cubes with this name; otherwise, match cubes regardless of element value.</param>
		/// <param name="result">Contains the cube identifiers matching the catalog name and cube name passed.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the cube identifiers were successfully returned; otherwise false.</returns>
		internal bool ContainsCube(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			// A null catalog or cube name acts as a wildcard, so passing both null matches every
			// cube visible to the connection.
			return this.ContainsCubeCore(connectionSettings, authenticationSettings, catalogName, cubeName, out result, out isCancelled, out error);
		}

		/// <summary>
		/// Handles an error returned from a call to the underlying SAP BW proxy client.
		/// </summary>
		/// <param name="sapBwError">The SAP BW error information.</param>
		/// <returns>The equivalent <see cref="DataAdapterMethodError"/> object for the error.</returns>
		protected virtual DataAdapterMethodError HandleError(ErrorResponse sapBwError)
		{
			// An invalid-client error marks the whole shared client invalid, not only this proxy,
			// so every proxy belonging to that client stops being reused.
			if (sapBwError.InvalidClient)
			{
				// The check skips building the concatenated message when debug logging is off.
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("The SAP BW Client " + this.Client.ClientId + " has been identified as being invalid");
				}

				// This is set before the error is translated so the client is already flagged by
				// the time the caller sees the failure.
				this.Client.IsValid = false;
			}

			// Translation happens for every error, so callers get a DataAdapterMethodError even
			// when the client was just invalidated.
			return CreateError(sapBwError);
		}

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		/// <param name="disposing">True if explicetly disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Creates the data adapter method error object to be returned by this instance.
		/// </summary>
		/// <param name="sapBwError">The SAP BW error information.</param>
		/// <returns>The data adapter method error object to be returned by this instance.</returns>
		private static DataAdapterMethodError CreateError(ErrorResponse sapBwError)
		{
			DataAdapterMethodError methodError;

			// The mapping decides how the host reports the failure: logon and timeout errors
			// become their own error kinds, and everything else is reported as an unknown
			// connection error.
			switch (sapBwError.Category)
			{
				case ErrorCategory.AbapException:
					// Application errors may arrive without text; the resource format string then
					// builds a message from the error code so the log and the user never get a
					// blank message.
					string errorMessage = string.IsNullOrWhiteSpace(sapBwError.ErrorMessage) ?
										 string.Format(CultureInfo.CurrentCulture, Resources.ErrorCodeMessage, sapBwError.ErrorCode) :
										 sapBwError.ErrorMessage;

					// Application and uncategorised errors are logged at Error level, while logon
					// and timeout errors go to Debug because they come from user input or load
					// rather than from a fault.
					Logger.Error(errorMessage);
					methodError = DataAdapterMethodError.CreateConnectionUnknownError(errorMessage);
					break;

				case ErrorCategory.LoginError:
					Logger.Debug(sapBwError.ErrorMessage);
					methodError = DataAdapterMethodError.CreateConnectionLoginError(sapBwError.ErrorMessage);
					break;

				case ErrorCategory.Timeout:
					Logger.Debug(sapBwError.ErrorMessage);
					// The second argument is passed as an empty string, so timeout errors carry
					// only the server message.
					methodError = DataAdapterMethodError.CreateQueryTimeoutError(sapBwError.ErrorMessage, string.Empty);
					break;

				default:
					Logger.Error(sapBwError.ErrorMessage);
					// Any category not listed above, including ones added later, falls back to an
					// unknown connection error.
					methodError = DataAdapterMethodError.CreateConnectionUnknownError(sapBwError.ErrorMessage);
					break;
			}

			return methodError;
		}

		#region SapBw implementation

		/// <summary>
		/// Does the work to persuade this instance to connect.
		/// </summary>
		/// <returns>
		/// True if a connection was successfully made to the server; otherwise, false.
		/// </returns>
		protected abstract bool ConnectCore();

		/// <summary>
		/// Does the work to persuade this instance to disconnect.
		/// </summary>
		protected abstract void DisconnectCore();

		/// <summary>
		/// Does the work to attempt to open an instance of an SAP BW proxy connection to the specified SAP BW server as the specified user.
		/// </summary>
		/// <param name="connectionSettings">The setting applying to the connection being opened.</param>
		/// <param name="authenticationSettings">The credentials identifying the user to open the instance as.</param>
		/// <param name="connection">Contains the connection id of the connection opened if any; otherwise 0.</param>
		/// <param name="error">Contains information about the error if one occurred opening the connection.</param>
		/// <returns>True if the connection was successfully opened; otherwise, false.</returns>
		protected abstract bool TryOpenConnectionCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, out long connection, out DataAdapterMethodError error);

		/// <summary>
		/// Does the work to attempt to determine whether this instance is valid.
		/// </summary>
		/// <returns>True if its state is valid; otherwise, false.</returns>
		protected abstract bool IsValidCore();

		/// <summary>
		/// Does the work to cancel this instance of the SAP BW proxy.
		/// </summary>
		protected abstract void CancelOperationCore();

		/// <summary>
		/// Does the work to query the SAP BW server for the catalogs to which the specified connection settings apply to.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="result">Contains information about the catalogs if discovered; otherwise empty.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the operation successfully completed; otherwise, false.</returns>
		protected abstract bool DiscoverCatalogsCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, out SortedSet<string> result, out bool isCancelled, out DataAdapterMethodError error);

		/// <summary>
		/// Does the work to query the SAP BW server for all the available cubes for a catalog specified along with the specified connection settings.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog to discover cubes for.</param>
		/// <param name="result">Contains information about the cubes if discovered; otherwise empty.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the operation successfully completed; otherwise, false.</returns>
		protected abstract bool DiscoverCubesCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error);

		/// <summary>
		/// Does the work to query the SAP BW server for all SAP BW metadata including the cube metadata and all hierarchy metadata for the cube
		/// specified by the catalog name and cube name identifying the cube.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="metadataExtensions">Extensions to the catalog metadata that should be included in the result.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="result">Contains information about the catalogs if discovered; otherwise empty.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the operation successfully completed; otherwise, false.</returns>
		protected abstract bool LoadMetadataCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, MetadataExtensionsEnum metadataExtensions, string catalogName, string cubeName, out CubeMetadata result, out bool isCancelled, out DataAdapterMethodError error);

		/// <summary>
		/// Does the work to execute the MDX query against the cube specified with the specified connection settings and credentials.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="queryInterface">Indicates which interface to use to execute the query.</param>
		/// <param name="mdxQuery">The MDX query to be executed.</param>
		/// <param name="catalogName">The name of the catalog the cube belongs to.</param>
		/// <param name="cubeName">The name of the cube to execute the query against.</param>
		/// <param name="result">Contains the result of the query if successfully completed; otherwise, null.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the query was successfully executed; otherwise, false.</returns>
		protected abstract bool ExecuteMdxQueryCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, QueryInterface queryInterface, string mdxQuery, string catalogName, string cubeName, out DataTable result, out bool isCancelled, out DataAdapterMethodError error);

		/// <summary>
		/// Does the work to load the top level members of the specified hierarchy.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="hierarchyUniqueName">The fully qualified name of the hierarchy to load top level members for.</param>
		/// <param name="result">Contains the metadata if successfully completed; otherwise, null.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if metadata was successfully retrieved; otherwise, false.</returns>
		protected abstract bool LoadHierarchyMembersCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error);

		/// <summary>
		/// Does the work to load the child members of the specified member.
		/// </summary>
		/// <param name="connectionSettings">Additional settings specifying the connection to operate with.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="hierarchyUniqueName">The fully qualified name of the hierarchy the member specified belongs to.</param>
		/// <param name="memberUniqueName">The fully qualified unique name of the member to load children for.</param>
		/// <param name="result">Contains the cild members if successfully retrieved; otherwise, null.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if metadata was successfully retrieved; otherwise, false.</returns>
		protected abstract bool LoadHierarchyMemberChildrenCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, string memberUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error);

		/// <summary>
		/// Does the work to load the members of the specified level member with the given information by.
		/// </summary>
		/// <param name="connectionSettings">
		/// Additional settings specifying the connection to operate with.
		/// </param>
		/// <param name="authenticationSettings">
		/// The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="hierarchyUniqueName">
		/// The fully qualified name of the hierarchy member specified belongs to.
		/// </param>
		/// <param name="memberCaption">The member caption.</param>
		/// <param name="memberUniqueName">
		/// The fully qualified unique name of the member.
		/// </param>
		/// <param name="result">Contains the member information that match the given criteria.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if metadata was successfully retrieved; otherwise, false.</returns>
		protected abstract bool MemberValidationCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, string memberCaption, string memberUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error);

		/// <summary>
		/// Determines the hierarchies logical all member.
		/// </summary>
		/// <param name="connectionSettings">
		/// Additional settings specifying the connection to operate with.
		/// </param>
		/// <param name="authenticationSettings">
		/// The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">The catalog containing the cube being queried.</param>
		/// <param name="cubeName">The name of the cube being queried.</param>
		/// <param name="hierarchyUniqueName">
		/// The fully qualified name of the hierarchy.
		/// </param>
		/// <param name="allMember">Contains the unique name of the hierarchies logical all member, is empty if the hierarchy does not have an all member.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if hierarchies logical all member was successfully retrieved; otherwise, false.</returns>
		protected abstract bool DetermineHierarchyAllMemberCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, out string allMember, out bool isCancelled, out DataAdapterMethodError error);

		/// <summary>
		/// Does the work to load the cube identifiers matching the catalog name and name passed.
		/// </summary>
		/// <param name="connectionSettings">The <see cref="SapBwConnectionSettings"/> required to make the requests to the SAP BW proxy.</param>
		/// <param name="authenticationSettings">The credentials for the account the operation should be performed with.</param>
		/// <param name="catalogName">If not null matches cubes in this catalog; otherwise, match catalogs regardless of element value.</param>
		/// <param name="cubeName">> If not null matches cubes with this name; otherwise, match cubes regardless of element value.</param>
		/// <param name="result">Contains the cube identifiers matching the catalog name and cube name passed.</param>
		/// <param name="isCancelled">Whether the operation was cancelled if this method returns false and the error is null; otherwise, null.</param>
		/// <param name="error">Whether the operation returned errors if this method returns false and the <paramref name="isCancelled"/> is false; otherwise, null.</param>
		/// <returns>True if the cube identifiers were successfully returned; otherwise false.</returns>
		protected abstract bool ContainsCubeCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error);

		#endregion

		#endregion
	}
}
