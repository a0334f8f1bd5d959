using System;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Internal
{
    /// <summary>
    /// Specifies the API Review status and comment.
    /// Using this attribute allows API review status to be kept throughout the implementation as a regular code documentation.
    /// Not using this attribute has no effect on the compilation process.
    /// </summary>
    [global::System.Diagnostics.Conditional("UNIT_TEST")]
    [AttributeUsage(AttributeTargets.All, AllowMultiple=true)]
    sealed class ApiReviewAttribute : System.Attribute
    {
        /// <summary>
        /// Specifies the API Review status and no comment.
        /// </summary>
        /// <param name="status">The API Review status.</param>
        public ApiReviewAttribute(ApiReviewStatus status)
            : this(status, string.Empty)
        {
        }

        /// <summary>
        /// Specifies the API review status and a review comment.
        /// </summary>
        /// <param name="status">The API Review status.</param>
        /// <param name="comment">The API review comment.</param>
        public ApiReviewAttribute(ApiReviewStatus status, string comment)
        {
            // Stored as given; the one-argument constructor passes an empty string, so Comment is
            // null only when null is passed here.
            this.status = status;
            this.comment = comment;
        }

        /// <summary>
        /// Gets the API review comment.
        /// </summary>
        public string Comment
        {
            get { return comment; }
        }

        /// <summary>
        /// Gets the API Review status.
        /// </summary>
        public ApiReviewStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Read-only after construction. Because the class is conditional on UNIT_TEST, usages
        /// reach metadata, and so reflection, only when that symbol is defined where the attribute
        /// is applied.
        /// </summary>
        private readonly string comment;
        private readonly ApiReviewStatus status;
    }
}
