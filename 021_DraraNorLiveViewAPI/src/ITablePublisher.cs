using System;

using DraraNor.SB;

namespace DraraNor.LiveView.API {
    /// <summary>
    /// Publish tuples to LiveView tables. Get by using the <see cref="ITable"/> present to a 
    /// two-table publisher with the 
    /// SB.Schema
    /// as argument.
    /// </summary>
    /// <remarks>
    /// Tuples added to the publisher are not sent directly to the LiveView Server. Rather they are buffered locally
    /// according to buffer and flush policies specified at publisher creation time.
    /// </remarks>
    public interface ITablePublisher
    {
        /// <summary>
        /// Returns the table schema of the table.
        /// </summary>
        /// <returns>Table schema.</returns>
        Schema TableSchema
        {
            // The schema that published tuples must match in field count and types.
            get;
        }
        
        /// <summary>
        /// Publish a tuple to the table, incrementing the sequence number.
        /// </summary>
        /// <param name="tuple"> Tuple containing data.</param>
        /// <exception cref="ArgumentException">If the number of fields in tuple does not match the
        /// table's schema, or a field is of the wrong type.</exception>
        /// <exception cref="PublisherClosedException">If this publisher is closed.</exception>
        void Publish(long sequenceNumber, DraraNor.SB.Tuple tuple);

        /// <summary>
        /// Publish a tuple to the table, incrementing the sequence number.
        /// </summary>
        ///<param name="sequenceNumber"> A time-basis of ordering a limiting number increasing across discontinuities.</param>
        /// <param name="deleteTuple"> Denotes the publish action is one of deletion. </param>
        /// <param name="tuple"> Tuple containing data.</param>
        /// <exception cref="ArgumentException">If the number of fields in tuple does not match the
        /// table's schema, or a field is of the wrong type.</exception>
        /// <exception cref="PublisherClosedException">If this publisher is closed.</exception>
        void Publish(long sequenceNumber,bool deleteTuple, DraraNor.SB.Tuple tuple);


        /// <summary>
        /// Publish a tuple to the table, incrementing the sequence number.
        /// </summary>
        /// <param name="tuple"> Tuple containing data.</param>
        /// <exception cref="ArgumentException">If the number of fields in tuple does not match the
        /// table's schema, or a field is of the wrong type.</exception>
        /// <exception cref="PublisherClosedException">If this publisher is closed.</exception>
        void Publish(DraraNor.SB.Tuple tuple);

        /// <summary>
        /// Flush any unflushed tuples to the LiveView table.
        /// If buffer size is zero, this is a no-op.
        /// </summary>
        /// <exception cref="PublisherClosedException">If this publisher is closed.</exception>
        void Flush();

        /// <summary>
        /// Close the publisher.
        /// Does nothing if the publisher is already closed.
        /// Any unpublished tuples are discarded.
        /// </summary>
        void Close ();

        /// <summary>
        /// Returns <code>true</code> if the publisher has been closed.
        /// </summary>
        /// <returns><code>true</code> if the publisher has been closed.</returns>
        Boolean IsClosed();
    }
}
