using System;
using System.Linq;
using System.Security.Permissions;

namespace DraraNor.LiveView.API {
    /// <summary>
    /// Carries a server error code, optional detail text and, for query failures, the configuration
    /// that caused the error.
    /// </summary>
    public partial class LiveViewException {
        /// <summary>
        /// Exception code.
        /// </summary>
        /// 
        /// <returns>
        /// A <see cref="LiveViewExceptionCode"/> object.
        /// </returns>
        public LiveViewExceptionCode ExceptionCode {
            get;
            // Set only inside the class, so the code cannot change after construction.
            private set;
        }

        /// <summary>
        /// Details string associated with an event.
        /// </summary>
        /// 
        /// <returns>
        /// A <see cref="String"/> object.
        /// </returns>
        public string ExceptionText {
            get;
            // The detail text may be absent when the server sends only a code.
            private set;
        }

        /// <summary>
        /// If the exception was produced from a query, return the configuration that led to
        /// the exception.
        /// </summary>
        ///
        /// <returns>
        /// A <see cref="QueryConfig"/> object.
        /// </returns>
        public QueryConfig QueryConfig {
            get;
            // Null unless the exception came from a query.
            private set;
        }
    }


}
