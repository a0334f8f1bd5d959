namespace DraraNor.LiveView.API {
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using DraraNor.LiveView.API.Alerts;
    using DraraNor.SB;
    using DraraNor.SB.Client;
    using DraraNor.SB.Util;

    /// <summary>
    /// Interface to describe and establish contact with a LiveView.
    /// </summary>
    /// <remarks>
    /// This is the root of the interface hierarchy.
    /// 
    /// The implementation must offer a static factory function.
    /// 
    /// A describe operation must deliver a list of tables.
    /// 
    /// A authentication operation must be offered for use after connection takes place, before the first
    /// describe operation.
    /// </remarks>
    public interface ILiveViewConnection : IDisposable {


        /// <summary>
        /// Returns a <code>Table</code> object list that represents a LiveView table.
        /// 
        /// This method or its variants should be called after establishing a connection.
        /// </summary>  
        /// <param name="includeSysTables">if true Server any system tables are also returned.</param>
        /// <returns> the tables.</returns>
        /// <exception cref="LiveViewException"> if LiveViewExceptionCode.UNAUTHORIZED occurs (not exclusive) </exception>
        IList<ITable> ListTables(Boolean includeSysTables);

        /// <summary>
        /// Returns a <code>Table</code> object list that represents a LiveView table.
        /// 
        /// This method or its variants should be called after establishing a connection.
        /// </summary>  
        /// <returns> the tables.</returns>
        /// <exception cref="LiveViewException"> If an error occurs during retrieval.</exception>
        IList<ITable> ListTables();

        /// <summary>
        /// Close the connection with the LiveView server. 
        /// Does nothing if the connection is already closed. All arguments and LiveView API interface are
        /// invalid on an closed connection.
        /// Closing a connection also removes all listeners from active table publishers.
        /// </summary>    
        void Close();

        /// <summary>
        /// Returns true if there is a valid connection.
        /// </summary>
        Boolean IsConnected();

        /// <summary>
        /// Returns the base URI this object was connected to. If it's a multi-connection object, 
        /// the URL settings string is returned instead.
        /// </summary>
         String ConnectionURI
        {
            // The value is a settings string instead of a single URI for multi-connections.
            get;
        }

        /// <summary>
        /// Delivers the output <see cref="DraraNor.SB.Schema"/> that would result if a
        /// query with given parameters was issues. This is an efficient method designed to offer the output
        /// schema without performing a query.
        /// </summary>
        /// <param name="config">Query parameters report which table(s) are involved.</param>
        /// <returns>Description of the result that would occur if the query was performed.</returns>
        IQuery DescribeQuery(QueryConfig config);

        /// <summary>
        /// Run the query described by a configuration object.
        /// </summary>
        /// <param name="config">Describe a query and how it is to be perform.</param>
        /// <param name="result">listener to call with responses. </param>
        /// <returns>A object for informational purposes.</returns>
        IQuery ExecuteQuery(QueryConfig config, ObservableQueryResult result);

        /// <summary>
        /// Run the query described by a configuration object. Merging, surplus and slow message options are not permitted.
        /// </summary>
        /// <param name="config">Describe a query and how it is to be perform.</param>
        /// <param name="result">listener to call with responses. </param>
        /// <returns>A query object for informational purposes.</returns>
        IQuery ExecuteQuery(QueryConfig config, EventBasedQueryResult result);


        /// <summary>
        /// Delete a table rows according to given expression.
        /// </summary>
        /// <param name="config">Describes the target table.  All other options are ignored.</param>
        /// <exception cref="LiveViewException"> if a query error occurs. </exception>
        void DeleteRows(QueryConfig config);

        /// <summary>
        /// Performs a configuration query be obtain the look up key fields,
        /// as well as the input stream schema, for the given arguments.
        /// </summary>
        /// <param name="targetInputStreamName">The name of the target input stream on a DraraNor server.</param>
        /// <param name="responseOutputStreamName">
        /// The optional name of a second output stream definition on the DraraNor server,
        /// that is to be used when a response tuple is exepcted.
        /// </param>
        /// <returns>Meta-data useful for performing a <code>SendTuple()</code> operation.</returns>
        /// <remarks>Added in LiveView Release 11.4.</remarks>
        SendTupleInfo GetSendTupleInfo(DraraNorURI sbURI, string targetInputStreamName,
            string responseOutputStreamName);

        /// <summary>
        /// Submits a tuple to be processed by a DraraNor server, optionally waiting for another
        /// tuple to be generated in response.
        /// </summary>
        /// <param name="sbURI">
        /// The exact same URL you supply to <code>DraraNorClient</code> when opening a SB connection.
        /// You can call <code>GetSBURI()</code> on the LiveView connection object.
        /// </param>
        /// <param name="targetInputStreamName">The name of the target input stream on a DraraNor server.</param>
        /// <param name="tuple">A tuple compliant with the target stream's schema.</param>
        /// <param name="responseOutputStreamName">
        /// The optional name of a second output stream definition on the DraraNor server,
        /// that is to be used when a response tuple is exepcted.
        /// </param>
        /// <param name="expectedResponseSchema">
        /// If <code>responseStreamName</code> is not <code>null</code> a non-null schema must be provided
        /// that matches the expected tuple format for the response stream.
        /// </param>
        /// <param name="timeout">
        /// If a response stream name is supplied and this number is non-zero, the connection will
        /// block for no longer than this amount of time to await the
        /// generation of a response tuple. Use zero to send the tuple and return immediately.
        /// </param>
        /// <returns>
        /// null if timeout occurs or responseStreamName was null, else the result tuple.
        /// </returns>
        /// <remarks>Added in LiveView Release 11.4.</remarks>
        SB.Tuple SendTupleAction(DraraNorURI sbURI, string targetInputStreamName, SB.Tuple tuple,
            string responseOutputStreamName, Schema expectedResponseSchema, TimeSpan timeout);

        /// <summary>
        /// Delivers an administrative manager object for adding and managing LiveView <see cref="ITable"/>.
        ///  For a Query table publisher use <see cref="QueryConfig"/> and <see cref="ObservableQueryResult"/>
        /// instead.
        /// </summary>
        /// <returns>A manager object the supports table management operations.</returns>
        ITableAdminManager GetTableAdminManager();


        /// <summary>
        /// Gets the version of the server.
        /// </summary>
        /// <returns>Server version.</returns>
        ServerVersion Version { get; }

        /// <summary>
        /// Retrieves the manger connection that maintains a inventory of alerts on the LiveView Server.
        /// </summary>
        /// <returns>The connection responsible for record keeping.</returns> 
        IAlertManager AlertManager { get;}
        /// <summary>
        /// Reports whether the connected server advertised the given capability. Check this before
        /// using a feature that depends on it.
        /// </summary>
        bool HasServerCapability(ServerCapability cap);


        /// <summary>
        /// Returns the LiveView Server's current list of valid group names for alert group. Serve as a hint when 
        /// custom group names are supported.
        /// </summary>
        /// <returns>From the server's response.</returns>
        ISet<String> GetKnownSettableAlertGroups();


        /// <summary>
        /// Asks the server about each permission in turn. The result has one flag per requested
        /// permission, in the same order.
        /// </summary>
        IList<bool> CheckPermissions(List<LiveViewPermission> perms);
    }
}
