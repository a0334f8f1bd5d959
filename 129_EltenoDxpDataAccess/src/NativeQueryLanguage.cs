/*
 * Describes the lexical parts of a native query language: keywords, line comment tags, and token
 * specifications for identifiers, string literals and block comments. Either internal constructor
 * builds it, from caller-supplied sequences or from a JsonBundle. Each constructor copies its
 * input into a new list and wraps it read-only, so changing the source afterwards does not change
 * this object. ToJsonBundle writes the same five keys the bundle constructor reads. AsMutable
 * copies the entries into a MutableNativeQueryLanguage for editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Immutable description of a language supported by native queries.
	/// </summary>
	[DataAccessApi]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public sealed class NativeQueryLanguage {
		
		readonly ReadOnlyCollection<string> keywords;
		readonly ReadOnlyCollection<TokenSpecification> identifierTokens;
		readonly ReadOnlyCollection<TokenSpecification> stringLiteralTokens;
		readonly ReadOnlyCollection<string> lineCommentTags;
		readonly ReadOnlyCollection<TokenSpecification> blockCommentTokens;

		[DoNotUseOutsideAssembly]
		internal NativeQueryLanguage(IEnumerable<string> keywords, IEnumerable<TokenSpecification> identifierTokens, IEnumerable<TokenSpecification> stringLiteralTokens, IEnumerable<string> lineCommentTags, IEnumerable<TokenSpecification> blockCommentTokens) {
			// Each sequence is enumerated once into its own List; passing null for any argument
			// makes the List constructor throw.
			this.identifierTokens = new ReadOnlyCollection<TokenSpecification>(new List<TokenSpecification>(identifierTokens));
			this.stringLiteralTokens = new ReadOnlyCollection<TokenSpecification>(new List<TokenSpecification>(stringLiteralTokens));
			this.keywords = new ReadOnlyCollection<string>(new List<string>(keywords));
			this.lineCommentTags = new ReadOnlyCollection<string>(new List<string>(lineCommentTags));
			this.blockCommentTokens = new ReadOnlyCollection<TokenSpecification>(new List<TokenSpecification>(blockCommentTokens));
		}

		internal NativeQueryLanguage(JsonBundle bundle) {
			// Each nested bundle under the key becomes one TokenSpecification, kept in the order
			// GetBundles yields them.
			this.identifierTokens = (from b in bundle.GetBundles("IdentifierTokens") select new TokenSpecification(b)).ToList().AsReadOnly();
			this.stringLiteralTokens = (from b in bundle.GetBundles("StringLiteralTokens") select new TokenSpecification(b)).ToList().AsReadOnly();
			this.blockCommentTokens = (from b in bundle.GetBundles("BlockCommentTokens") select new TokenSpecification(b)).ToList().AsReadOnly();
			// When GetStringArray returns null, an empty array stands in, so Keywords and
			// LineCommentTags hold zero entries instead of being null.
			this.keywords = (bundle.GetStringArray("Keywords", true) ?? new String[0]).ToList().AsReadOnly();
			this.lineCommentTags = (bundle.GetStringArray("LineCommentTags", true) ?? new String[0]).ToList().AsReadOnly();
		}

		/// <summary>
		/// Gets the keyword comparison table.
		/// </summary>
		public ReadOnlyCollection<string> Keywords {
			get { return this.keywords; }
		}

		/// <summary>
		/// Gets the specifications of line comments.
		/// </summary>
		public ReadOnlyCollection<string> LineCommentTags {
			get { return this.lineCommentTags; }
		}

		/// <summary>
		/// Gets the specifications of special-syntax identifiers.
		/// </summary>
		public ReadOnlyCollection<TokenSpecification> IdentifierTokens {
			get { return this.identifierTokens; }
		}

		/// <summary>
		/// Gets the specifications of special-syntax string literals.
		/// </summary>
		public ReadOnlyCollection<TokenSpecification> StringLiteralTokens {
			get { return this.stringLiteralTokens; }
		}

		/// <summary>
		/// Gets the specifications of block comments.
		/// </summary>
		public ReadOnlyCollection<TokenSpecification> BlockCommentTokens {
			get { return this.blockCommentTokens; }
		}

		/// <summary>
		/// Gets a mutable version of this query language.
		/// </summary>
		public MutableNativeQueryLanguage AsMutable() {
			// Entries are added in their stored order, so a language converted to mutable keeps
			// the same keyword and token sequence.
			MutableNativeQueryLanguage mutable = new MutableNativeQueryLanguage();
			foreach (string s in this.keywords) mutable.Keywords.Add(s);
			foreach (TokenSpecification t in this.identifierTokens) mutable.IdentifierTokens.Add(t);
			foreach (TokenSpecification t in this.stringLiteralTokens) mutable.StringLiteralTokens.Add(t);
			foreach (string s in this.lineCommentTags) mutable.LineCommentTags.Add(s);
			foreach (TokenSpecification t in this.blockCommentTokens) mutable.BlockCommentTokens.Add(t);
			return mutable;
		}

		internal JsonBundle ToJsonBundle() {
			// Keywords and line comment tags go in as plain string collections, while each
			// TokenSpecification is written as its own nested bundle, matching what the bundle
			// constructor reads back.
			return new JsonBundle {
				["Keywords"] = this.keywords,
				["IdentifierTokens"] = this.identifierTokens.Select(t => t.ToJsonBundle()),
				["StringLiteralTokens"] = this.stringLiteralTokens.Select(t => t.ToJsonBundle()),
				["LineCommentTags"] = this.lineCommentTags,
				["BlockCommentTokens"] = this.blockCommentTokens.Select(t => t.ToJsonBundle())
			};
		}
	}
}
