/*
 * Read result that serves a non-empty JSON string as UTF-8 application/json content, built anew on
 * each GetContentCore call until disposal.
 */
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
	internal sealed class JsonReadResult : ReadResult
	{
		private string json;

		public JsonReadResult(string json)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNullOrEmptyString(nameof(json), json);
			this.json = json;
		}

		protected override void Dispose(bool disposing)
		{
			// Clearing the string is what makes later GetContentCore calls throw.
			json = null;
			base.Dispose(disposing);
		}

		protected override Elteno.Dxp.Application.HttpContent GetContentCore()
		{
			if(json == null)
			{
				throw ExceptionHelper.InvalidOperation("This instance has been disposed");
			}

			return new HttpContent("application/json;charset=UTF-8", json);
		}
	}
}
