namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Class that represents an empty JSON result.
	/// </summary>
	internal sealed class NullJsonReadResult : ReadResult
	{
		/// <summary>
		/// Gets the headers and body content of this read result without taking the read result status into account.
		/// </summary>
		/// <returns>The headers and body content of this read result.</returns>
		protected override HttpContent GetContentCore()
		{
			// The body is the JSON literal null, sent with status 200 OK.
			return new HttpContent("application/json;charset=UTF-8", "null");
		}
	}
}
