/*
 * Holds the outcome of rendering one export sheet: image bytes with their output format, an error
 * text, or the shared Pending marker. The public constructor requires bytes, while CreateError and
 * the Pending field build error-only results whose Bytes stay null.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export {
	[DoNotUseOutsideAssembly]
	sealed class RenderSheetResult {
		readonly string error;

		public static readonly RenderSheetResult Pending = new RenderSheetResult("PENDING");

		public RenderSheetResult(byte[] bytes, OutputFormat format, string error = null) {
			Robustness.ValidateArgumentNotNull("bytes", bytes);
			Bytes = bytes;
			Format = format;
			this.error = error;
		}


		RenderSheetResult(string error) {
			this.error = error;
		}

		public byte[] Bytes { get; private set; }

		public string Error { get { return error; } }

		public OutputFormat Format { get; private set; }

		public bool IsError { get { return !string.IsNullOrEmpty(Error); } }

		public bool IsPending {
			// This is an identity check, so only the shared Pending instance matches, not another
			// result that has the same error text.
			get { return this == Pending; }
		}

		public static RenderSheetResult CreateError(string error) {
			Robustness.ValidateArgumentNotNullOrEmptyString("error", error);
			return new RenderSheetResult(error);
		}
	}
}
