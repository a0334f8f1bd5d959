/*
 * Turns a search string into runnable commands. FindMatches merges the caller's actions with
 * commands built from pinned data functions, tags, pages, visuals and bookmarks, and yields those
 * the searchable collection matches. It then yields mark-value commands for string values found in
 * the document's tables. FindMatchesInLibrary runs a capped library search over the licensed,
 * supported item types and turns each hit into a command through the supplied producer. All three
 * methods are iterators, so no work happens until the result is enumerated, and the exceptions
 * they catch end the sequence instead of propagating.
 */
namespace Elteno.Dxp.Web.Search {
	using Application;
	using Application.AnalyticItems;
	using Application.SearchCommands;
	using Dxp.Data;
	using Dxp.Data.Access;
	using Dxp.Data.Access.AddData;
	using Dxp.Data.Collections;
	using Dxp.Data.DataFunctions;
	using Dxp.Data.Exceptions;
	using Dxp.Data.Expressions;
	using Dxp.Data.Search;
	using Framework.ApplicationModel;
	using Framework.Library;
	using Internal;
	using Internal.Search;
	using Internal.Utilities.Collections;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	static class CommandSearcher {
		public static IEnumerable<SearchableCommand> FindMatches(string searchText, List<SearchableCommand> mainActions, Document document, BookmarkManager bookmarkManager, bool authorMode, AddDataEngine addDataEngine) {
			if (string.IsNullOrEmpty(searchText)) { yield break; }
			// A lone "*" yields nothing, just like an empty string.
			if ("*".EqualsOrdinal(searchText)) { yield break; }
			// Copies the list so the AddRange calls below do not change the caller's list.
			mainActions = mainActions.ToList();
			PinnedFunctionDefinitions pinnedFunctions = document.Context.GetService<PinnedFunctionDefinitions>();
			mainActions.AddRange(PinnedDataFunctionCommand.GetPinnedDataFunctionCommands(pinnedFunctions, addDataEngine));
			mainActions.AddRange(TagValueCommand.GetAllTagValueCommands(document));
			mainActions.AddRange(PageCommand.GetAllPageCommands(document, authorMode));
			mainActions.AddRange(SetActiveVisualCommand.GetAllSetVisualCommands(document, authorMode));
			mainActions.AddRange(BookmarkCommand.GetBookmarkCommands(bookmarkManager));
			List<SearchableCommand> commands;
			// C# forbids yield return inside a try that has a catch, so matches are collected into
			// a list here and yielded afterwards. An ExpressionException ends the search before
			// any document values are tried.
			try {
				commands = new List<SearchableCommand>(SearchableCollection.FindAll(searchText, mainActions));
			} catch (ExpressionException) {
				yield break;
			}
			if (commands.Count > 0) {
				foreach (SearchableCommand searchableCommand in commands) {
					yield return searchableCommand;
				}
			}
			foreach (var command in FindMatchesInDocument(searchText, document, 200)) {
				yield return command;
			}
		}

		[DoNotUseOutsideAssembly]
		internal static IEnumerable<SearchableCommand> FindMatchesInLibrary(string searchText, InternalLibraryManager libraryManager, Framework.ImmutableCollections.ImmutableSet<InternalLibraryItemType> licensedLibraryItemTypes, Func<LibraryEntry, SearchableCommand> commandProducer, bool allowDxp = true) {
			var searchParams = new SearchParameters { SearchPattern = searchText, MaxResults = 50, Timeout = 15 };
			var supportedTypes = new HashSet<InternalLibraryItemType.KnownType> { InternalLibraryItemType.KnownType.AnalysisExtension, InternalLibraryItemType.KnownType.DataFunctions, InternalLibraryItemType.KnownType.Template, InternalLibraryItemType.KnownType.Visualization, InternalLibraryItemType.KnownType.ColorScheme };
			// Whole analyses are searchable only when allowDxp is true, and only item types that
			// are both licensed and supported are passed to the search.
			if (allowDxp) { supportedTypes.Add(InternalLibraryItemType.KnownType.Analysis); }
			foreach (var itemType in licensedLibraryItemTypes.Where(t => supportedTypes.Contains(t.Type))) { searchParams.ItemTypes.Add(itemType); }
			IList<LibraryEntry> results;

			try {
				results = libraryManager.Search(searchParams, LibraryEntry.Fields.Description);
			} catch (LibraryException) {
				yield break;
			} catch (CanceledException) {
				yield break;
			}
			if (results != null && results.Count > 0) {
				foreach (var entry in results) {
					var command = commandProducer(entry); //Generates a command for the specific library entry.
					// The producer may return null to leave an entry out.
					if (command != null) {
						yield return command;
					}
				}
			}
		}

		/// <summary>
		/// Per table, yields one MarkValueCommand for each matching value (at most maxValueResults
		/// per column). It also yields one MarkMultipleValuesCommand for each column with more than
		/// one match, and one for each table with matches in more than one column. Example: with
		/// maxValueResults 200 and 250 matches in a column, 200 single-value commands are yielded,
		/// but the column command carries all 250 values.
		/// </summary>
		static IEnumerable<SearchableCommand> FindMatchesInDocument(string searchText, Document document, int maxValueResults) {
			// Create collection of searchable strings columns
			var columnMap = new Dictionary<string, List<string>>();
			DataTableCollection tables = document.Data.Tables;
			bool hasMultipleTables = tables.Count > 1;
			foreach (var table in tables) {
				//  Currently we only look at non-external tables.
				if (table.IsExternal) {
					continue;
				}
				var searchableColumns = new List<DataColumn>(table.Columns.Where(dc => dc.DataType == DataType.String && !dc.IsHierarchyColumn));
				try {
					// Only string, non-hierarchy columns are searched; sorting puts those with the
					// fewest distinct values (counted up to 1000) first.
					searchableColumns.Sort((a, b) => {
						var countA = a.DistinctValues.GetUniqueCountWithLimit(1000);
						var countB = b.DistinctValues.GetUniqueCountWithLimit(1000);
						ProgressService.CurrentProgress.CheckCancel();
						return countA - countB;
					});
				} catch (InvalidOperationException) {
					ProgressService.CurrentProgress.CheckCancel();
				}
				if (searchableColumns.Count > 0) {
					// Tables without searchable columns are left out of the map.
					columnMap.Add(table.Name, searchableColumns.Select(c => c.Name).ToList());
				}
			}

			SearchExpression expressionHandle;
			try {
				expressionHandle = ExpressionParser.ParseSearchExpression(searchText);
			} catch (ExpressionException) {
				yield break;
			}

			foreach (var kvp in columnMap) {
				var columnsWithMultipleMatches = new List<DataColumn>();
				var matchingValuesInColumns = new List<List<object>>();
				foreach (var columnName in kvp.Value) {
					ProgressService.CurrentProgress.CheckCancel();
					DataTable table = tables[kvp.Key];
					var dc = table.Columns[columnName];
					var prefix = dc.Name + " ";
					var matchingValues = new List<object>();
					foreach (string value in dc.DistinctValues) {
						ProgressService.CurrentProgress.CheckCancel();
						// Prefixing the column name lets the search expression match on the column
						// name as well as on the value.
						var qualifiedString = prefix + value;
						var isMatch = false;
						// isMatch is set inside the try because yield return is not allowed there.
						try {
							if (expressionHandle.SyntaxTree.Match(qualifiedString, null)) {
								isMatch = true;
							}
						} catch (ExpressionException) {
							// If the expression is invalid, then no point trying to continue.
							yield break;
						}
						if (isMatch) {
							matchingValues.Add(value);
							if (matchingValues.Count <= maxValueResults) {
								// The table name is passed only when the document has more than
								// one table.
								yield return hasMultipleTables ? new MarkValueCommand(dc, value, table.Name) : new MarkValueCommand(dc, value);
							}
						}
					}

					//Handle individual column matches
					if (matchingValues.Count > 0) {
						columnsWithMultipleMatches.Add(dc);
						matchingValuesInColumns.Add(matchingValues);
					}

					if (matchingValues.Count > 1) {
						yield return hasMultipleTables ? new MarkMultipleValuesCommand(dc, matchingValues, table.Name) : new MarkMultipleValuesCommand(dc, matchingValues);
					}
				}

				//Handle matches across columns
				if (columnsWithMultipleMatches.Count > 1) {
					yield return hasMultipleTables ? new MarkMultipleValuesCommand(columnsWithMultipleMatches, matchingValuesInColumns, kvp.Key) : new MarkMultipleValuesCommand(columnsWithMultipleMatches, matchingValuesInColumns);
				}
			}
		}
	}
}
