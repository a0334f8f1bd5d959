/*
 * Matches unmatched target columns to unmatched input columns whose lower-cased names agree once a
 * fix shared by many names on each side is cut from their start or end, and arranges for the
 * target columns to lose that fix. PickBestCategories builds two tries per side through
 * WordTree.Create, one read from the first character of each name and one from the last.
 * FindPrefixesWithMostMatches then searches fix combinations best-first, scoring each by pairing
 * names whose remaining parts agree and whose data and content types fit. The winning fixes feed a
 * before-execution action that renames matched target columns through RenameFinalColumn. That
 * action compares the settings with context.NewValue and context.OriginalValue as they stand when
 * it runs, and Match sets them after registering it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// Row matcher that pairs columns by removing a prefix or ending that many names on each side
	/// share, then requiring the parts left over to agree.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class JointPrePostFixMatcher : RowsMatcher
	{
		/// <summary>
		/// Returns target-to-input signature pairs, with keys from context.NonMatchingTarget and
		/// values from context.NonMatchingInput. On success it also registers a rename action and
		/// sets context.NewValue and context.OriginalValue; an empty result leaves the context
		/// untouched.
		/// </summary>
		public override Dictionary<DataColumnSignature, DataColumnSignature> Match(MatcherContext context)
		{
			string targetPrefix;
			string targetPostfix;
			var targetSignatures = context.NonMatchingTarget;
			var inputSignatures = context.NonMatchingInput;
			// With fewer than two unmatched columns on either side no fix can be shared, since the
			// threshold computed in PickBestCategories is at least two.
			if (targetSignatures.Count < 2 || inputSignatures.Count < 2)
				return new Dictionary<DataColumnSignature, DataColumnSignature>();

			// The same culture lower-cases names in the tries and in RenameFinalColumn, so the fix
			// strings compare equal in both places.
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			string inputPrefix;
			string inputPostfix;
			var newMatch = PickBestCategories(culture, targetSignatures, inputSignatures, context, out targetPrefix, out targetPostfix,
				out inputPrefix, out inputPostfix);

			// No candidate scored, and the out fix strings may then be null, so they must not
			// reach the code below.
			if (newMatch.Count == 0)
				return newMatch;

			// The lambda captures newMatch, the target fixes and the culture, and reads
			// context.NewValue and context.OriginalValue when it executes, not when it is
			// registered.
			context.ReplaceBeforeExecutionAction((settings, target) =>
			{
				var table = target.Context.GetAncestor<DataTable>();
				// Only the operation that produces the table renames its columns.
				if (target != table.Producer)
					return;
				var renamedColumns = new Dictionary<string, string>();

				// Renaming is done only when rows are tagged through an origin column, either a
				// new one or an existing one.
				if (!settings.CreateNewSourceColumn && !settings.UseExistingOriginColumn)
					return;

				if (settings.UseExistingOriginColumn)
				{
					// A different origin column, or a tag value that differs from the one set by
					// Match, ends the action without renaming; an empty context value skips that
					// value check.
					if (!settings.RowSourceColumnName.EqualsOrdinal(context.ExistingOriginColumn))
						return;
					if (!string.IsNullOrEmpty(context.NewValue) && !settings.NewRowSourceValue.EqualsOrdinal(context.NewValue))
						return;
				}
				if (settings.CreateNewSourceColumn)
				{
					// For a new origin column both the new and the original tag values must still
					// equal the ones derived from the fixes.
					if ((!string.IsNullOrEmpty(context.NewValue) && !settings.NewRowSourceValue.EqualsOrdinal(context.NewValue)) ||
						(!string.IsNullOrEmpty(context.OriginalValue) && !settings.OriginalRowSourceValue.EqualsOrdinal(context.OriginalValue)))
						return;
				}

				// Only pairs that settings.Map still holds with the same input column are renamed,
				// and each loses the target-side fixes.
				foreach (var match in newMatch)
				{
					DataColumnSignature destination;
					if (settings.Map.TryGetValue(match.Key, out destination) && destination.Equals(match.Value))
						RenameFinalColumn(match.Key.Name, table, targetPrefix, targetPostfix, culture, renamedColumns);
				}
				// One "old -> new" line per renamed column; the notification is raised only when
				// something was renamed, and its summary names the origin column or
				// AddRowsAction.DefaultOriginColumnName.
				var changes = new StringBuilder();
				foreach (var changedColumn in renamedColumns)
					changes.AppendLine(Localization.Format("{0} -> {1}", changedColumn.Key, changedColumn.Value));
				if (renamedColumns.Count > 0)
					context.NotificationService.AddInformationNotification(
						Resources.ColumnsRenamedFromJointPrePostfixTitle,
						Localization.Format(Resources.ColumnsRenamedFromJointPrePostfixSummary,
							context.ExistingOriginColumn ?? AddRowsAction.DefaultOriginColumnName), changes.ToString());
			});
			// GetActualPrefix and GetActualPostfix only count characters, so the first pair in
			// enumeration order is enough to recover the fixes in the names' own spelling.
			var originalColumnName = newMatch.First().Key.Name;
			var newColumnName = newMatch.First().Value.Name;
			// Example: input "New Revenue" and target "Old Revenue" with prefixes "new" and "old"
			// and no endings give NewValue "New" and OriginalValue "Old", keeping the names'
			// casing.
			context.NewValue = GetActualPrefix(newColumnName, inputPrefix) + GetActualPostfix(newColumnName, inputPostfix);
			context.OriginalValue = GetActualPrefix(originalColumnName, targetPrefix) + GetActualPostfix(originalColumnName, targetPostfix);
			return newMatch;
		}

		/// <summary>
		/// Strips the lower-case prefix and ending from a target column's name, skipping
		/// ignored-category characters while comparing, and renames the column when the table
		/// accepts the result, recording old and new names. Example with a space in an ignored
		/// category: "Old Revenue" and prefix "old" become "Revenue". renamedColumns.Add throws if
		/// the same old name is recorded twice.
		/// </summary>
		private static void RenameFinalColumn(string name, DataTable targetTable, string prefix, string postfix, CultureInfo culture, Dictionary<string, string> renamedColumns)
		{
			DataColumn targetColumn;
			// Columns absent from the table or whose source has another producer keep their names.
			if (!targetTable.Columns.TryGetValue(name, out targetColumn) || targetColumn.Source.Producer != targetTable.Producer)
				return;

			var n = targetColumn.Name;
			if (!string.IsNullOrEmpty(prefix))
			{
				int j = 0;
				// Compares the prefix with the lower-cased name character by character; a mismatch
				// leaves n as it was, a full match cuts everything through the last prefix
				// character.
				for (int i = 0; i < n.Length; i++)
				{
					if (IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(n[i])])
						continue;
					if (prefix[j] != Char.ToLower(n[i], culture))
						break;
					j++;
					if (j == prefix.Length)
					{
						n = n.Substring(i + 1);
						break;
					}
				}
				// Drops leading ignored characters; this step runs whenever a prefix is given,
				// matched or not.
				for (int i = 0; i < n.Length; i++)
				{
					if (IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(n[i])])
						continue;
					n = n.Substring(i);
					break;
				}
			}
			if (!string.IsNullOrEmpty(postfix))
			{
				// Mirror of the prefix step, walking from the end of the name and cutting before
				// the first character of the ending.
				int j = postfix.Length - 1;
				for (int i = n.Length - 1; i > -1; i--)
				{
					if (IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(n[i])])
						continue;
					if (postfix[j] != Char.ToLower(n[i], culture))
						break;
					j--;
					if (j < 0)
					{
						n = n.Substring(0, i);
						break;
					}
				}
				for (int i = n.Length - 1; i > -1; i--)
				{
					if (IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(n[i])])
						continue;
					n = n.Substring(0, i + 1);
					break;
				}
			}
			// An empty or otherwise refused result leaves the column unrenamed and unrecorded.
			if (targetTable.Columns.IsValidName(n))
			{
				renamedColumns.Add(targetColumn.Name, n);
				targetColumn.Name = n;
			}
		}

		/// <summary>
		/// Cuts from s the span that the separator-free prefix covers, keeping the original casing
		/// and any ignored characters inside it but not leading ones. It counts non-ignored
		/// characters and does not compare them. Example with '_' ignored: s "_Sales_2019" and
		/// prefix "sales" skip one leading '_', reach the fifth counted character at index 5 and
		/// return Substring(1, 5), "Sales".
		/// </summary>
		private static string GetActualPrefix(string s, string prefix)
		{
			if (prefix.Length == 0)
				return prefix;

			int j = 0;
			int skippedPrefix = 0;
			for (int i = 0; i < s.Length; i++)
			{
				if (IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(s[i])])
				{
					if (j == 0)
						skippedPrefix++;
					continue;
				}
				j++;
				if (j == prefix.Length)
					return s.Substring(skippedPrefix, i + 1 - skippedPrefix);
			}
			// Reached when s has fewer counted characters than the prefix.
			throw ExceptionHelper.InvalidOperation("Expected prefix {0} to be part of string {1}", prefix, s);
		}

		/// <summary>
		/// Mirror of GetActualPrefix from the end, dropping trailing ignored characters. Example
		/// with '_' ignored: s "Qty_2019_" and ending "2019" move skippedPostfix to 7, count down
		/// to index 4 and return Substring(4, 4), "2019".
		/// </summary>
		private static string GetActualPostfix(string s, string postfix)
		{
			if (postfix.Length == 0)
				return postfix;

			int j = postfix.Length - 1;
			int skippedPostfix = s.Length - 1;
			for (int i = s.Length - 1; i > -1; i--)
			{
				if (IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(s[i])])
				{
					if (j == postfix.Length - 1)
						skippedPostfix--;
					continue;
				}
				j--;
				if (j < 0)
					return s.Substring(i, skippedPostfix - i + 1);
			}
			throw ExceptionHelper.InvalidOperation("Expected prefix {0} to be part of string {1}", postfix, s);
		}

		/// <summary>
		/// Runs the search with the target tree on the left, so match keys are target signatures. A
		/// candidate built from endings stores its shared ending in Prefix and OtherPrefix and
		/// leaves PostFix and OtherPostFix empty, which is why the roles swap when IsPostfix is
		/// set.
		/// </summary>
		private static Dictionary<DataColumnSignature, DataColumnSignature> PickBestCategories(CultureInfo culture, HashSet<DataColumnSignature> targetSignatures,
			HashSet<DataColumnSignature> inputSignatures, MatcherContext context, out string targetPrefix, out string targetPostfix,
			out string inputPrefix, out string inputPostfix)
		{
			// Threshold is a quarter of the smaller side, at least two. Example: 10 target and 30
			// input columns give max(2, (int)2.5) = 2; 40 and 50 give 10.
			int columnsNeededToCountAsCommonFix = Math.Max(2, (int)(Math.Min(targetSignatures.Count, inputSignatures.Count) * 0.25));
			var targetTree = WordTree.Create(targetSignatures, columnsNeededToCountAsCommonFix, culture);
			var inputTree = WordTree.Create(inputSignatures, columnsNeededToCountAsCommonFix, culture);
			var best = targetTree.FindPrefixesWithMostMatches(inputTree, context);
			if (best.IsPostfix)
			{
				targetPrefix = best.PostFix;
				targetPostfix = best.Prefix;
				inputPrefix = best.OtherPostFix;
				inputPostfix = best.OtherPrefix;
			}
			else
			{
				targetPrefix = best.Prefix;
				targetPostfix = best.PostFix;
				inputPrefix = best.OtherPrefix;
				inputPostfix = best.OtherPostFix;
			}
			return best.ActualMatches;
		}

		/// <summary>
		/// Two tries over one side's lower-cased names with ignored characters left out: the
		/// prefixRoot field is read from each name's first character on, the postfixRoot field from
		/// its last character backwards. Nodes count the names passing through them, hold the
		/// signature where a name ends and carry word-break marks; the forward trie also records
		/// which shared endings follow each node.
		/// </summary>
		private sealed class WordTree
		{
			/// <summary>
			/// Forward trie; its root's WordCount is the number of signatures and its FinalChars
			/// and Postfixes sum those of its children.
			/// </summary>
			private readonly CharNode prefixRoot;
			/// <summary>
			/// Backward trie; its nodes never get Postfixes entries.
			/// </summary>
			private readonly CharNode postfixRoot;
			/// <summary>
			/// Forward-trie node where a shared ending begins, mapped to the endings that begin
			/// there; this tells the match walk where a name's middle part stops.
			/// </summary>
			private readonly Dictionary<CharNode, HashSet<string>> firstCharToPostfixes;
			/// <summary>
			/// Minimum number of names for a first character, chain step, ending or match count to
			/// qualify; at least two.
			/// </summary>
			private readonly int columnsNeededToCountAsCommonFix;

			private WordTree(CharNode prefixRoot, CharNode postfixRoot, Dictionary<CharNode, HashSet<string>> firstCharToPostfixes, int columnsNeededToCountAsCommonFix)
			{
				this.prefixRoot = prefixRoot;
				this.postfixRoot = postfixRoot;
				this.firstCharToPostfixes = firstCharToPostfixes;
				this.columnsNeededToCountAsCommonFix = columnsNeededToCountAsCommonFix;
			}

			/// <summary>
			/// Builds the backward trie first because the forward pass looks shared endings up in
			/// it. The local dictionary named prefixRoot is the backward trie and the one named
			/// postfixRoot the forward trie; the constructor call at the end puts them into the
			/// fields of the opposite names.
			/// </summary>
			public static WordTree Create(ICollection<DataColumnSignature> signatures, int columnsNeededToCountAsCommonFix, CultureInfo culture)
			{
				var prefixRoot = new Dictionary<char, CharNode>();
				foreach (var signature in signatures)
				{
					var name = signature.Name.ToLower(culture);
					int digits = 0;
					CharNode beforeWordBreak = null;
					// Trailing ignored characters are dropped; a name made only of ignored
					// characters adds nothing to either trie.
					int fromEnd = name.Length - 1;
					while (fromEnd > -1 && IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(name[fromEnd])])
						fromEnd--;
					if (fromEnd >= 0)
					{
						int fromBeginning = 0;
						while (fromBeginning < fromEnd && IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(name[fromBeginning])])
							fromBeginning++;
						var charNodes = new List<KeyValuePair<char, CharNode>>(name.Length);
						CharNode currentNode;
						if (prefixRoot.TryGetValue(name[fromEnd], out currentNode))
							currentNode.WordCount++;
						else
						{
							// WordCount starts at one for the name that creates the node. The
							// signature is stored only when the name ends here, which for a root
							// child means a one-character name.
							currentNode = new CharNode(new Dictionary<char, CharNode>(), fromEnd == fromBeginning ? signature : null, false);
							prefixRoot.Add(name[fromEnd], currentNode);
						}
						if (Char.IsDigit(name[fromEnd]))
							digits++;
						charNodes.Add(new KeyValuePair<char, CharNode>(name[fromEnd], currentNode));
						for (int i = fromEnd - 1; i > -1; i--)
						{
							var c = name[i];
							// Tracks digit runs, which ignored characters also end. When a run of
							// exactly four digits is followed in walk order by a non-digit, the
							// node of the last digit and the node before the run, if any, are
							// flagged IsAfterWordBreak so fix chains stop there; a run reaching
							// the walk's end sets no flag.
							if (Char.IsDigit(name[i]))
							{
								if (digits == 0)
									beforeWordBreak = currentNode;
								digits++;
							}
							else
							{
								if (digits == 4)
								{
									currentNode.IsAfterWordBreak = true;
									if (beforeWordBreak != null)
										beforeWordBreak.IsAfterWordBreak = true;
								}
								digits = 0;
								beforeWordBreak = null;
							}
							// Ignored characters get no node, so "a_b" and "ab" share a path.
							if (IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(c)])
								continue;
							CharNode child;
							if (currentNode.Children.TryGetValue(c, out child))
								child.WordCount++;
							else
							{
								// A new child stores the signature if the name ends here and is
								// flagged IsAfterWordBreak when name[i - 1], the character before
								// it in the name, is ignored. A reused child keeps its flags and
								// signature.
								child = new CharNode(new Dictionary<char, CharNode>(), i == fromBeginning ? signature : null, i > 0 && IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(name[i - 1])]);
								currentNode.Children.Add(c, child);
							}
							charNodes.Add(new KeyValuePair<char, CharNode>(c, child));
							currentNode = child;
						}
						// The FinalChars key is the last two characters visited, in visit order:
						// for "sales" walked from the end that is "as". Every node on the path
						// counts it, so AddCandidate can bound how many names below a node could
						// have identical rests.
						var lastNode = charNodes[charNodes.Count - 1];
						var cx = lastNode.Key;
						string final = cx.ToString();
						if (charNodes.Count > 1)
						{
							lastNode = charNodes[charNodes.Count - 2];
							cx = lastNode.Key;
							final = cx + final;
						}
						for (var i = charNodes.Count - 1; i > -1; i--)
						{
							var node = charNodes[i].Value;
							if (node.FinalChars.ContainsKey(final))
							{
								lastNode = charNodes[i];
								lastNode.Value.FinalChars[final]++;
							}
							else
							{
								lastNode = charNodes[i];
								lastNode.Value.FinalChars.Add(final, 1);
							}
						}
					}
				}
				// Last characters shared by at least the threshold of names; only names ending in
				// one of them are searched for shared endings below.
				var prime = new Dictionary<char, CharNode>();
				foreach (var kvp in prefixRoot)
					if (kvp.Value.WordCount >= columnsNeededToCountAsCommonFix)
						prime.Add(kvp.Key, kvp.Value);

				var postfixRoot = new Dictionary<char, CharNode>();
				var firstCharToPostfix = new Dictionary<CharNode, HashSet<string>>();
				foreach (var signature in signatures)
				{
					var name = signature.Name.ToLower(culture);
					int digits = 0;
					CharNode beforeWordBreak = null;
					// Forward pass: leading ignored characters are skipped, while trailing ones
					// are still walked so they count as breaks.
					int fromBeginning = 0;
					while (fromBeginning < name.Length && IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(name[fromBeginning])])
						fromBeginning++;
					if (fromBeginning != name.Length)
					{
						int fromEnd = name.Length - 1;
						while (fromEnd > fromBeginning && IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(name[fromEnd])])
							fromEnd--;
						var charNodes = new List<KeyValuePair<char, CharNode>>(name.Length);
						CharNode currentNode;
						if (postfixRoot.TryGetValue(name[fromBeginning], out currentNode))
							currentNode.WordCount++;
						else
						{
							currentNode = new CharNode(new Dictionary<char, CharNode>(), fromEnd == fromBeginning ? signature : null, false);
							postfixRoot.Add(name[fromBeginning], currentNode);
						}
						if (Char.IsDigit(name[fromBeginning]))
							digits++;
						charNodes.Add(new KeyValuePair<char, CharNode>(name[fromBeginning], currentNode));
						// Set by an ignored character so that the next newly created node is
						// flagged IsAfterWordBreak.
						bool afterWordBreak = false;
						for (int i = fromBeginning + 1; i < name.Length; i++)
						{
							// Same four-digit rule as the backward pass, flagging the node before
							// the run and the last digit node.
							if (Char.IsDigit(name[i]))
							{
								if (digits == 0)
									beforeWordBreak = currentNode;
								digits++;
							}
							else
							{
								if (digits == 4)
								{
									currentNode.IsAfterWordBreak = true;
									if (beforeWordBreak != null)
										beforeWordBreak.IsAfterWordBreak = true;
								}
								digits = 0;
								beforeWordBreak = null;
							}
							var c = name[i];
							// Each ignored character adds one to IsBeforeWordBreakCount of the
							// node before it, per name, which SkipNonConsequentialPrefixChars and
							// the comparer read.
							if (IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)Char.GetUnicodeCategory(c)])
							{
								afterWordBreak = true;
								currentNode.IsBeforeWordBreakCount++;
								continue;
							}
							CharNode child;
							if (currentNode.Children.TryGetValue(c, out child))
								child.WordCount++;
							else
							{
								child = new CharNode(new Dictionary<char, CharNode>(), i == fromEnd ? signature : null, afterWordBreak);
								currentNode.Children.Add(c, child);
							}
							currentNode = child;
							charNodes.Add(new KeyValuePair<char, CharNode>(c, currentNode));
							afterWordBreak = false;
						}
						// A name whose whole path already existed still ends at a node with a
						// signature; when two names share a path the first one keeps it.
						if (!currentNode.IsEndOfWord)
							currentNode.Signature = signature;

						int index = charNodes.Count - 1;
						CharNode primeChild;
						var lastNode = charNodes[index];
						// When the name's last character is a common last character, walk the
						// backward trie from it and record ever longer shared endings, one per
						// pass, until fewer than the threshold of names share the next character.
						if (prime.TryGetValue(lastNode.Key, out primeChild))
						{
							var final = new StringBuilder();
							do
							{
								int originalLength = final.Length;
								lastNode = charNodes[index];
								// CharNode.Empty has no children, so only the second chain loop
								// runs and the ending grows along single-child, common,
								// non-ending, unflagged nodes; index then moves back by the
								// characters added.
								primeChild = SkipNonConsequentialPostfixChars(new KeyValuePair<char, CharNode>(lastNode.Key, primeChild),
									CharNode.Empty, final, columnsNeededToCountAsCommonFix);
								index -= final.Length - originalLength;
								// The whole name was used up as ending, so no node is left to
								// start it from.
								if (index < 0)
									break;
								var postfix = final.ToString();
								// One-character endings are not recorded.
								if (postfix.Length > 1)
								{
									// charNodes[index + 1] is the forward node of the ending's
									// first character; it and every node before it count the
									// ending, with the IsAfterWordBreak flag of the backward node
									// where the ending stopped.
									lastNode = charNodes[index + 1];
									HashSet<string> childFirsts;
									if (!firstCharToPostfix.TryGetValue(lastNode.Value, out childFirsts))
									{
										childFirsts = new HashSet<string>();
										lastNode = charNodes[index + 1];
										firstCharToPostfix.Add(lastNode.Value, childFirsts);
									}
									childFirsts.Add(postfix);
									for (int i = index + 1; i > -1; i--)
									{
										var node = charNodes[i].Value;
										if (node.Postfixes.ContainsKey(postfix))
										{
											lastNode = charNodes[i];
											lastNode.Value.Postfixes[postfix].Count++;
										}
										else
										{
											lastNode = charNodes[i];
											lastNode.Value.Postfixes.Add(postfix, new PostfixInfo(primeChild.IsAfterWordBreak, 1));
										}
									}
								}
								// Step the backward trie to the character before the ending; that
								// child exists because this same name was inserted there.
								lastNode = charNodes[index];
								primeChild = primeChild.Children[lastNode.Key];
							} while (primeChild.WordCount >= columnsNeededToCountAsCommonFix);
						}
						// The forward FinalChars key is the name's last two counted characters in
						// order, for "sales" that is "es".
						lastNode = charNodes[charNodes.Count - 1];
						var cx = lastNode.Key;
						string final2 = cx.ToString();
						if (charNodes.Count > 1)
						{
							lastNode = charNodes[charNodes.Count - 2];
							cx = lastNode.Key;
							final2 = cx + final2;
						}
						for (var i = charNodes.Count - 1; i > -1; i--)
						{
							var node = charNodes[i].Value;
							if (node.FinalChars.ContainsKey(final2))
							{
								lastNode = charNodes[i];
								lastNode.Value.FinalChars[final2]++;
							}
							else
							{
								lastNode = charNodes[i];
								lastNode.Value.FinalChars.Add(final2, 1);
							}
						}
					}
				}
				// Wrap the forward dictionary in a root whose WordCount is the total signature
				// count and whose FinalChars and Postfixes sum its children's, so a side without a
				// fix can use the root as its remainder.
				var postfixRootNode = new CharNode(postfixRoot, null, false) { WordCount = signatures.Count };
				foreach (var node in postfixRoot)
				{
					foreach (var kvp in node.Value.FinalChars)
					{
						if (postfixRootNode.FinalChars.ContainsKey(kvp.Key))
							postfixRootNode.FinalChars[kvp.Key] += kvp.Value;
						else
							postfixRootNode.FinalChars.Add(kvp.Key, kvp.Value);
					}
					foreach (var kvp in node.Value.Postfixes)
					{
						if (postfixRootNode.Postfixes.ContainsKey(kvp.Key))
							postfixRootNode.Postfixes[kvp.Key].Count += kvp.Value.Count;
						else
							postfixRootNode.Postfixes.Add(kvp.Key, kvp.Value);
					}
				}
				// The backward root sums only FinalChars, as backward nodes have no Postfixes.
				var prefixRootNode = new CharNode(prefixRoot, null, false) { WordCount = signatures.Count };
				foreach (var node in prefixRoot)
				{
					foreach (var kvp in node.Value.FinalChars)
					{
						if (prefixRootNode.FinalChars.ContainsKey(kvp.Key))
							prefixRootNode.FinalChars[kvp.Key] += kvp.Value;
						else
							prefixRootNode.FinalChars.Add(kvp.Key, kvp.Value);
					}
				}
				return new WordTree(postfixRootNode, prefixRootNode, firstCharToPostfix, columnsNeededToCountAsCommonFix);
			}

			/// <summary>
			/// Handles a name whose rest ends on this side while the other side's names go on with
			/// otherPostFix: for each child where otherPostFix begins, follows its characters to
			/// the name-ending node and pairs sig with that signature if the types fit. reverse
			/// keeps the target signature as key. Example: rest "amount" against "amount" followed
			/// by ending "usd".
			/// </summary>
			private static void FindPotentialMatchesWithNoPrefixesAndOneSideEnded(DataColumnSignature sig,
				CharNode otherCharNode, string otherPostFix, Dictionary<CharNode, HashSet<string>> otherFirstCharToPostfix,
				Dictionary<DataColumnSignature, DataColumnSignature> matches, bool reverse, MatcherContext context)
			{
				foreach (var child in otherCharNode.Children)
				{
					HashSet<string> spCp;
					if (otherFirstCharToPostfix.TryGetValue(child.Value, out spCp) && spCp.Contains(otherPostFix))
					{
						var matchingNode = child.Value;
						// Starts at index 1 because child already stands for otherPostFix[0].
						for (int i = 1; i < otherPostFix.Length; i++)
							matchingNode = matchingNode.Children[otherPostFix[i]];
						var sig2 = matchingNode.Signature;
						if (context.RelaxedDataTypeMatcher(sig.DataType, sig2.DataType) && ContentTypeMatch(sig, sig2))
						{
							if (reverse)
								matches.Add(sig2, sig);
							else
								matches.Add(sig, sig2);
						}
					}
				}
			}

			/// <summary>
			/// Walks two subtrees in step and pairs names whose characters after the fixes are
			/// identical and that end at the same depth, subject to RelaxedDataTypeMatcher and
			/// ContentTypeMatch. Pairs with different keys are cut at once, so only shared paths
			/// are explored.
			/// </summary>
			private static void FindPotentialMatchesWithNoPrefixesNoPostfixes(KeyValuePair<char, CharNode> charNode,
				KeyValuePair<char, CharNode> otherCharNode, Dictionary<DataColumnSignature, DataColumnSignature> matches, MatcherContext context)
			{
				if (!charNode.Key.Equals(otherCharNode.Key))
					return;
				if (charNode.Value.IsEndOfWord && otherCharNode.Value.IsEndOfWord)
				{
					var signature = charNode.Value.Signature;
					var otherSignature = otherCharNode.Value.Signature;
					if (context.RelaxedDataTypeMatcher(signature.DataType, otherSignature.DataType) && ContentTypeMatch(signature, otherSignature))
						matches.Add(signature, otherSignature);
				}
				foreach (var child in charNode.Value.Children)
					foreach (var otherChild in otherCharNode.Value.Children)
						FindPotentialMatchesWithNoPrefixesNoPostfixes(child, otherChild, matches, context);
			}

			/// <summary>
			/// Like FindPotentialMatchesWithNoPrefixesNoPostfixes with endings: middle parts must
			/// agree character by character and both names must reach their endings at the same
			/// depth, where the endings themselves may differ. prefixesJustEnded is true only on
			/// the first level, where an ending starting at once would leave an empty middle.
			/// </summary>
			private static void FindPotentialMatchesWithNoPrefixes(KeyValuePair<char, CharNode> charNode, KeyValuePair<char, CharNode> otherCharNode,
				string postFix, string otherPostFix, Dictionary<CharNode, HashSet<string>> firstCharToPostfix,
				Dictionary<CharNode, HashSet<string>> otherFirstCharToPostfix, Dictionary<DataColumnSignature, DataColumnSignature> matches,
				bool prefixesJustEnded, MatcherContext context)
			{
				HashSet<string> set;
				// True when postFix begins at this node.
				bool spCt = firstCharToPostfix.TryGetValue(charNode.Value, out set) && set.Contains(postFix);

				HashSet<string> otherSet;
				bool otherSpCt = otherFirstCharToPostfix.TryGetValue(otherCharNode.Value, out otherSet) && otherSet.Contains(otherPostFix);
				if (spCt)
				{
					if (prefixesJustEnded)
						return;
					// Both endings begin here: follow each to its name-ending node and pair those
					// signatures; if only this side's ending begins here the branch ends.
					if (otherSpCt)
					{
						var shortSig = charNode.Value;
						for (int i = 1; i < postFix.Length; i++)
							shortSig = shortSig.Children[postFix[i]];
						var shortSig2 = shortSig.Signature;
						var otherShortSig = otherCharNode.Value;
						for (int i = 1; i < otherPostFix.Length; i++)
							otherShortSig = otherShortSig.Children[otherPostFix[i]];
						var otherShortSig2 = otherShortSig.Signature;
						if (context.RelaxedDataTypeMatcher(shortSig2.DataType, otherShortSig2.DataType) && ContentTypeMatch(shortSig2, otherShortSig2))
						{
							matches.Add(shortSig2, otherShortSig2);
							return;
						}
					}
				}
				else
				{
					// Only the other side's ending begins here, so the middles differ in length.
					if (otherSpCt)
						return;
					if (!charNode.Key.Equals(otherCharNode.Key))
						return;
					if (!prefixesJustEnded)
					{
						if (charNode.Value.IsEndOfWord)
						{
							if (otherCharNode.Value.IsEndOfWord)
							{
								var shortSig = charNode.Value.Signature;
								var otherShortSig = otherCharNode.Value.Signature;

								// Both rests end here. If the other side's names through this node
								// go on with otherPostFix and this node has no children, look for
								// this rest plus otherPostFix on the other side, and the same the
								// other way round; otherwise pair the two names directly.
								if (otherCharNode.Value.Postfixes.ContainsKey(otherPostFix))
								{
									if (charNode.Value.Children.Count == 0)
										FindPotentialMatchesWithNoPrefixesAndOneSideEnded(charNode.Value.Signature, otherCharNode.Value,
											otherPostFix, otherFirstCharToPostfix, matches, false, context);
								}
								else if (charNode.Value.Postfixes.ContainsKey(postFix))
								{
									if (otherCharNode.Value.Children.Count == 0)
										FindPotentialMatchesWithNoPrefixesAndOneSideEnded(otherCharNode.Value.Signature, charNode.Value,
											postFix, firstCharToPostfix, matches, true, context);
								}
								else if (context.RelaxedDataTypeMatcher(shortSig.DataType, otherShortSig.DataType) &&
									ContentTypeMatch(shortSig, otherShortSig))
									matches.Add(shortSig, otherShortSig);
							}
							else if (!charNode.Value.Postfixes.ContainsKey(postFix))
								FindPotentialMatchesWithNoPrefixesAndOneSideEnded(charNode.Value.Signature, otherCharNode.Value,
									otherPostFix, otherFirstCharToPostfix, matches, false, context);
						}
						else if (otherCharNode.Value.IsEndOfWord && !otherCharNode.Value.Postfixes.ContainsKey(otherPostFix))
							FindPotentialMatchesWithNoPrefixesAndOneSideEnded(otherCharNode.Value.Signature, charNode.Value,
								postFix, firstCharToPostfix, matches, true, context);
					}
					// Descend only into children whose names carry the ending, when there is one.
					foreach (var child in charNode.Value.Children)
					{
						if (!string.IsNullOrEmpty(postFix) && !child.Value.Postfixes.ContainsKey(postFix))
							continue;
						foreach (var otherChild in otherCharNode.Value.Children)
						{
							if (string.IsNullOrEmpty(otherPostFix) || otherChild.Value.Postfixes.ContainsKey(otherPostFix))
								FindPotentialMatchesWithNoPrefixes(child, otherChild, postFix, otherPostFix, firstCharToPostfix, otherFirstCharToPostfix,
									matches, false, context);
						}
					}
				}
			}

			private CharNode SkipNonConsequentialPostfixChars(KeyValuePair<char, CharNode> kvp, CharNode other, StringBuilder sb)
			{
				return SkipNonConsequentialPostfixChars(kvp, other, sb, this.columnsNeededToCountAsCommonFix);
			}

			/// <summary>
			/// Extends a backward-trie fix from kvp, inserting characters at the front so sb reads
			/// in name order, along nodes with one child, at least the threshold of names, no name
			/// ending and no IsAfterWordBreak flag. The first loop runs while the next character is
			/// also a child of other, the second while it is not, and the walk stops when that test
			/// flips back or a condition fails. Returns the node where the fix stops.
			/// </summary>
			private static CharNode SkipNonConsequentialPostfixChars(KeyValuePair<char, CharNode> kvp, CharNode other, StringBuilder sb,
				int columnsNeededToCountAsCommonFix)
			{
				sb.Insert(0, kvp.Key);
				while (kvp.Value.WordCount >= columnsNeededToCountAsCommonFix && kvp.Value.Children.Count == 1 && !kvp.Value.IsEndOfWord &&
					!kvp.Value.IsAfterWordBreak && other.Children.ContainsKey(kvp.Value.Children.First().Key))
				{
					kvp = kvp.Value.Children.First();
					sb.Insert(0, kvp.Key);
				}
				while (kvp.Value.WordCount >= columnsNeededToCountAsCommonFix && kvp.Value.Children.Count == 1 && !kvp.Value.IsEndOfWord &&
					!kvp.Value.IsAfterWordBreak && !other.Children.ContainsKey(kvp.Value.Children.First().Key))
				{
					kvp = kvp.Value.Children.First();
					sb.Insert(0, kvp.Key);
				}
				return kvp.Value;
			}

			/// <summary>
			/// Forward-trie counterpart: appends characters and also stops at any node that some
			/// name follows with an ignored character, so prefixes end at word breaks.
			/// </summary>
			private CharNode SkipNonConsequentialPrefixChars(KeyValuePair<char, CharNode> kvp, CharNode other, out string skippedPrefix)
			{
				var sb = new StringBuilder();
				sb.Append(kvp.Key);
				while (kvp.Value.WordCount >= columnsNeededToCountAsCommonFix && kvp.Value.Children.Count == 1 && !kvp.Value.IsEndOfWord &&
					kvp.Value.IsBeforeWordBreakCount == 0 && other.Children.ContainsKey(kvp.Value.Children.First().Key))
				{
					kvp = kvp.Value.Children.First();
					sb.Append(kvp.Key);
				}
				while (kvp.Value.WordCount >= columnsNeededToCountAsCommonFix && kvp.Value.Children.Count == 1 && !kvp.Value.IsEndOfWord &&
					kvp.Value.IsBeforeWordBreakCount == 0 && !other.Children.ContainsKey(kvp.Value.Children.First().Key))
				{
					kvp = kvp.Value.Children.First();
					sb.Append(kvp.Key);
				}
				skippedPrefix = sb.ToString();
				return kvp.Value;
			}

			/// <summary>
			/// Estimates how many pairs a fix combination could yield and queues it if that reaches
			/// the threshold; ActualMatches stays empty until the search scores it.
			/// </summary>
			private void AddCandidate(SortedSet<Candidate> candidates, CharNode remainder, CharNode otherRemainder, string prefix,
				string otherPrefix, string postFix, string otherPostFix, bool isPostfix)
			{
				bool postfixAtWordBoundary = false;
				bool otherPostfixAtWordBoundary = false;
				int potentialMatches = Math.Min(remainder.WordCount, otherRemainder.WordCount);
				if (string.IsNullOrEmpty(postFix))
				{
					if (string.IsNullOrEmpty(otherPostFix))
					{
						// Without endings only names with equal FinalChars keys can have equal
						// rests. Example: WordCounts 5 and 6 with FinalChars {"ty":3, "nt":2} and
						// {"ty":1, "nt":5} give 1 + 2 = 3 potential matches.
						int potentialMatches2 = 0;
						foreach (var spFinal in remainder.FinalChars)
						{
							int count;
							if (otherRemainder.FinalChars.TryGetValue(spFinal.Key, out count))
								potentialMatches2 += Math.Min(count, spFinal.Value);
						}
						potentialMatches = Math.Min(potentialMatches, potentialMatches2);
					}
					else
					{
						PostfixInfo otherCount;
						// The other side's ending must follow its remainder in enough names; its
						// boundary flag is kept for the comparer, and a missing ending zeroes the
						// estimate.
						if (otherRemainder.Postfixes.TryGetValue(otherPostFix, out otherCount))
						{
							potentialMatches = Math.Min(otherCount.Count, potentialMatches);
							otherPostfixAtWordBoundary = otherCount.IsAtWordBoundary;
						}
						else
							potentialMatches = 0;
					}
				}
				else if (string.IsNullOrEmpty(otherPostFix))
				{
					PostfixInfo spCount;
					if (remainder.Postfixes.TryGetValue(postFix, out spCount))
					{
						potentialMatches = Math.Min(spCount.Count, potentialMatches);
						postfixAtWordBoundary = spCount.IsAtWordBoundary;
					}
					else
						potentialMatches = 0;
				}
				else
				{
					// Equal endings on both sides tell nothing apart, so such a candidate is
					// dropped.
					if (String.Equals(postFix, otherPostFix, StringComparison.OrdinalIgnoreCase))
						return;
					PostfixInfo spCount;
					PostfixInfo otherCount;
					if (remainder.Postfixes.TryGetValue(postFix, out spCount) && otherRemainder.Postfixes.TryGetValue(otherPostFix, out otherCount))
					{
						potentialMatches = Math.Min(Math.Min(potentialMatches, spCount.Count), otherCount.Count);
						postfixAtWordBoundary = spCount.IsAtWordBoundary;
						otherPostfixAtWordBoundary = otherCount.IsAtWordBoundary;
					}
					else
						potentialMatches = 0;
				}
				if (potentialMatches >= columnsNeededToCountAsCommonFix)
					candidates.Add(new Candidate(remainder, otherRemainder, prefix, otherPrefix, potentialMatches, new Dictionary<DataColumnSignature, DataColumnSignature>(),
						postFix, otherPostFix, isPostfix, postfixAtWordBoundary, otherPostfixAtWordBoundary));
			}

			/// <summary>
			/// Seeds candidates from every forward-trie first character and backward-trie last
			/// character shared by enough names, on either or both sides and with or without
			/// recorded endings. A best-first search then lengthens fixes by one chain at a time
			/// and scores candidates by actual pairs. Returns a candidate with empty ActualMatches
			/// when none scores.
			/// </summary>
			public Candidate FindPrefixesWithMostMatches(WordTree other, MatcherContext context)
			{
				var candidates = new SortedSet<Candidate>(new InitialCandidateComparer());
				// Prefix on this side, alone or against an other-side prefix, each combined with
				// qualifying endings.
				foreach (var kvp in prefixRoot.Children)
				{
					if (kvp.Value.WordCount < columnsNeededToCountAsCommonFix)
						continue;
					string skippedPrefix;
					var remainder = SkipNonConsequentialPrefixChars(kvp, other.prefixRoot, out skippedPrefix);
					AddCandidate(candidates, remainder, other.prefixRoot, skippedPrefix, string.Empty, string.Empty, string.Empty, false);
					foreach (var postFix in remainder.Postfixes)
					{
						if (postFix.Value.Count >= columnsNeededToCountAsCommonFix)
						{
							AddCandidate(candidates, remainder, other.prefixRoot, skippedPrefix, string.Empty, postFix.Key, string.Empty, false);
							foreach (var otherPostFix in other.prefixRoot.Postfixes)
								AddCandidate(candidates, remainder, other.prefixRoot, skippedPrefix, string.Empty, postFix.Key, otherPostFix.Key, false);
						}
					}
					foreach (var otherPostFix in other.prefixRoot.Postfixes)
						AddCandidate(candidates, remainder, other.prefixRoot, skippedPrefix, string.Empty, string.Empty, otherPostFix.Key, false);
					foreach (var otherKvp in other.prefixRoot.Children)
					{
						if (otherKvp.Value.WordCount < columnsNeededToCountAsCommonFix)
							continue;
						string otherSkippedPrefix;
						var otherRemainder = SkipNonConsequentialPrefixChars(otherKvp, remainder, out otherSkippedPrefix);
						foreach (var postFix in remainder.Postfixes)
						{
							if (postFix.Value.Count >= columnsNeededToCountAsCommonFix)
							{
								AddCandidate(candidates, remainder, otherRemainder, skippedPrefix, otherSkippedPrefix, postFix.Key, string.Empty, false);
								foreach (var otherPostFix in otherRemainder.Postfixes)
									AddCandidate(candidates, remainder, otherRemainder, skippedPrefix, otherSkippedPrefix, postFix.Key, otherPostFix.Key,
										false);
							}
						}
						foreach (var otherPostFix in otherRemainder.Postfixes)
							AddCandidate(candidates, remainder, otherRemainder, skippedPrefix, otherSkippedPrefix, string.Empty, otherPostFix.Key, false);
						AddCandidate(candidates, remainder, otherRemainder, skippedPrefix, otherSkippedPrefix, string.Empty, string.Empty, false);
					}
				}
				// Prefix only on the other side, with this side's whole forward root as remainder.
				foreach (var otherKvp in other.prefixRoot.Children)
				{
					if (otherKvp.Value.WordCount < columnsNeededToCountAsCommonFix)
						continue;
					string otherSkippedPrefix;
					var otherRemainder = SkipNonConsequentialPrefixChars(otherKvp, prefixRoot, out otherSkippedPrefix);
					AddCandidate(candidates, prefixRoot, otherRemainder, string.Empty, otherSkippedPrefix, string.Empty, string.Empty, false);
					foreach (var postFix in prefixRoot.Postfixes)
					{
						if (postFix.Value.Count >= columnsNeededToCountAsCommonFix)
						{
							AddCandidate(candidates, prefixRoot, otherRemainder, string.Empty, otherSkippedPrefix, postFix.Key, string.Empty, false);
							foreach (var otherPostFix in otherRemainder.Postfixes)
								AddCandidate(candidates, prefixRoot, otherRemainder, string.Empty, otherSkippedPrefix, postFix.Key, otherPostFix.Key, false);
						}
					}
					foreach (var otherPostFix in otherRemainder.Postfixes)
						AddCandidate(candidates, prefixRoot, otherRemainder, string.Empty, otherSkippedPrefix, string.Empty, otherPostFix.Key, false);
				}

				// Endings as fixes, seeded from the backward tries; they always carry empty
				// PostFix and OtherPostFix, with the shared ending in Prefix and OtherPrefix.
				foreach (var kvp in postfixRoot.Children)
				{
					if (kvp.Value.WordCount < columnsNeededToCountAsCommonFix)
						continue;
					var sb = new StringBuilder();
					var remainder = SkipNonConsequentialPostfixChars(kvp, other.postfixRoot, sb);
					var skippedPostfix = sb.ToString();
					AddCandidate(candidates, remainder, other.postfixRoot, skippedPostfix, string.Empty, string.Empty, string.Empty, true);
					foreach (var otherKvp in other.postfixRoot.Children)
					{
						if (otherKvp.Value.WordCount < columnsNeededToCountAsCommonFix)
							continue;
						var otherSb = new StringBuilder();
						var otherRemainder = SkipNonConsequentialPostfixChars(otherKvp, remainder, otherSb);
						AddCandidate(candidates, remainder, otherRemainder, skippedPostfix, otherSb.ToString(), string.Empty, string.Empty,
							true);
					}
				}
				foreach (var otherKvp in other.postfixRoot.Children)
				{
					if (otherKvp.Value.WordCount < columnsNeededToCountAsCommonFix)
						continue;
					var sb = new StringBuilder();
					var remainder = SkipNonConsequentialPostfixChars(otherKvp, postfixRoot, sb);
					var skippedPostfix = sb.ToString();
					AddCandidate(candidates, postfixRoot, remainder, string.Empty, skippedPostfix, string.Empty, string.Empty, true);
				}
				// Starting best: -1 potential matches and null fixes; Match never reads those
				// fixes because its ActualMatches is empty.
				var mostCandidates = new Candidate(null, null, null, null, -1, new Dictionary<DataColumnSignature, DataColumnSignature>(), null, null, false, false, false);
				int sanityCheck = 0;
				while (candidates.Count > 0)
				{
					var candidate = candidates.Max;
					candidates.Remove(candidate);
					++sanityCheck;
					// A scored candidate's PotentialMatches is its real pair count, so once the
					// top of the queue ranks no higher than the best scored candidate the search
					// ends; it also ends after 5000 pops.
					if (candidates.Comparer.Compare(candidate, mostCandidates) <= 0 || sanityCheck > 5000)
						return mostCandidates;
					var remainder = candidate.Remainder;
					var otherRemainder = candidate.OtherRemainder;
					// Lengthen this side's fix by each common child chain, alone and together with
					// lengthening the other side's fix; a side whose fix is empty is never
					// lengthened.
					if (remainder.WordCount >= columnsNeededToCountAsCommonFix && !string.IsNullOrEmpty(candidate.Prefix))
					{
						foreach (var child in remainder.Children)
						{
							if (child.Value.WordCount >= columnsNeededToCountAsCommonFix)
							{
								CharNode newRemainder;
								string newSkippedPrefix;
								if (candidate.IsPostfix)
								{
									// For endings the new characters go in front of the existing
									// ending; for prefixes they go after it.
									var sb = new StringBuilder(candidate.Prefix);
									newRemainder = SkipNonConsequentialPostfixChars(child, otherRemainder, sb);
									newSkippedPrefix = sb.ToString();
								}
								else
								{
									newRemainder = SkipNonConsequentialPrefixChars(child, otherRemainder, out newSkippedPrefix);
									newSkippedPrefix = candidate.Prefix + newSkippedPrefix;
								}
								AddCandidate(candidates, newRemainder, otherRemainder, newSkippedPrefix, candidate.OtherPrefix, candidate.PostFix, candidate.OtherPostFix, candidate.IsPostfix);
								if (otherRemainder.WordCount >= columnsNeededToCountAsCommonFix && !string.IsNullOrEmpty(candidate.OtherPrefix))
								{
									foreach (var otherChild in otherRemainder.Children)
									{
										if (otherChild.Value.WordCount >= columnsNeededToCountAsCommonFix)
										{
											CharNode anotherRemainder;
											string anotherSkippedPrefix;
											if (candidate.IsPostfix)
											{
												var sb = new StringBuilder(candidate.OtherPrefix);
												anotherRemainder = SkipNonConsequentialPostfixChars(otherChild, newRemainder, sb);
												anotherSkippedPrefix = sb.ToString();
											}
											else
											{
												anotherRemainder = SkipNonConsequentialPrefixChars(otherChild, newRemainder, out anotherSkippedPrefix);
												anotherSkippedPrefix = candidate.OtherPrefix + anotherSkippedPrefix;
											}
											AddCandidate(candidates, newRemainder, anotherRemainder, newSkippedPrefix, anotherSkippedPrefix, candidate.PostFix, candidate.OtherPostFix, candidate.IsPostfix);
										}
									}
								}
							}
						}
					}
					if (otherRemainder.WordCount >= columnsNeededToCountAsCommonFix && !string.IsNullOrEmpty(candidate.OtherPrefix))
					{
						foreach (var otherChild in otherRemainder.Children)
						{
							if (otherChild.Value.WordCount >= columnsNeededToCountAsCommonFix)
							{
								CharNode anotherRemainder;
								string anotherSkippedPrefix;
								if (candidate.IsPostfix)
								{
									var sb = new StringBuilder(candidate.OtherPrefix);
									anotherRemainder = SkipNonConsequentialPostfixChars(otherChild, remainder, sb);
									anotherSkippedPrefix = sb.ToString();
								}
								else
								{
									anotherRemainder = SkipNonConsequentialPrefixChars(otherChild, remainder, out anotherSkippedPrefix);
									anotherSkippedPrefix = candidate.OtherPrefix + anotherSkippedPrefix;
								}
								AddCandidate(candidates, remainder, anotherRemainder, candidate.Prefix, anotherSkippedPrefix, candidate.PostFix, candidate.OtherPostFix, candidate.IsPostfix);
							}
						}
					}

					// Not scored when either fix is a single character or when both fixes are the
					// same text ignoring case; such candidates are still expanded above.
					if (candidate.Prefix.Length != 1 && candidate.OtherPrefix.Length != 1 &&
						(candidate.Prefix.Length <= 0 || candidate.OtherPrefix.Length <= 0 ||
						!candidate.Prefix.Equals(candidate.OtherPrefix, StringComparison.OrdinalIgnoreCase)))
					{
						var newMatches = new Dictionary<DataColumnSignature, DataColumnSignature>();
						// Without endings the rests must match outright, and candidates built from
						// endings always come this way.
						if (string.IsNullOrEmpty(candidate.PostFix) && string.IsNullOrEmpty(candidate.OtherPostFix))
						{
							foreach (var charNode in candidate.Remainder.Children)
								foreach (var otherCharNode in candidate.OtherRemainder.Children)
									FindPotentialMatchesWithNoPrefixesNoPostfixes(charNode, otherCharNode, newMatches, context);
						}
						else
						{
							foreach (var kvp in candidate.Remainder.Children)
							{
								if (!string.IsNullOrEmpty(candidate.PostFix) && !kvp.Value.Postfixes.ContainsKey(candidate.PostFix))
									continue;
								foreach (var otherKvp in candidate.OtherRemainder.Children)
								{
									if (string.IsNullOrEmpty(candidate.OtherPostFix) || otherKvp.Value.Postfixes.ContainsKey(candidate.OtherPostFix))
										FindPotentialMatchesWithNoPrefixes(kvp, otherKvp, candidate.PostFix, candidate.OtherPostFix, this.firstCharToPostfixes, other.firstCharToPostfixes, newMatches, true, context);
								}
							}
						}
						// A scored candidate replaces the best only with at least as many pairs,
						// at least the threshold, and a higher comparer rank, where word breaks
						// and fix length settle equal counts.
						if (mostCandidates.ActualMatches.Count <= newMatches.Count && newMatches.Count >= columnsNeededToCountAsCommonFix)
						{
							var newCandidate = new Candidate(candidate.Remainder, candidate.OtherRemainder, candidate.Prefix, candidate.OtherPrefix,
								newMatches.Count, newMatches, candidate.PostFix, candidate.OtherPostFix, candidate.IsPostfix, candidate.PostfixAtWordBoundary,
								candidate.OtherPostfixAtWordBoundary);
							if (candidates.Comparer.Compare(newCandidate, mostCandidates) > 0)
								mostCandidates = newCandidate;
						}
					}
				}
				return mostCandidates;
			}
		}

		/// <summary>
		/// Orders candidates by PotentialMatches, then by word breaks at their fixes, then by total
		/// fix length, the longer ranking higher. It returns 0 only for the same instance, so the
		/// SortedSet keeps distinct candidates with equal scores.
		/// </summary>
		private sealed class InitialCandidateComparer : IComparer<Candidate>
		{
			public int Compare(Candidate x, Candidate y)
			{
				if (x.PotentialMatches < y.PotentialMatches)
					return -1;
				if (x.PotentialMatches > y.PotentialMatches)
					return 1;
				if (x == y)
					return 0;
				// One break per ending at a word boundary; for endings as fixes one per remainder
				// flagged IsAfterWordBreak, for prefixes the remainders' IsBeforeWordBreakCount.
				// Example: a prefix candidate with remainder counts 3 and 4 and no endings scores
				// 7.
				int wordBreaks = 0;
				if (x.PostfixAtWordBoundary)
					wordBreaks++;
				if (x.OtherPostfixAtWordBoundary)
					wordBreaks++;
				if (x.IsPostfix)
				{
					if (x.Remainder.IsAfterWordBreak)
						wordBreaks++;
					if (x.OtherRemainder.IsAfterWordBreak)
						wordBreaks++;
				}
				else
				{
					wordBreaks += x.Remainder.IsBeforeWordBreakCount;
					wordBreaks += x.OtherRemainder.IsBeforeWordBreakCount;
				}
				int yWordBreaks = 0;
				if (y.PostfixAtWordBoundary)
					yWordBreaks++;
				if (y.OtherPostfixAtWordBoundary)
					yWordBreaks++;
				if (y.IsPostfix)
				{
					if (y.Remainder.IsAfterWordBreak)
						yWordBreaks++;
					if (y.OtherRemainder.IsAfterWordBreak)
						yWordBreaks++;
				}
				else
				{
					yWordBreaks += y.Remainder.IsBeforeWordBreakCount;
					yWordBreaks += y.OtherRemainder.IsBeforeWordBreakCount;
				}
				if (wordBreaks < yWordBreaks)
					return -1;
				if (wordBreaks > yWordBreaks)
					return 1;
				int xFixLength = x.Prefix.Length + x.PostFix.Length + x.OtherPostFix.Length + x.OtherPrefix.Length;
				int yFixLength = y.Prefix.Length + y.PostFix.Length + y.OtherPostFix.Length + y.OtherPrefix.Length;
				// Equal lengths also return 1.
				if (xFixLength < yFixLength)
					return -1;
				return 1;
			}
		}

		/// <summary>
		/// One fix combination: the trie nodes where each side's fix stops, the fix texts, the
		/// estimated or actual pair count and, once scored, the pairs. For IsPostfix candidates
		/// Prefix and OtherPrefix hold the shared endings and the remainders belong to the backward
		/// tries.
		/// </summary>
		private sealed class Candidate
		{
			private readonly string prefix;
			private readonly string otherPrefix;
			private readonly string postFix;
			private readonly bool postfixAtWordBoundary;
			private readonly string otherPostFix;
			private readonly bool otherPostfixAtWordBoundary;
			private readonly CharNode remainder;
			private readonly CharNode otherRemainder;
			private readonly int potentialMatches;
			private readonly Dictionary<DataColumnSignature, DataColumnSignature> actualMatches;
			private readonly bool isPostfix;

			public Candidate(CharNode remainder, CharNode otherRemainder, string prefix, string otherPrefix, int potentialMatches,
				Dictionary<DataColumnSignature, DataColumnSignature> actualMatches, string postFix, string otherPostFix, bool isPostfix, bool postfixAtWordBoundary, bool otherPostfixAtWordBoundary)
			{
				this.remainder = remainder;
				this.otherRemainder = otherRemainder;
				this.prefix = prefix;
				this.otherPrefix = otherPrefix;
				this.potentialMatches = potentialMatches;
				this.actualMatches = actualMatches;
				this.postFix = postFix;
				this.otherPostFix = otherPostFix;
				this.isPostfix = isPostfix;
				this.postfixAtWordBoundary = postfixAtWordBoundary;
				this.otherPostfixAtWordBoundary = otherPostfixAtWordBoundary;
			}

			public CharNode Remainder { get { return remainder; } }
			public CharNode OtherRemainder { get { return otherRemainder; } }
			public string Prefix { get { return prefix; } }
			public string OtherPrefix { get { return otherPrefix; } }
			public int PotentialMatches { get { return potentialMatches; } }
			public Dictionary<DataColumnSignature, DataColumnSignature> ActualMatches { get { return actualMatches; } }
			public string PostFix { get { return postFix; } }
			public string OtherPostFix { get { return otherPostFix; } }
			public bool IsPostfix { get { return isPostfix; } }
			public bool PostfixAtWordBoundary { get { return postfixAtWordBoundary; } }
			public bool OtherPostfixAtWordBoundary { get { return otherPostfixAtWordBoundary; } }
		}

		/// <summary>
		/// How many names through a forward node end with a given ending, and whether the backward
		/// node where that ending stopped was flagged IsAfterWordBreak; the flag comes from the
		/// first name that records the ending.
		/// </summary>
		private sealed class PostfixInfo
		{
			private int count;
			private readonly bool isAtWordBoundary;

			public PostfixInfo(bool isAtWordBoundary, int count)
			{
				this.isAtWordBoundary = isAtWordBoundary;
				this.count = count;
			}

			public bool IsAtWordBoundary { get { return isAtWordBoundary; } }

			public int Count { get { return count; } set { count = value; } }
		}

		/// <summary>
		/// Trie node, keyed by its character in the parent's Children.
		/// </summary>
		private sealed class CharNode
		{
			private readonly Dictionary<char, CharNode> children;
			private DataColumnSignature signature;
			/// <summary>
			/// Set when an ignored character directly precedes this character in the name, or when
			/// the node borders a four-digit run.
			/// </summary>
			private bool isAfterWordBreak;
			/// <summary>
			/// Times an ignored character followed this node, counted per name; forward trie only.
			/// </summary>
			private int isBeforeWordBreakCount;
			/// <summary>
			/// Names whose path passes through this node, starting at one for the name that created
			/// it.
			/// </summary>
			private int wordCount;
			/// <summary>
			/// Forward trie only: shared endings of names through this node with their counts.
			/// </summary>
			private readonly Dictionary<string, PostfixInfo> postfixes;
			/// <summary>
			/// Counts of names through this node per last-two-characters key.
			/// </summary>
			private readonly Dictionary<string, int> finalChars;
			/// <summary>
			/// Childless node without signature, passed where no other side should steer a chain
			/// walk.
			/// </summary>
			public static readonly CharNode Empty = new CharNode(new Dictionary<char, CharNode>(), null, false);

			public CharNode(Dictionary<char, CharNode> children, DataColumnSignature signature, bool isAfterWordBreak)
			{
				this.children = children;
				this.signature = signature;
				this.isAfterWordBreak = isAfterWordBreak;
				this.isBeforeWordBreakCount = 0;
				this.wordCount = 1;
				this.postfixes = new Dictionary<string, PostfixInfo>();
				this.finalChars = new Dictionary<string, int>();
			}

			/// <summary>
			/// A node ends a name exactly when it holds a signature.
			/// </summary>
			public bool IsEndOfWord { get { return signature != null; } }
			public Dictionary<char, CharNode> Children { get { return children; } }
			public int WordCount { get { return wordCount; } set { wordCount = value; } }
			public DataColumnSignature Signature { get { return signature; } set { signature = value; } }
			public Dictionary<string, PostfixInfo> Postfixes { get { return postfixes; } }
			public Dictionary<string, int> FinalChars { get { return finalChars; } }
			public bool IsAfterWordBreak { get { return isAfterWordBreak; } set { isAfterWordBreak = value; } }
			public int IsBeforeWordBreakCount { get { return isBeforeWordBreakCount; } set { isBeforeWordBreakCount = value; } }
		}
	}
}
