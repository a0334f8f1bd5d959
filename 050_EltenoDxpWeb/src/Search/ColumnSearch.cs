/*
 * Works out which columns of a data table a free-text phrase refers to. FindColumns cleans and
 * lowercases both the column names and the phrase. It then walks the phrase's words with the
 * SearchExpression cursor, growing a run of consecutive words while it still matches a column name
 * and accepting the shortest matching name once it stops. A word that fits no name is looked up
 * among the distinct values of string columns instead. Accepted columns go into a shared set and
 * leave the candidate name list, so each is reported at most once.
 */
namespace Elteno.Dxp.Web.Search {
	using Elteno.Dxp.Shared;
	using Dxp.Data;
	using Dxp.Data.Exceptions;
	using Framework.ApplicationModel;
	using Internal;
	using Internal.Search;
	using Internal.Utilities.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text.RegularExpressions;

	[DoNotUseOutsideAssembly]
	static class ColumnSearch {
		static readonly Regex charactersAsSpace = new Regex(@"[\%_\(\)\.\,\[\]\{\}]");
		static readonly Set<string> keywords = new Set<string>() { "for", "per", "over", "and", "of", "in", "by" };
		static readonly Regex multipleSpace = new Regex(@"\s+");
		static readonly Regex removedCharacters = new Regex(@"[\`\´\'\^]");
		
		[DoNotUseOutsideAssembly]
		internal static List<DataColumn> FindColumns(DataTable table, string expression, bool matchColumnValues = false) {
			var searchValues = new List<System.Tuple<string, DataColumn>>();
			var matchedColumns = new Set<DataColumn>();

			foreach (var col in table.Columns) {
				var columnName = CleanString(col.Name.ToLower(CultureInfo.CurrentCulture));
				// Padding with spaces makes matching whole-word: " sales region " contains "
				// region " but " salesregion " does not.
				searchValues.Add(new System.Tuple<string, DataColumn>(" " + columnName + " ", col));
				ProgressService.CurrentProgress.CheckCancel();
			}

			var searchExpression = new SearchExpression(CleanString(expression.ToLower(CultureInfo.CurrentCulture)).Split(' ').ToArray());

			while (searchExpression.Value != null) {
				ProgressService.CurrentProgress.CheckCancel();
				if (keywords.Contains(searchExpression.Value)) {
					searchExpression = searchExpression.Next();
					continue;
				}

				var columns = FindMatches(searchExpression.Value, ref searchValues, ref matchedColumns);
				if (columns.Count == 0) {
					//If no column name matches - match values instead.
					var result = FindMatchInTableValues(searchExpression, table);
					if (result.Item1 != null) {
						ReplaceMatchedColumn(result.Item1, ref searchValues, ref matchedColumns);
					}
					// Item2 is the longest run of words the value match used, so Next resumes
					// after all of them rather than after the first.
					searchExpression = result.Item2.Next();
					continue;
				}

				//If the column name matches but the grown expression does not, accept the current match.
				var grownExpression = searchExpression.Grow();
				if (grownExpression.Value != null) {
					var grownColumns = FindMatches(grownExpression.Value, ref searchValues, ref matchedColumns);
					if (grownColumns.Count == 0) {
						// FindMatches sorts by name length, so First is the shortest matching
						// column name.
						ReplaceMatchedColumn(columns.First(), ref searchValues, ref matchedColumns);
						searchExpression = searchExpression.Next();
						continue;
					}
				}

				// If there is nothing left to grow with, accept the current match. Otherwise continue with the grown expression.
				if (grownExpression.Value == null && columns.Count > 0) {
					ReplaceMatchedColumn(columns.First(), ref searchValues, ref matchedColumns);
				}

				searchExpression = searchExpression.Grow();
			}
			return matchedColumns.ToList();
		}

		private static string CleanString(string text) {
			text = charactersAsSpace.Replace(text, " ");
			text = removedCharacters.Replace(text, string.Empty);
			text = multipleSpace.Replace(text, " ");
			return text;
		}

		/// <summary>
		/// Tries string, non-hierarchy columns in order of fewest distinct values (counted up to
		/// 1000) and returns the first one holding a value that contains the current word as whole
		/// words. That column is paired with the longest following run that still matches;
		/// otherwise the result is a null column and the unchanged expression. Example: for the
		/// words west, coast, sales and a Region value "West Coast", it returns Region with the run
		/// "west coast".
		/// </summary>
		private static System.Tuple<DataColumn, SearchExpression> FindMatchInTableValues(SearchExpression expression, DataTable table) {
			var trimmedExpression = " " + expression.Value.Trim() + " ";

			var searchableColumns = new List<DataColumn>();
			foreach (var c in table.Columns) {
				ProgressService.CurrentProgress.CheckCancel();
				if (c.DataType == DataType.String && !c.IsHierarchyColumn) {
					searchableColumns.Add(c);
				}
			}
			try {
				searchableColumns.Sort((a, b) => {
					var countA = a.DistinctValues.GetUniqueCountWithLimit(1000);
					var countB = b.DistinctValues.GetUniqueCountWithLimit(1000);
					ProgressService.CurrentProgress.CheckCancel();
					return countA - countB;
				});
			} catch (System.InvalidOperationException) {
				ProgressService.CurrentProgress.CheckCancel();
			}

			foreach (var column in searchableColumns) {
				IList<string> matchingValues = new List<string>();
				try {
					foreach (string value in column.DistinctValues) {
						ProgressService.CurrentProgress.CheckCancel();
						if (civ(value)) {
							matchingValues.Add(value);
						}
					}
				} catch (ExpressionException) {
					return new System.Tuple<DataColumn, SearchExpression>(null, expression);
				}
				if (matchingValues.Count > 0) {
					while (matchingValues.Count > 0 && expression.Grow().Value != null) {
						trimmedExpression = " " + expression.Grow().Value.Trim() + " ";
						matchingValues = matchingValues.Where(s => civ(s)).ToList();
						if (matchingValues.Count > 0) {
							expression = expression.Grow();
						}
					}
					return new System.Tuple<DataColumn, SearchExpression>(column, expression);
				}

				// Reads the current trimmedExpression, which the growing loop above reassigns; a
				// one-character word only counts against a one-character value.
				bool civ(string value) {
					return (" " + value.ToLower(CultureInfo.CurrentCulture) + " ").ContainsOrdinal(trimmedExpression)
						&& (expression.Value.Length > 1 || expression.Value.Length == value.Length);
				}
			}
			return new System.Tuple<DataColumn, SearchExpression>(null, expression);
		}

		/// <summary>
		/// Immutable cursor: expression holds the words already joined into the run, and
		/// currentIndex is the word being added. With the words a, b, c the starting Value is "a",
		/// Grow gives "a b", Next from there gives "c", and past the last word Value is null.
		/// </summary>
		private class SearchExpression {
			readonly string expression;
			readonly int currentIndex;
			readonly string[] words;

			public SearchExpression(string[] words) : this(string.Empty, words, 0) { }
			private SearchExpression(string expression, string[] words, int currentIndex) {
				this.expression = expression;
				this.words = words;
				this.currentIndex = currentIndex;
			}

			internal string Value {
				get {
					if (currentIndex >= words.Length) {
						return null;
					}
					if (string.IsNullOrEmpty(expression)) {
						return words[currentIndex];
					}
					return expression + " " + words[currentIndex];
				}
			}
			internal SearchExpression Next() {
				return new SearchExpression(string.Empty, words, currentIndex + 1);
			}
			internal SearchExpression Grow() {
				return new SearchExpression(Value, words, currentIndex + 1);
			}
		}

		/// <summary>
		/// A one-character expr only matches a column whose name is one character long, so "a" does
		/// not hit a name such as "type a".
		/// </summary>
		private static List<DataColumn> FindMatches(string expr, ref List<System.Tuple<string, DataColumn>> searchValues, ref Set<DataColumn> matchedColumns) {
			var trimmedExpression = " " + expr.Trim() + " ";
			var cols = new List<DataColumn>();

			foreach (var item in searchValues) {
				if (item.Item1.ContainsOrdinal(trimmedExpression)) {
					//Make sure we don't match single-characters inside words
					if (expr.Length > 1 || expr.Length == item.Item2.Name.Length) {
						cols.Add(item.Item2);
					}
				}
			}
			if (cols.Count > 0) {
				return cols.OrderBy(dc => dc.Name.Length).ToList();
			}
			return cols;
		}

		/// <summary>
		/// searchValues is replaced by a filtered copy, hence ref; once accepted, a column cannot
		/// be matched by name again.
		/// </summary>
		private static void ReplaceMatchedColumn(DataColumn c, ref List<System.Tuple<string, DataColumn>> searchValues, ref Set<DataColumn> matchedColumns) {
			matchedColumns.Add(c);
			searchValues = searchValues.Where(tuple => !c.Equals(tuple.Item2)).ToList();
		}
	}
}
