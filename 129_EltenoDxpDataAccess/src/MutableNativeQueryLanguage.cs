using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// A mutable representation of a query language.
	/// </summary>
	[DataAccessApi]
	public sealed class MutableNativeQueryLanguage
	{
		private readonly IList<string> keywords;
		private readonly IList<TokenSpecification> identifierTokens;
		private readonly IList<TokenSpecification> stringLiteralTokens;
		private readonly IList<string> lineCommentTags;
		private readonly IList<TokenSpecification> blockCommentTokens;

		/// <summary>
		/// Initializes a new instance of the <see cref="MutableNativeQueryLanguage"/> class.
		/// </summary>
		public MutableNativeQueryLanguage()
		{
			// All five lists start empty, so a language with nothing configured converts without
			// null checks.
			identifierTokens = new List<TokenSpecification>();
			stringLiteralTokens = new List<TokenSpecification>(); 
			keywords = new List<string>();
			lineCommentTags = new List<string>();
			blockCommentTokens = new List<TokenSpecification>();
		}

		/// <summary>
		/// Gets the list of language keywords.
		/// </summary>
		/// <remarks>These keywords are matched case-insensitively.</remarks>
		public IList<string> Keywords { get { return keywords; } }

		/// <summary>
		/// Gets the list of identifier tokens.
		/// </summary>
		/// <remarks>
		/// Multiple tokens are possible, as the names of SQL identifiers are occasionally
		/// quote-delimited and sometimes not.
		/// </remarks>
		public IList<TokenSpecification> IdentifierTokens { get { return identifierTokens; } }

		/// <summary>
		/// Gets the list of string literal tokens.
		/// </summary>
		public IList<TokenSpecification> StringLiteralTokens { get { return stringLiteralTokens; } }

		/// <summary>
		/// Gets the list of block comment tokens.
		/// </summary>
		public IList<TokenSpecification> BlockCommentTokens { get { return blockCommentTokens; } }

		/// <summary>
		/// Gets the list of line comment tags.
		/// </summary>
		public IList<string> LineCommentTags { get { return lineCommentTags; } }

		/// <summary>
		/// Converts this mutable query language into an immutable <see cref="NativeQueryLanguage"/>.
		/// </summary>
		public NativeQueryLanguage AsImmutable()
		{
			// The lists are passed directly; whether NativeQueryLanguage copies them decides if
			// later edits here affect it.
			return new NativeQueryLanguage(keywords, identifierTokens,
				stringLiteralTokens, lineCommentTags, blockCommentTokens);
		}
	}
}
