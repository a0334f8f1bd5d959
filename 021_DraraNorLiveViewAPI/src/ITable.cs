namespace DraraNor.LiveView.API {

    using ObjectModel = System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using DraraNor.SB;

    /// <summary>
    /// A LiveView table definition.
    /// </summary>
    /// <remarks>
    /// These objects represent what is known about a table on the DraraNor server. 
    /// 
    /// Use a connection instance method to obtain table objects, not with a constructor.
    /// </remarks>
    public interface ITable {
        /// <summary>
        /// Get the name used to represent the table in the DraraNor LiveView.
        /// </summary>
        /// <returns>Table name.</returns>
        string Name { get; }

        /// <summary>
        /// Get a user supplied text description of the table, typically used to describe the purpose of table.
        /// </summary>
        /// This new description should contain only one short sentence perhaps a maximum of 12 words. 
        /// <returns>Description, less than a hundred or so unicode characters.</returns> 
        string ShortDescription { get; }

        /// <summary>
        /// Get a user supplied text description of the table, typically used to describe the purpose of table 
        /// and it's nuances.
        /// </summary>
        /// <returns>Description.</returns>
        string Description { get; }

        /// <summary>
        /// Get Group, used to organize possibly many tables into groups under a single area for display purposes.
        /// </summary>
        /// Sub-groups are supported, group path seperator sting is a period character sequence, '.'.
        /// <returns>String, possibly null.</returns>
        string Group { get; }
         
        /// <summary>
        /// Query languages that the table supports, and that the server is willing to support. *NOTE this is not
        /// what the server supports.
        /// </summary>
        /// <returns>Set of enumeration values.</returns>
        ISet<LiveViewQueryLanguage> QueryLanguages { get; }

        /// <summary>
        /// Gets the capabilities this table has. These restrict the allowed queries that can be issued by a client.
        /// </summary> 
        /// <returns>A set of 0 or more enumeration values.</returns>
        ISet<TableCapability> Capabilities { get; }

        /// <summary>
        /// This method should not be used to obtain the fields because it will soon be removed.
        /// </summary>
        /// Use <see cref="Fields"/> property instead.
        /// 
        [System.Obsolete("Use Fields property instead")]
        IList<Schema.Field> GetFields();

        /// <summary>
        /// Delivers a <code>Schema.Field</code> array in prefix order representing the
        /// structure of this LiveView table.
        /// </summary>
        /// 
        /// Internal fields are excluded from the result.
        IList<Schema.Field> Fields { get; }

        /// <summary>
        /// The map of <code>String</code> field names to <code>String</code> value interpretations.
        /// </summary>
        /// This method could be refactored to a mere table meta-data sharing class. This interface being quite large.
        IDictionary<string, IList<SemanticInterpretation>> SemanticInterpretations { get; }

        /// <summary>
        /// Computes a new array of fields on each call. 
        /// This call uses the connection LiveView Server's schema as the source of the field names.
        /// </summary>
        /// <remarks>
        /// This call should not be used and will be removed in the very near future.
        /// </remarks>
        [System.Obsolete("Use KeyFields property instead")]
        ReadOnlyCollection<Schema.Field> GetKeyFields();


        /// <summary>
        /// Computes a new array of fields on each call. 
        /// This call uses the connection LiveView Server's schema as the source of the field names.
        /// </summary>
        ReadOnlyCollection<Schema.Field> KeyFields { get; }

        /// <summary>
        /// Get a publisher using default parameters for flush buffer size and automatic flushing when
        /// the buffer fills is not used.
        /// </summary>
        /// <param name="publisherName">The name of the publisher to use.</param>
        /// <returns>Publisher.</returns>
        ITablePublisher GetTablePublisher(string publisherName);

        /// <summary>
        /// A publisher will used the following parameters, which can be tuned to improve 
        /// performance.
        /// </summary>
        /// <remarks>
        /// Tuple flushing is enabled by setting the time interval to a non zero value. Null implies no automatic flushing.
        /// 
        /// A buffer can be sized for no tuples to be buffered, as the publisher will keep up
        /// with the connection speed easily. However, tuple flush control using flushing is attractive if the
        /// application dictates the timing of the publish and emulating lock-step is desired. Specify
        /// the maximum tuples to be buffered before flush being necessary.
        /// </remarks>
        /// 
        /// <param name="publisherName">The sub-scription criteria to describe the publisher</param>
        /// <param name="bufferSize">
        /// The size of the internal buffer to be used for publishing tuples. 
        /// </param>
        /// <param name="flushInterval">
        /// The time id, in milliseconds, to flush any outstanding buffered but
        /// unflushed tuples to the LiveView table. Null to prevent automatic flusher.
        /// </param>
        /// <returns>Publisher.</returns>
        ITablePublisher GetTablePublisher(string publisherName, int bufferSize, System.TimeSpan flushInterval);
    }
}
