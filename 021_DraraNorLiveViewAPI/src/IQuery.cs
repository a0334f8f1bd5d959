using System.Collections.Generic;

using DraraNor.SB;

namespace DraraNor.LiveView.API {

    /// <summary>
    /// Represents a "SELECT" or a "DESCRIBE" query.
    /// </summary>
    /// <remarks>
    /// Select queries return multiple tuples conforming to a schema described by the table's <see cref="ITable"/>
    /// description.
    /// 
    /// These might be of type snapshot only, continuous only, snapshot with continuous, or delete. It depends on
    /// the created query, a common starting point.
    /// </remarks>
    public interface IQuery : System.IDisposable {
        /// <summary>
        /// Get the configuration objected used when the query was started.
        /// </summary>
        ///
        /// <returns>
        /// A <see cref="QueryConfig"/> object.
        /// </returns>
        QueryConfig Config {
            // The configuration the query was started with.
            get;
        }

        /// <summary>
        /// Fields of the query's output schema. These can differ from the table's fields when the
        /// query projects or aggregates.
        /// </summary>
        IList<Schema.Field> Fields
        {
            get;
        }


        /// <summary>
        /// Is it open still?
        /// </summary>
        ///
        /// <returns>
        /// true if open, false if not.
        /// </returns>
        bool IsOpen {
            // Becomes false once the query is closed. Further calls on a closed query are not
            // meaningful.
            get;
        }

        /// <summary>
        /// Close this query with the LiveView Server. Releases resources no longer necessary.
        /// </summary>
        void Close();
    }
}
