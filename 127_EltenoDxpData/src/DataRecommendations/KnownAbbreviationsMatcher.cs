/*
 * Matches column names that differ only by known abbreviations or synonyms, such as qty for
 * quantity or short weekday and month names, pairing the remaining target-side columns with the
 * remaining input-side columns. A static character trie is built once from synonym groups, and
 * each of its nodes records, per character, the nodes that the group's words reach at the same
 * depth. Match normalizes both sets of names, then walks each pair of strings, trying synonym
 * paths through CompareSynonym before falling back to plain character equality. CompareSynonym,
 * CompareSynonymCore and Equals call one another recursively, so after a synonym word ends, the
 * rest of the names is compared again with synonym support.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;




namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// Looks at columns that are abbreviating a well known word (synonym).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class KnownAbbreviationsMatcher : RowsMatcher
	{
		#region Synonyms

		/// <summary>
		/// Trie node shared by every synonym group whose words pass through the same prefix, so its
		/// Synonyms map gathers entries from all of those groups.
		/// </summary>
		sealed class CharNode
		{
			/// <summary>
			/// Stands for characters that start no synonym word; EncodeSynonyms never adds to its
			/// maps, so lookups on it fail and matching falls back to plain character comparison.
			/// </summary>
			public static readonly CharNode NoMatch = new CharNode(new Dictionary<char, CharNode>(), false, new Dictionary<char, HashSet<CharNode>>());
			readonly Dictionary<char, CharNode> children;
			/// <summary>
			/// For a character, the nodes that the words of the same group (this word included)
			/// reach at the same depth as this node.
			/// </summary>
			readonly Dictionary<char, HashSet<CharNode>> synonyms;
			/// <summary>
			/// Settable because EncodeSynonyms ORs it in when a later word ends on an existing
			/// node, e.g. "num" ending on a node that "number" also passes.
			/// </summary>
			bool isEndOfWord;

			public CharNode(Dictionary<char, CharNode> children, bool isEndOfWord, Dictionary<char, HashSet<CharNode>> synonyms)
			{
				this.children = children;
				this.isEndOfWord = isEndOfWord;
				this.synonyms = synonyms;
			}

			public bool IsEndOfWord
			{
				get { return this.isEndOfWord; }
				set { this.isEndOfWord = value; }
			}

			public bool HasMoreWords
			{
				get { return this.children.Count > 0; }
			}

			public Dictionary<char, CharNode> Children
			{
				get { return this.children; }
			}

			public Dictionary<char, HashSet<CharNode>> Synonyms
			{
				get { return this.synonyms; }
			}

			public bool TryGetChildren(char c, out CharNode node)
			{
				return this.children.TryGetValue(c, out node);
			}
		}

		/// <summary>
		/// Indexed directly by character code and built once when the class is first used.
		/// </summary>
		static readonly CharNode[] AllSynonyms = EncodeSynonyms();

		/// <summary>
		/// Compares x from xStartIndex with y from yStartIndex, letting a synonym that starts at
		/// any x position stand for the matching text in y; it returns true only if both remainders
		/// are used up together.
		/// </summary>
		static bool Equals(string x, string y, int xStartIndex, int yStartIndex)
		{
			int j = yStartIndex;
			for (int i = xStartIndex; i < x.Length; i++)
			{
				if (j >= y.Length)
				{
					return false;
				}

				CharNode xSymbol = AllSynonyms[x[i]];
				HashSet<CharNode> matches;
				bool comparedSynonym = false;
				// A synonym path is tried first; only if none succeeds must the two characters be
				// equal for the walk to go on.
				if (xSymbol.Synonyms.TryGetValue(y[j], out matches))
				{
					foreach (CharNode couldBe in matches)
					{
						if (CompareSynonym(x, y, i, j, xSymbol.IsEndOfWord, couldBe.IsEndOfWord, xSymbol, couldBe))
						{
							return true;
						}
					}
				}

				if (x[i] != y[j])
				{
					return false;
				}

				j++;
			}

			// x is used up, so any extra trailing characters in y make this a mismatch.
			return j == y.Length;
		}

		/// <summary>
		/// Walks x's trie node and the aligned synonym node in y one character at a time; while x's
		/// word is unfinished, each y character must name a synonym node at the same depth, and
		/// once x's word has ended, y continues down its own word's children. Example for x =
		/// "qty", y = "quantity": q↔q, t↔u, y↔a, where qty ends and xHasEnded is set; y then
		/// descends n, t, i, t, y to the end of quantity, and Equals(x, y, 3, 8) returns true.
		/// </summary>
		static bool CompareSynonym(string x, string y, int newI, int newJ, bool xHasEnded, bool yHasEnded, CharNode xMatchesToLookFor, CharNode yMatchesToLookFor)
		{
			bool? result;
			do
			{
				if (!xHasEnded)
				{
					newI++;
					if (newI >= x.Length) // The sample string can be at most the same length as the target
					{
						return false;
					}

					// Fails as soon as x leaves every known word.
					if (!xMatchesToLookFor.TryGetChildren(x[newI], out xMatchesToLookFor))
					{
						return false;
					}
				}

				if (!yHasEnded)
				{
					newJ++;
					if (newJ >= y.Length)
					{
						return false;
					}

					if (xHasEnded)
					{
						if (!yMatchesToLookFor.TryGetChildren(y[newJ], out yMatchesToLookFor))
						{
							return false;
						}
					}
					else
					{
						HashSet<CharNode> synonyms;
						if (!xMatchesToLookFor.Synonyms.TryGetValue(y[newJ], out synonyms))
						{
							return false;
						}
						foreach (var node in synonyms)
						{
							// null means undecided, so the walk goes on from this node by
							// recursion; false only rules out this candidate.
							bool? r = CompareSynonymCore(x, y, newI, newJ, ref xHasEnded, ref yHasEnded, xMatchesToLookFor, node);
							if (r != null)
							{
								if (r.Value == false)
								{
									continue;
								}
								return true;
							}

							if (CompareSynonym(x, y, newI, newJ, xHasEnded, yHasEnded, xMatchesToLookFor, node))
							{
								return true;
							}
						}

						return false;
					}
				}

				result = CompareSynonymCore(x, y, newI, newJ, ref xHasEnded, ref yHasEnded, xMatchesToLookFor, yMatchesToLookFor);
			}
			while (result == null);
			return result.Value;
		}

		/// <summary>
		/// Returns true or false when both words have ended here; otherwise it records which side
		/// has ended and returns null so the caller keeps walking.
		/// </summary>
		static bool? CompareSynonymCore(string x, string y, int newI, int newJ, ref bool xHasEnded, ref bool yHasEnded, CharNode xMatchesToLookFor, CharNode yMatchesToLookFor)
		{
			if (xMatchesToLookFor.IsEndOfWord)
			{
				if (yMatchesToLookFor.IsEndOfWord)
				{
					if (Equals(x, y, newI + 1, newJ + 1))
					{
						return true;
					}

					// Both words end here but the remaining text differs, so each side in turn is
					// treated as the prefix of a longer word, e.g. the node after "num", which
					// also leads on to "number".
					if (yMatchesToLookFor.HasMoreWords
						&& CompareSynonym(x, y, newI, newJ, xHasEnded: true, yHasEnded: false, xMatchesToLookFor, yMatchesToLookFor))
					{
						return true;
					}

					if (xMatchesToLookFor.HasMoreWords
						&& CompareSynonym(x, y, newI, newJ, xHasEnded: false, yHasEnded: true, xMatchesToLookFor, yMatchesToLookFor))
					{
						return true;
					}

					return false;
				}

				xHasEnded = true;
			}
			else
			{
				// x's word continues; y is marked ended if its word stops here, so that only x
				// advances next.
				yHasEnded = yMatchesToLookFor.IsEndOfWord;
			}

			return null;
		}

		/// <summary>
		/// Each inner list is one group of interchangeable words; spaces inside entries such as
		/// "phone number" are removed during encoding.
		/// </summary>
		static List<List<string>> CreateSynonyms()
		{
			CultureInfo ic = CultureInfo.InvariantCulture;
			var synonyms = new List<List<string>>
			{
			new List<string> {"qty","quantity"},
			new List<string> {"id","code","identifier"},
			new List<string> {"no","number","num","code"},
			new List<string> {"dept","department"},
			new List<string> {"mail","email","email address"},
			new List<string> {"lat","latitude"},
			new List<string> {"longitude","long"},
			new List<string> {"zip","zipcode","postalcode"},
			new List<string> {"phone","phone no","phone number"},
			new List<string> {"year","yr"},
			new List<string> {"month", "mth"},
			new List<string> {"week","wk"},
			new List<string> {"hour","hr"},
			new List<string> {"minute","min"},
			new List<string> {"second","sec"},
			new List<string> {"millisecond","ms"},
			new List<string> {"quarter","qtr"},
			};

			AddDateAbbreviations(ic, synonyms);
			// Adds day and month names from both the invariant and the current culture, so
			// localized names match as well.
			AddDateAbbreviations(CultureInfo.CurrentCulture, synonyms);
			return synonyms;
		}

		static void AddDateAbbreviations(CultureInfo culture, List<List<string>> synonyms)
		{
			string[] shortWeekDays = culture.DateTimeFormat.AbbreviatedDayNames;
			string[] weekDays = culture.DateTimeFormat.DayNames;
			for (int i = 0; i < weekDays.Length; i++)
			{
				synonyms.Add(new List<string> { weekDays[i], shortWeekDays[i] });
			}

			string[] shortMonthNames = culture.DateTimeFormat.AbbreviatedMonthNames;
			string[] monthNames = culture.DateTimeFormat.MonthNames;
			for (int i = 0; i < monthNames.Length; i++)
			{
				string monthName = monthNames[i];
				// MonthNames has thirteen entries and the last one is empty for twelve-month
				// calendars, so the loop stops there.
				if (string.IsNullOrEmpty(monthName))
				{
					break;
				}

				synonyms.Add(new List<string> { monthName, shortMonthNames[i] });
			}
		}

		/// <summary>
		/// words[d] collects, for one group, the (character, node) pair that each word reaches at
		/// depth d, and afterwards every node at depth d learns every pair at that depth. For "qty"
		/// and "quantity", depth 1 holds (t, qt) and (u, qu), so qt.Synonyms['u'] contains qu and
		/// the other way round.
		/// </summary>
		static CharNode[] EncodeSynonyms()
		{
			List<List<string>> synonyms = CreateSynonyms();

			var mapping = new CharNode[0xFFFF];
			for (int i = 0; i < 0xFFFF; i++)
			{
				mapping[i] = CharNode.NoMatch;
			}

			foreach (List<string> synonym in synonyms)
			{
				var words = new List<List<KeyValuePair<char, CharNode>>>(synonym.Count);
				words.Add(new List<KeyValuePair<char, CharNode>>());

				foreach (string abbreviation in synonym)
				{
					// First remove "ignorable" chars from both from for ignoring white-space etc.
					var sb = new StringBuilder();
					string a = abbreviation.ToLowerInvariant();
					foreach (char c in a)
					{
						UnicodeCategory uc = char.GetUnicodeCategory(c);
						if (!IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)uc])
						{
							sb.Append(c);
						}
					}

					string s = sb.ToString();
					CharNode p = mapping[s[0]];
					if (p == CharNode.NoMatch)
					{
						p = new CharNode(new Dictionary<char, CharNode>(), s.Length == 1, new Dictionary<char, HashSet<CharNode>>());
						mapping[s[0]] = p;
					}
					else
					{
						p = mapping[s[0]];
						// An existing node becomes an end of word when a shorter word ends on it.
						p.IsEndOfWord |= (s.Length == 1);
					}

					words[0].Add(new KeyValuePair<char, CharNode>(s[0], p));

					for (int i = 1; i < s.Length; i++)
					{
						CharNode pi;
						if (!p.TryGetChildren(s[i], out pi))
						{
							pi = new CharNode(new Dictionary<char, CharNode>(), i == s.Length - 1, new Dictionary<char, HashSet<CharNode>>());
							p.Children.Add(s[i], pi);
						}
						else
						{
							pi.IsEndOfWord |= (i == s.Length - 1);
						}

						p = pi;
						// words grows to the length of the longest word in the group.
						if (i >= words.Count)
						{
							words.Add(new List<KeyValuePair<char, CharNode>>());
						}

						words[i].Add(new KeyValuePair<char, CharNode>(s[i], pi));
					}
				}

				foreach (var word in words)
				{
					for (int i = 0; i < word.Count; i++)
					{
						for (int j = 0; j < word.Count; j++)
						{
							HashSet<CharNode> currentSynonyms;
							if (!word[i].Value.Synonyms.TryGetValue(word[j].Key, out currentSynonyms))
							{
								currentSynonyms = new HashSet<CharNode>();
								word[i].Value.Synonyms.Add(word[j].Key, currentSynonyms);
							}

							currentSynonyms.Add(word[j].Value);
						}
					}
				}
			}

			return mapping;
		}
		#endregion

		/// <summary>
		/// The matching is sub-optimal in how memory is used if there is several matching target and input column pairs and the matcher run first.
		/// 
		/// This is because memory is allocated for each input column and for each column that at that time does not have a match.
		/// Preferably, only the next best match should be kept in memory, but the current solution is simpler.
		/// 
		/// This is not as big of a problem if this matcher is run last, since then there is probably not many matches left,
		/// so the increase memory usage will be low.
		/// </summary>
		public override Dictionary<DataColumnSignature, DataColumnSignature> Match(MatcherContext context)
		{
			// Names are lowercased with the thread's current culture and then lose the same
			// ignored Unicode categories that the synonym words lost.
			CultureInfo current = System.Threading.Thread.CurrentThread.CurrentCulture;
			int signaturesLowered = 0;
			HashSet<DataColumnSignature> nonMatchingTarget = context.NonMatchingTarget;
			HashSet<DataColumnSignature> nonMatchingInput = context.NonMatchingInput;

			// Samples come from the still-unmatched target-side columns; names that become empty
			// are dropped, and signaturesLowered counts the ones kept.
			var samples = new string[nonMatchingTarget.Count];
			var sampleSignatures = new DataColumnSignature[nonMatchingTarget.Count];
			foreach (var signature in nonMatchingTarget)
			{
				string sample = signature.Name.ToLower(current);
				var sb = new StringBuilder();
				foreach (char c in sample)
				{
					UnicodeCategory uc = char.GetUnicodeCategory(c);
					if (!IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)uc])
					{
						sb.Append(c);
					}
				}

				sample = sb.ToString();
				if (sample.Length != 0)
				{
					samples[signaturesLowered] = sample;
					sampleSignatures[signaturesLowered] = signature;
					signaturesLowered++;
				}
			}

			// Targets come from the still-unmatched input-side columns; the returned dictionary
			// maps each target-side signature to an input-side signature.
			var targetSignatures = new string[nonMatchingInput.Count];
			var targetSignatureToSignatureOrg = new DataColumnSignature[nonMatchingInput.Count];
			int targetSignaturesLowered = 0;
			foreach (var signature in nonMatchingInput)
			{
				string targetSignature = signature.Name.ToLower(current);

				// First remove "ignorable" chars from both from for ignoring white-space etc.
				var sb = new StringBuilder();
				foreach (char c in targetSignature)
				{
					UnicodeCategory uc = char.GetUnicodeCategory(c);
					if (!IgnoreWhitespaceHyphenUnderscoreMatcher.IgnoredCategories[(int)uc])
					{
						sb.Append(c);
					}
				}

				targetSignature = sb.ToString();
				if (targetSignature.Length != 0)
				{
					targetSignatures[targetSignaturesLowered] = targetSignature;
					targetSignatureToSignatureOrg[targetSignaturesLowered] = signature;
					targetSignaturesLowered++;
				}
			}

			// Marks input-side columns claimed during this call so each is matched at most once;
			// each sample takes the first fitting target in set order.
			var matched = new bool[targetSignatureToSignatureOrg.Length];
			var matches = new Dictionary<DataColumnSignature, DataColumnSignature>();
			for (int i = 0; i < signaturesLowered; i++)
			{
				string sample = samples[i];
				// Checks for cancellation once every 1000 samples.
				if ((i % 1000) == 0)
				{
					ProgressService.CurrentProgress.CheckCancel();
				}

				bool success = false;
				for (int j = 0; j < targetSignaturesLowered; j++)
				{
					if (matched[j])
					{
						continue; // already matched
					}

					string target = targetSignatures[j];
					int sampleIndex = 0;
					int targetIndex = 0;
					while (true)
					{
						CharNode currentChar = AllSynonyms[sample[sampleIndex]];
						HashSet<CharNode> synonyms;
						if (currentChar.Synonyms.TryGetValue(target[targetIndex], out synonyms))
						{
							bool updated = false;
							foreach (var synonym in synonyms)
							{
								// A synonym path that covers both names still needs
								// ContentTypeMatch; if content types match but
								// RelaxedDataTypeMatcher rejects the pair, updated ends work on
								// this target without a match.
								if (CompareSynonym(sample, target, sampleIndex, targetIndex, currentChar.IsEndOfWord, synonym.IsEndOfWord, currentChar, synonym))
								{
									if (ContentTypeMatch(sampleSignatures[i], targetSignatureToSignatureOrg[j]))
									{
										if (context.RelaxedDataTypeMatcher(sampleSignatures[i].DataType, targetSignatureToSignatureOrg[j].DataType))
										{
											matches.Add(sampleSignatures[i], targetSignatureToSignatureOrg[j]);
											success = true;
											break;
										}

										updated = true;
										break;
									}
								}
							}

							if (success || updated)
							{
								break;
							}
						}

						// No synonym matched. Compare characters one by one.
						if (sample[sampleIndex] != target[targetIndex])
						{
							break;
						}

						sampleIndex++;
						targetIndex++;
						// The sample has been used up by plain comparison, so it is a match only
						// if the target is used up too and both type checks pass.
						if (sampleIndex >= sample.Length)
						{
							if (targetIndex == target.Length
								&& context.RelaxedDataTypeMatcher(sampleSignatures[i].DataType, targetSignatureToSignatureOrg[j].DataType))
							{
								if (ContentTypeMatch(sampleSignatures[i], targetSignatureToSignatureOrg[j]))
								{
									matches.Add(sampleSignatures[i], targetSignatureToSignatureOrg[j]);
									success = true;
								}
							}

							break;
						}

						if (targetIndex >= target.Length)
						{
							break;
						}
					}

					if (success)
					{
						matched[j] = true;
						break;// Break inner loop, go to next sample
					}
				}
			}

			return matches;
		}

	}
}
