using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Framework.Html
{
	/// <summary>
	/// The outcome of sanitizing HTML: the sanitized HTML and what was removed or changed on the way.
	/// </summary>
	internal sealed class HtmlSanitationResult
	{
		private readonly HtmlSanitationMessage[] messages;

		public HtmlSanitationResult(string sanitizedHtml, IEnumerable<HtmlSanitationMessage> messages)
		{
			SanitizedHtml = sanitizedHtml;
			this.messages = messages.ToArray();
		}

		/// <summary>
		/// Gets the sanitized HTML.
		/// </summary>
		public string SanitizedHtml { get; }

		/// <summary>
		/// Gets a value indicating whether sanitizing found anything to report.
		/// </summary>
		public bool HasMessages
		{
			get { return messages.Length > 0; }
		}

		/// <summary>
		/// Gets what sanitizing reported, in the order found.
		/// </summary>
		public IEnumerable<HtmlSanitationMessage> GetMessages()
		{
			return messages;
		}
	}
}
