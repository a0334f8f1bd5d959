using System;
using System.Diagnostics;

namespace Elteno.Dxp.Data.Formats.Stdf.Private {
	/// <summary>
	/// This attribute is used to document API review comments and status.
	/// </summary>
	[Conditional("UNIT_TEST")]
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	internal sealed class ApiReviewAttribute : Attribute {
		/// <summary>
		/// Stores the review state for one annotated element. The attribute is compiled in only
		/// when UNIT_TEST is defined, so it is absent from other builds.
		/// </summary>
		readonly string comment;
		readonly ApiReviewStatus status;

		/// <summary>
		/// Using an empty comment instead of null keeps Comment non-null for this overload.
		/// </summary>
		public ApiReviewAttribute(ApiReviewStatus status) : this(status, string.Empty) {
		}

		public ApiReviewAttribute(ApiReviewStatus status, string comment) {
			this.status = status;
			this.comment = comment;
		}

		public string Comment {
			get {
				return comment;
			}
		}

		public ApiReviewStatus Status {
			get {
				return status;
			}
		}
	}
}	// End of namespace Elteno.Dxp.Data.Formats.Stdf.Private
