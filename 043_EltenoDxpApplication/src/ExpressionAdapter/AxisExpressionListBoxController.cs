/*
 * Builds, ranks and filters the choices offered when picking an axis expression: columns, fixed
 * expressions such as row count or selections, aggregations and expression snippets for one
 * column, and recently used expressions. Invalidate must run first. It records the data table and
 * the currently selected expression, decides which kinds of items suit the axis, and fills the
 * list of fixed items. RefreshColumnList then scores every candidate against SearchPattern with
 * RankingSearcher, groups the hits into sections ordered by their best score, and stores the flat
 * result that GetSelectedIndex and TryGetItemAtIndex read. Each ListItem builds its expression
 * lazily, and Matches decides whether an existing expression corresponds to that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Methods.BinningMethods;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
	/// <summary>
	/// Keeps two pieces of state between calls: the fixed items and flags set by Invalidate, and
	/// the visible list built by RefreshColumnList. Index-based queries only make sense after both
	/// have run, in that order, for the same table.
	/// </summary>
	internal sealed class AxisExpressionListBoxController
	{
		#region Nested class: Match

		/// <summary>
		/// Pairs a candidate with its search score. CompareTo is inverted, so sorting puts the
		/// highest rank first.
		/// </summary>
		private class Match<T> : IComparable<Match<T>>
		{
			private readonly T item;
			private readonly double rank;

			public Match(T item, double rank)
			{
				this.item = item;
				this.rank = rank;
			}

			public T Item
			{
				get { return item; }
			}

			public double Rank
			{
				get { return rank; }
			}

			/// <summary>
			/// Returns -1 when this rank is larger, which orders matches in descending rank. For
			/// ranks 14 and 6, the match ranked 14 comes first.
			/// </summary>
			public int CompareTo(Match<T> other)
			{
				if (rank > other.rank)
				{
					return -1;
				}
				if (rank < other.rank)
				{
					return 1;
				}
				return 0;
			}
		}

		#endregion Match

		#region Nested class: RankingSearcher

		/// <summary>
		/// Scores text against a search pattern. Spaces separate terms and asterisks split a term
		/// into fragments that must appear in order, so "sal*es" is one term with the fragments
		/// "sal" and "es".
		/// </summary>
		private class RankingSearcher
		{
			#region State

			/// <summary>
			/// True when the pattern is empty or holds only spaces and asterisks. In that case
			/// terms stays null and every item scores 1.
			/// </summary>
			private readonly bool matchAll;
			/// <summary>
			/// One array of non-blank fragments per space-separated term. A term made only of
			/// asterisks gives an empty array.
			/// </summary>
			private readonly string[][] terms;

			#endregion State

			#region Construction

			public RankingSearcher(string searchPattern)
			{
				// Asterisks are turned into spaces before the blank check, so "*" or " ** "
				// selects every item instead of producing terms with no fragments.
				if (string.IsNullOrWhiteSpace(searchPattern.Replace('*', ' ')))
				{
					this.matchAll = true;
				}
				else
				{
					var expandedTerms = searchPattern.Split(' ').Where(t => !string.IsNullOrWhiteSpace(t));
					this.terms = (from t in expandedTerms
								  select t.Split('*').Where(f => !string.IsNullOrWhiteSpace(f)).ToArray()).ToArray();
				}
			}

			#endregion Construction

			#region Properties

			public bool MatchAll
			{
				get { return this.matchAll; }
			}

			#endregion Properties

			#region Methods

			/// <summary>
			/// Lazily scores each item on its extra search words joined to its display name. Only
			/// items whose score reaches the threshold are yielded, in input order. With the
			/// default threshold of 1, an item needs at least one matching term, because each hit
			/// adds at least 1.
			/// </summary>
			public IEnumerable<Match<ListItem>> Search(IEnumerable<ListItem> items, double rankingThreshold = 1.0)
			{
				foreach (ListItem listItem in items)
				{
					// The extra words come first, so an item with no extra words is scored on " "
					// plus its name. The leading space makes a match at the start of the name
					// count as a word start.
					double itemRank = this.Rank(listItem.AdditionalSearchWords + " " + listItem.GetDisplayName());
					if (itemRank >= rankingThreshold)
					{
						yield return new Match<ListItem>(listItem, itemRank);
					}
				}
			}

			/// <summary>
			/// Adds up a score over all terms. A term that is missing adds nothing. A
			/// single-fragment term found at a word start and ending at a word end adds 2 + 2 ×
			/// length. Any other hit adds 1 + the total fragment length.
			/// </summary>
			private double Rank(string item)
			{
				if (this.MatchAll)
				{
					return 1.0;
				}

				double itemRank = 0;
				foreach (string[] term in this.terms)
				{
					// index is reset for each term, so terms can match anywhere and in any order,
					// independent of one another.
					int index = 0;
					int totalLength = 0;
					bool isExactMatch = false;
					if (term.Length == 1)
					{
						string termItem = term[0];
						totalLength = termItem.Length;

						// Only the first occurrence is checked for word boundaries. If that one
						// lies inside a word, the term still counts as a plain hit even when a
						// later occurrence would be whole-word.
						index = item.IndexOf(termItem, index, StringComparison.OrdinalIgnoreCase);

						// Worked example: the term "sum" against " Sum Sales" is found at 1 after
						// a space, and the character at 4 is a space. That is an exact match worth
						// 2 + 3 × 2 = 8.
						if (index == 0 || (index > 0 && char.IsWhiteSpace(item[index - 1])))
						{
							int endIndex = index + termItem.Length;
							isExactMatch = endIndex >= item.Length || char.IsWhiteSpace(item[endIndex]);
						}
					}
					else
					{
						// Each fragment is searched from the position where the previous one
						// started, not where it ended. For "sal*es" on " Sum Sales", "sal" is
						// found at 5 and "es" at 8, giving a total length of 5 and a score of 1 +
						// 5 = 6.
						foreach (string termItem in term)
						{
							index = item.IndexOf(termItem, index, StringComparison.OrdinalIgnoreCase);
							// A missing fragment leaves index at -1, so the whole term adds
							// nothing even if earlier fragments were found.
							if (index == -1)
							{
								break;
							}
							totalLength += termItem.Length;
						}
					}
					// An empty fragment array skips both branches and keeps index 0, so such a
					// term adds 1 to every item.
					if (index != -1)
					{
						itemRank += isExactMatch ? (2 + (totalLength * 2)) : (1 + totalLength);
					}
				}
				return itemRank;
			}

			#endregion Methods
		}

		#endregion RankingSearcher

		#region Nested class: ListItem

		/// <summary>
		/// Base for every row in the list. Subclasses supply a display name and an expression.
		/// Search, selection lookup and context menus all work through the virtual members here.
		/// </summary>
		public abstract class ListItem
		{
			public virtual string SnippetTypeId
			{
				get { return null; }
			}

			/// <summary>
			/// Both values are computed on first access and then cached. GetExpression and
			/// CreatePatternMatcher therefore run at most once per item, and subclasses must have
			/// their fields set before either property is read.
			/// </summary>
			private readonly Lazy<AxisExpressionParsed> lazyExpression;
			private readonly Lazy<ExpressionPatternMatcher> lazyPatternMatcher;

			protected ListItem()
			{
				this.lazyExpression = new Lazy<AxisExpressionParsed>(this.GetExpression);
				this.lazyPatternMatcher = new Lazy<ExpressionPatternMatcher>(this.CreatePatternMatcher);
			}

			#region Properties

			/// <summary>
			/// Gets extra strings to use when searching.
			/// </summary>
			public virtual string AdditionalSearchWords
			{
				get { return string.Empty; }
			}

			/// <summary>
			/// Gets a value indicating whether to draw an arrow on the right side of the item to indicate
			/// that the item shows a context menu when clicked.
			/// </summary>
			public virtual bool DrawRightArrow
			{
				get { return false; }
			}

			public AxisExpressionParsed Expression
			{
				get { return this.lazyExpression.Value; }
			}

			public virtual bool IsSectionHeader
			{
				get { return false; }
			}

			#endregion Properties

			protected ExpressionPatternMatcher PatternMatcher
			{
				get { return this.lazyPatternMatcher.Value; }
			}

			#region Methods

			/// <summary>
			/// Items with a submenu override this to offer alternative expressions. The argument is
			/// the expression currently chosen, used to mark the matching entry.
			/// </summary>
			public virtual IEnumerable<ContextMenuItem> GetContextMenuItems(AxisExpressionParsed expression)
			{
				yield break;
			}

			public abstract string GetDisplayName();

			public virtual string GetToolTipText()
			{
				return this.GetDisplayName();
			}

			/// <summary>
			/// Returns false for a null expression or an item without an expression, such as a
			/// section header. Otherwise it tries a structural pattern match first and only falls
			/// back to the subclass's MatchesCore when that fails.
			/// </summary>
			public bool Matches(AxisExpressionParsed other)
			{
				if (other == null || this.PatternMatcher == null)
				{
					return false;
				}

				// An alias would otherwise make the syntax tree differ from the item's own
				// expression, so it is removed before matching.
				if (other.HasDisplayName)
				{
					other = other.WithoutAlias();
				}

				ExpressionPatternMatch match;
				if (this.PatternMatcher.TryMatch(other.SyntaxTree, out match) == true)
				{
					return true;
				}
				return this.MatchesCore(other);
			}

			protected virtual bool MatchesCore(AxisExpressionParsed other)
			{
				return false;
			}

			protected abstract AxisExpressionParsed GetExpression();

			#endregion Methods

			/// <summary>
			/// Runs lazily through lazyPatternMatcher. Reading Expression here triggers
			/// GetExpression if it has not already run.
			/// </summary>
			private ExpressionPatternMatcher CreatePatternMatcher()
			{
				if (this.Expression == null)
				{
					return null;
				}

				return ExpressionPatternMatcher.Create(this.Expression.SyntaxTree);
			}
		}

		#endregion ListItem

		#region Nested class: ContextMenuItem

		/// <summary>
		/// One entry of an item's submenu. A separator entry has no display name and no expression.
		/// </summary>
		public sealed class ContextMenuItem
		{
			public ContextMenuItem(string displayName)
			{
				this.DisplayName = displayName;
			}

			public bool Checked { get; set; }

			public string DisplayName { get; set; }

			public AxisExpressionParsed Expression { get; set; }

			public bool IsSeparator { get; private set; }

			public static ContextMenuItem CreateSeparator()
			{
				return new ContextMenuItem(null) { IsSeparator = true };
			}
		}

		#endregion ContextMenuItem

		#region Nested class: ItemSection

		/// <summary>
		/// A titled group of ranked matches. Its rank is that of its best item, which lets whole
		/// sections be ordered against one another.
		/// </summary>
		private class ItemSection : IComparable<ItemSection>
		{
			#region State

			private readonly List<Match<ListItem>> items;
			private readonly string name;
			private readonly double rank;

			#endregion State

			#region Construction

			public ItemSection(string name, IEnumerable<Match<ListItem>> items)
			{
				this.name = name;
				this.items = items.ToList();
				// Sorting by descending rank makes items[0] the best match, which the rank below
				// and RefreshColumnList both depend on.
				Internal.Utilities.Sorter.MergeSort(this.items);

				// An empty section gets -1. Search only yields ranks of at least the threshold, so
				// a negative rank marks a section that RefreshColumnList drops.
				this.rank = this.items.Count > 0 ? this.items[0].Rank : -1.0;
			}

			#endregion Construction

			#region Properties

			public List<Match<ListItem>> Items
			{
				get { return this.items; }
			}

			public double Rank
			{
				get { return this.rank; }
			}

			#endregion Properties

			#region Methods

			/// <summary>
			/// An empty or null name gives no header row. Otherwise the header is a SectionItem,
			/// which never matches an expression.
			/// </summary>
			public ListItem GetHeaderItem()
			{
				return string.IsNullOrEmpty(this.name) ? null : new SectionItem(this.name);
			}

			/// <summary>
			/// Same inverted ordering as Match: sections with higher ranks sort first.
			/// </summary>
			public int CompareTo(ItemSection other)
			{
				if (this.rank > other.rank)
				{
					return -1;
				}
				if (this.rank < other.rank)
				{
					return 1;
				}
				return 0;
			}

			#endregion Methods
		}

		#endregion ItemSection

		#region Nested class: HierarchyMenu

		/// <summary>
		/// Row for a hierarchy column. It selects the top level of the pruned hierarchy.
		/// </summary>
		private class HierarchyItem : ListItem
		{
			#region State

			private readonly QualifiedName qualifiedName;

			#endregion State

			#region Construction

			public HierarchyItem(QualifiedName qualifiedName)
			{
				this.qualifiedName = qualifiedName;
			}

			#endregion Construction

			public override string GetDisplayName()
			{
				return this.qualifiedName.Name;
			}

			protected override AxisExpressionParsed GetExpression()
			{
				// Only the hierarchy's name goes into the expression, at level 0. The table part
				// of the qualified name is checked separately in MatchesCore.
				return PlotExpressionParsed.PrunedHierarchyLevelCategorical(this.qualifiedName.Name, 0, null).AxisExpressions[0];
			}

			/// <summary>
			/// A simple pruned hierarchy level on any level counts as this hierarchy when its first
			/// hierarchy name equals the full qualified name, table included. Anything else falls
			/// back to the base, which returns false.
			/// </summary>
			protected override bool MatchesCore(AxisExpressionParsed other)
			{
				if (other.IsSimplePrunedHierarchyLevel)
				{
					QualifiedName otherName = other.DataTableHierarchyNames.FirstOrDefault();
					if (otherName == null)
					{
						return false;
					}

					return this.qualifiedName.Equals(otherName);
				}
				else
				{
					return base.MatchesCore(other);
				}
			}
		}

		#endregion HierarchyItem

		#region Nested class: AggregationMenu

		/// <summary>
		/// Row for one aggregation method applied to a column. The expression comes already built
		/// and qualified from GetAggregationListItems.
		/// </summary>
		private class AggregationListItem : ListItem
		{
			#region State

			private readonly AxisExpressionParsed expression;
			private readonly IPublicMethod method;

			#endregion State

			#region Construction

			public AggregationListItem(IPublicMethod method, AxisExpressionParsed expression)
			{
				this.method = method;
				this.expression = expression;
			}

			#endregion Construction

			#region Properties

			public override string AdditionalSearchWords
			{
				// Adds the method's internal name and its display name, with null turned into an
				// empty string, so searching for either finds the row.
				get { return string.Join(" ", new string[] { this.method.Name, this.method.DisplayName ?? string.Empty }); }
			}

			#endregion Properties

			public override string GetDisplayName()
			{
				return this.method.GetDisplayName();
			}

			protected override AxisExpressionParsed GetExpression()
			{
				return this.expression;
			}
		}

		#endregion AggregationMenu

		#region Nested class: FixedExpressionItem

		/// <summary>
		/// Row with a prebuilt expression, such as row count, row number, selections, column names,
		/// a then-reference or an extra expression from the adapter. An explicit display name takes
		/// precedence over one derived from the expression.
		/// </summary>
		private sealed class FixedExpressionItem : ListItem
		{
			#region State

			private readonly IDataTable dataTable;
			private readonly string displayName;
			private readonly AxisExpressionParsed expression;
			private readonly IDictionary<string, string> axisNameMap;

			#endregion State

			#region Construction

			public FixedExpressionItem(IDataTable dataTable, AxisExpressionParsed expression, string displayName = null, IDictionary<string, string> axisNameMap = null)
			{
				this.dataTable = dataTable;
				this.expression = expression;
				this.displayName = displayName;
				this.axisNameMap = axisNameMap;
			}

			#endregion Construction

			public override string GetDisplayName()
			{
				return this.displayName ?? this.expression.GetDisplayName(this.dataTable, false, false, axisNameMap: this.axisNameMap);
			}

			protected override AxisExpressionParsed GetExpression()
			{
				return this.expression;
			}

			/// <summary>
			/// Lets the row count item also select an existing Count method that references no
			/// columns, compared case-insensitively, even when post-aggregating expressions follow
			/// it. All other cases fall back to the base, which returns false.
			/// </summary>
			protected override bool MatchesCore(AxisExpressionParsed other)
			{
				string otherMethodName;
				bool isStillAggregation;
				if (Expression != null && this.Expression.IsRowCount && other.ColumnNamesQualified.Count == 0 &&
					other.TryGetSimpleMethodEvenIfPostAggregatingExpressionsExist(out otherMethodName, out isStillAggregation) &&
					otherMethodName.Equals("Count", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				return base.MatchesCore(other);
			}
		}

		#endregion FixedExpressionItem

		#region Nested class: ColumnItem

		/// <summary>
		/// Row for a plain column, selecting it as a continuous column.
		/// </summary>
		public class ColumnItem : ListItem
		{
			#region State

			private readonly string alias;
			private readonly QualifiedName qualifiedName;

			#endregion State

			#region Construction

			/// <summary>
			/// The qualified name is required because the display name, the expression and matching
			/// all read it. A null or empty alias means no alias.
			/// </summary>
			public ColumnItem(QualifiedName qualifiedName, string alias)
			{
				Robustness.ValidateArgumentNotNull("qualifiedName", qualifiedName);
				this.qualifiedName = qualifiedName;
				this.alias = alias;
			}

			#endregion Construction

			#region Properties

			public QualifiedName QualifiedName
			{
				get { return this.qualifiedName; }
			}

			#endregion Properties

			public override string GetDisplayName()
			{
				return this.qualifiedName.Name;
			}

			/// <summary>
			/// Reuses the alias of the expression already selected, as passed by CreateItem, so
			/// picking another column keeps the axis title.
			/// </summary>
			protected override AxisExpressionParsed GetExpression()
			{
				if (string.IsNullOrEmpty(this.alias))
				{
					return PlotExpressionParsed.ColumnContinuous(this.qualifiedName).AxisExpressions[0];
				}
				return PlotExpressionParsed.ColumnContinuous(this.qualifiedName, this.alias).AxisExpressions[0];
			}

			/// <summary>
			/// Maps an expression back to the single column it is built on. Post-aggregations are
			/// removed first, so an aggregation over exactly one column selects that column's row.
			/// Expressions with a post-aggregate part but no initial expression, or with zero or
			/// several columns, do not match.
			/// </summary>
			protected override bool MatchesCore(AxisExpressionParsed other)
			{
				if (other.HasPostAggregateExpressionWithoutInitialExpression)
				{
					return false;
				}

				IImmutableSet<QualifiedName> otherColumns = other.WithoutPostAggregations().ColumnNamesQualified;
				if (otherColumns.Count != 1)
				{
					return false;
				}

				QualifiedName otherName = otherColumns.First();
				// An unqualified name is compared only by column name, case-sensitively. A
				// qualified one must also match the table.
				if (!otherName.HasTableName)
				{
					return this.qualifiedName.Name.Equals(otherName.Name, StringComparison.Ordinal);
				}
				return this.qualifiedName.Equals(otherName);
			}
		}

		#endregion ColumnItem

		#region Nested class: TimeHierarchy

		/// <summary>
		/// Row for a date, time or datetime column on a categorical axis. It shows an arrow and
		/// selects the plain continuous column.
		/// </summary>
		private class TimeHierarchyItem : ListItem
		{
			#region State

			private readonly IDataColumn column;
			private readonly DataTable dataTable;

			#endregion State

			#region Construction

			public TimeHierarchyItem(DataTable dataTable, IDataColumn column)
			{
				this.dataTable = dataTable;
				this.column = column;
			}

			#endregion Construction

			#region Properties

			public override bool DrawRightArrow
			{
				get { return true; }
			}

			#endregion Properties

			/// <summary>
			/// Built on each access from the column's name and the table's name, so dataTable must
			/// not be null when it is read.
			/// </summary>
			private QualifiedName QualifiedName
			{
				get { return new QualifiedName(this.column.Properties.Name, this.dataTable.Name); }
			}

			public override string GetDisplayName()
			{
				// The display name comes from the expression without table context. An item
				// without an expression shows an empty string.
				return this.Expression != null ? this.Expression.GetDisplayName(null, false, false, axisNameMap: null) : string.Empty;
			}

			protected override AxisExpressionParsed GetExpression()
			{
				return AxisExpressionParsed.ColumnContinuous(this.QualifiedName);
			}

			/// <summary>
			/// Matches any expression whose first column has the same qualified name, whatever
			/// transformation is applied to it.
			/// </summary>
			protected override bool MatchesCore(AxisExpressionParsed other)
			{
				if (this.Expression != null)
				{
					QualifiedName expressionName = this.Expression.FirstColumnNameQualified;
					return expressionName != null && expressionName.Equals(other.FirstColumnNameQualified);
				}
				return base.MatchesCore(other);
			}

			private static String GetDisplayName(IEnumerable<TimeHierarchyLevel> levels)
			{
				var name = new StringBuilder();
				string separator = string.Empty;
				foreach (TimeHierarchyLevel level in levels)
				{
					name.Append(separator);
					separator = " » ";
					name.Append(TimeHierarchy.GetDisplayName(level));
				}
				return name.ToString();
			}

			private static IEnumerable<TimeHierarchyLevel> GetPossibleLevels(DataType dataType)
			{
				if (dataType == DataType.Date || dataType == DataType.DateTime)
				{
					yield return TimeHierarchyLevel.Year;
					yield return TimeHierarchyLevel.Quarter;
					yield return TimeHierarchyLevel.Month;
					yield return TimeHierarchyLevel.Week;
					yield return TimeHierarchyLevel.DayOfYear;
					yield return TimeHierarchyLevel.DayOfMonth;
					yield return TimeHierarchyLevel.DayOfWeek;
				}

				if (dataType == DataType.Time || dataType == DataType.DateTime)
				{
					yield return TimeHierarchyLevel.Hour;
					yield return TimeHierarchyLevel.Minute;
					yield return TimeHierarchyLevel.Second;
					yield return TimeHierarchyLevel.Millisecond;
				}
			}

			private ContextMenuItem CreateMenuItem(IList<TimeHierarchyLevel> levels)
			{
				bool useInstanceMethods = false;
				if (this.dataTable != null)
				{
					if (levels.Any(lvl => !this.dataTable.Capabilites.SupportsTimeHierarchyLevel(lvl)))
					{
						return null;
					}
					useInstanceMethods = this.dataTable.Capabilites.MethodRegistry.HasMethod("BinByDateTime");
				}

				if (levels.Count > 1 && !useInstanceMethods)
				{
					return null;
				}

				var menuItem = new ContextMenuItem(GetDisplayName(levels));
				if (useInstanceMethods)
				{
					PlotExpressionParsed plotExpr = PlotExpressionParsed.BinByDateTimeCategorical(
						ColumnExpressionParsed.Column(this.QualifiedName),
						TimeHierarchyLevelsExpression.Create(levels), levels.Count - 1, false, false, 0, null);
					menuItem.Expression = plotExpr.AxisExpressions[0];
				}
				else if (levels.Count == 1)
				{
					PlotExpressionParsed plotExpr = PlotExpressionParsed.TimeLevelCategorical(this.QualifiedName, levels[0]);
					menuItem.Expression = plotExpr.AxisExpressions[0];
				}
				else
				{
					menuItem.Expression = this.Expression;
				}

				return menuItem;
			}

			private IList<TimeHierarchyLevel> GetSelectedLevels(AxisExpressionParsed expression)
			{
				if (expression == null)
				{
					return null;
				}

				string columnName = this.column.Properties.Name;
				QualifiedName expressionName = expression.FirstColumnNameQualified;
				if (expressionName == null)
				{
					return null;
				}

				bool nameMatches = columnName.Equals(expressionName.Name, StringComparison.OrdinalIgnoreCase);
				if (nameMatches && expressionName.HasTableName)
				{
					nameMatches = this.dataTable.Name.Equals(expressionName.TableName, StringComparison.OrdinalIgnoreCase);
				}

				TimeHierarchyLevel singleLevel;
				if (expression.TryGetSimpleTimeHierarchyLevel(out singleLevel) && nameMatches)
				{
					return new[] { singleLevel };
				}

				if (expression.IsSimple && nameMatches)
				{
					return new TimeHierarchyLevel[0];
				}

				if (expression.IsBinByDateTime &&
					expression.BinByDateTimeParameters != null &&
					expression.BinByDateTimeParameters.Levels.IsValid &&
					expression.BinByDateTimeParameters.IsSimple &&
					expression.BinByDateTimeParameters.ColumnExpression.FirstColumnNameQualified.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase))
				{
					return expression.BinByDateTimeParameters.Levels.Levels;
				}

				return null;
			}
		}

		#endregion TimeHierarchy

		#region Nested class: TimeSpanHierarchy

		/// <summary>
		/// Row for a TimeSpan column on a categorical axis, used only for tables that are not
		/// external. It otherwise behaves like the time item, with the same arrow, expression and
		/// matching by first column.
		/// </summary>
		private class TimeSpanHierarchyItem : ListItem
		{
			#region State

			private readonly IDataColumn column;
			private readonly DataTable dataTable;

			#endregion State

			#region Construction

			public TimeSpanHierarchyItem(DataTable dataTable, IDataColumn column)
			{
				this.dataTable = dataTable;
				this.column = column;
			}

			#endregion Construction

			#region Properties

			public override bool DrawRightArrow
			{
				get { return true; }
			}

			private QualifiedName QualifiedName
			{
				get { return new QualifiedName(this.column.Properties.Name, this.dataTable.Name); }
			}

			#endregion Properties

			public override string GetDisplayName()
			{
				return this.Expression != null ? this.Expression.GetDisplayName(null, false, false, axisNameMap: null) : string.Empty;
			}

			protected override AxisExpressionParsed GetExpression()
			{
				return AxisExpressionParsed.ColumnContinuous(this.QualifiedName);
			}

			/// <summary>
			/// Matching depends only on the first column's qualified name, so any binning of the
			/// same column selects this row.
			/// </summary>
			protected override bool MatchesCore(AxisExpressionParsed other)
			{
				if (this.Expression != null)
				{
					QualifiedName expressionName = this.Expression.FirstColumnNameQualified;
					return expressionName != null && expressionName.Equals(other.FirstColumnNameQualified);
				}
				return base.MatchesCore(other);
			}

			private static String GetDisplayName(IEnumerable<TimeSpanHierarchyLevel> levels)
			{
				var name = new StringBuilder();
				string separator = string.Empty;
				foreach (TimeSpanHierarchyLevel level in levels)
				{
					name.Append(separator);
					separator = " » ";
					name.Append(BinByTimeSpanMethod.GetDisplayName(level));
				}
				return name.ToString();
			}

			private static IEnumerable<TimeSpanHierarchyLevel> GetPossibleLevels()
			{
				yield return TimeSpanHierarchyLevel.Days;
				yield return TimeSpanHierarchyLevel.Hours;
				yield return TimeSpanHierarchyLevel.Minutes;
				yield return TimeSpanHierarchyLevel.Seconds;
				yield return TimeSpanHierarchyLevel.Milliseconds;
			}

			private ContextMenuItem CreateMenuItem(IList<TimeSpanHierarchyLevel> levels)
			{
				var levelList = new List<TimeSpanHierarchyLevel>(levels);
				bool useInstanceMethods = false;
				if (this.dataTable != null)
				{
					if (this.dataTable.IsExternal)
					{
						return null;
					}
					useInstanceMethods = this.dataTable.Capabilites.MethodRegistry.HasMethod("BinByTimeSpan");
				}

				var menuItem = new ContextMenuItem(GetDisplayName(levels));
				if (useInstanceMethods)
				{
					PlotExpressionParsed plotExpr = PlotExpressionParsed.BinByTimeSpanCategorical(
						ColumnExpressionParsed.Column(this.QualifiedName),
						levelList, levels.Count - 1, null);
					menuItem.Expression = plotExpr.AxisExpressions[0];
				}
				else
				{
					menuItem.Expression = this.Expression;
				}

				return menuItem;
			}

			private IList<TimeSpanHierarchyLevel> GetSelectedLevels(AxisExpressionParsed expression)
			{
				if (expression == null)
				{
					return null;
				}

				string columnName = this.column.Properties.Name;
				QualifiedName expressionName = expression.FirstColumnNameQualified;

				if (expressionName == null)
				{
					return null;
				}

				bool nameMatches = columnName.Equals(expressionName.Name, StringComparison.OrdinalIgnoreCase);
				if (nameMatches && expressionName.HasTableName)
				{
					nameMatches = this.dataTable.Name.Equals(expressionName.TableName, StringComparison.OrdinalIgnoreCase);
				}

				if (expression.IsSimple && nameMatches)
				{
					return new TimeSpanHierarchyLevel[0];
				}

				if (expression.IsBinByTimeSpan &&
					expression.BinByTimeSpanParameters != null &&
					expression.BinByTimeSpanParameters.Levels.Count > 0 &&
					expression.BinByTimeSpanParameters.IsSimple &&
					expression.BinByTimeSpanParameters.ColumnExpression.FirstColumnNameQualified.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase))
				{
					return expression.BinByTimeSpanParameters.Levels;
				}

				return null;
			}
		}

		#endregion TimeSpanHierarchy

		#region Nested class: SectionItem

		/// <summary>
		/// Non-selectable header row placed before each section after the first. Its null
		/// expression gives it a null pattern matcher, so Matches is always false for it.
		/// </summary>
		private class SectionItem : ListItem
		{
			#region State

			private readonly string name;

			#endregion State

			#region Construction

			public SectionItem(string name)
			{
				this.name = name;
			}

			#endregion Construction

			#region Properties

			public override bool IsSectionHeader
			{
				get { return true; }
			}

			#endregion Properties

			public override string GetDisplayName()
			{
				return this.name;
			}

			protected override AxisExpressionParsed GetExpression()
			{
				return null;
			}
		}

		#endregion SectionItem

		#region Nested class: RecentExpressionItem

		/// <summary>
		/// Row for an expression taken from the recently used list. Its display name and search
		/// words are computed once in the constructor.
		/// </summary>
		private sealed class RecentExpressionItem : ListItem
		{
			#region State

			private readonly string displayName;
			private readonly AxisExpressionParsed expression;
			private readonly string searchwords;

			#endregion State

			#region Construction

			public RecentExpressionItem(IDataTable dataTable, AxisExpressionParsed expression, IDictionary<string, string> axisNameMap)
			{
				Robustness.ValidateArgumentNotNull("dataTable", dataTable);
				Robustness.ValidateArgumentNotNull("expression", expression);

				this.expression = expression;
				// The display name is rendered with the data table and the axis name map, so
				// then-references show axis names. A non-empty alias is put in front of it as
				// "alias: expression".
				string expr = expression.GetDisplayName(dataTable, true, false, axisNameMap: axisNameMap);
				if (string.IsNullOrEmpty(expression.Alias))
				{
					this.displayName = expr;
				}
				else
				{
					this.displayName = Localization.Format("{0}: {1}", expression.Alias, expr);
				}
				// The pretty-printed expression becomes the search text, so searching for a
				// function or column name inside the expression finds the row.
				this.searchwords = expression.PrettyPrint();
			}

			#endregion Construction

			#region Properties

			public override string AdditionalSearchWords
			{
				get { return this.searchwords; }
			}

			#endregion Properties

			public override string GetDisplayName()
			{
				return this.displayName;
			}

			public override string GetToolTipText()
			{
				return this.expression.PrettyPrint();
			}

			protected override AxisExpressionParsed GetExpression()
			{
				return this.expression;
			}
		}

		#endregion RecentExpressionItem

		#region Nested class: CalculationItem

		/// <summary>
		/// Row for an expression snippet, a calculation built around a column with an aggregation
		/// method over a preferred axis. Both the expression and the matching are delegated to the
		/// snippet.
		/// </summary>
		private class CalculationItem : ListItem
		{
			#region State

			private readonly string aggregationMethodName;
			private readonly String axisName;
			private readonly QualifiedName qualifiedName;
			private readonly ExpressionSnippet snippet;
			private readonly Visualization visualization;

			#endregion State

			#region Construction

			public CalculationItem(ExpressionSnippet snippet, Visualization visualization, QualifiedName qualifiedName, string axisName, string aggregationMethodName)
			{
				this.snippet = snippet;
				this.visualization = visualization;
				this.qualifiedName = qualifiedName;
				this.axisName = axisName;
				this.aggregationMethodName = aggregationMethodName;
			}

			#endregion Construction

			#region Properties

			public override string AdditionalSearchWords
			{
				get { return this.snippet.AdditionalSearchWords; }
			}

			public override string SnippetTypeId
			{
				get { return this.snippet.TypeId; }
			}

			#endregion Properties

			public override string GetDisplayName()
			{
				return this.snippet.DisplayName;
			}

			/// <summary>
			/// Runs lazily, using the visualization's current view and data configuration at the
			/// time the expression is first read. The result is wrapped as a continuous plot
			/// expression.
			/// </summary>
			protected override AxisExpressionParsed GetExpression()
			{
				return PlotExpressionParsed.Continuous(
						this.snippet.CreateExpression(
						this.visualization.PlotDataModel.View,
						this.visualization.DataConfiguration,
						this.qualifiedName,
						this.axisName,
						this.aggregationMethodName)).AxisExpressions[0];
			}

			/// <summary>
			/// Overrides the fallback so that any expression the snippet recognises selects this
			/// row, even when the structural match on the generated expression failed.
			/// </summary>
			protected override bool MatchesCore(AxisExpressionParsed other)
			{
				ExpressionPatternMatch match;
				return snippet.TryMatch(other, out match);
			}
		}

		#endregion CalculationItem

		#region Nested class: AxisValuesItem

		/// <summary>
		/// Single row that stands for several axes whose values can be referenced. Clicking it
		/// opens a submenu with one then-reference per axis name.
		/// </summary>
		private sealed class AxisValuesItem : ListItem
		{
			#region State

			private readonly List<string> thenReferrableAxisNames;
			private readonly IDictionary<string, string> axisNameMap;
			private readonly IDataTable dataTable;

			#endregion State

			#region Construction

			public AxisValuesItem(IDataTable dataTable, List<string> thenReferrableAxisNames, IDictionary<string, string> axisNameMap)
			{
				this.thenReferrableAxisNames = thenReferrableAxisNames;
				this.axisNameMap = axisNameMap;
				this.dataTable = dataTable;
			}

			#endregion Construction

			#region Properties

			/// <summary>
			/// Gets a value indicating whether to draw an arrow on the right side of the item to indicate
			/// that the item shows a context menu when clicked.
			/// </summary>
			public override bool DrawRightArrow
			{
				get { return true; }
			}

			#endregion Properties

			public override string GetDisplayName()
			{
				return Resources.AxisExpressionListBox_AxisValuesItem;
			}

			/// <summary>
			/// Builds one submenu entry per axis name, in list order. An entry is checked when its
			/// expression matches the pattern built from the expression passed in. With a null
			/// expression there is no matcher and nothing is checked.
			/// </summary>
			public override IEnumerable<ContextMenuItem> GetContextMenuItems(AxisExpressionParsed expression)
			{
				ExpressionPatternMatcher matcher = null;
				if (expression != null)
					matcher = ExpressionPatternMatcher.Create(expression.SyntaxTree);

				var items = new List<ContextMenuItem>();
				foreach (string thenReferrableAxisName in this.thenReferrableAxisNames)
				{
					PlotExpressionParsed plotExpr = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression(thenReferrableAxisName);
					AxisExpressionParsed axisExpr = plotExpr.AxisExpressions[0];
					var menuItem = new ContextMenuItem(axisExpr.GetDisplayName(this.dataTable, false, false, this.axisNameMap)) { Expression = axisExpr };
					ExpressionPatternMatch match;
					menuItem.Checked = matcher != null && matcher.TryMatch(menuItem.Expression, out match);
					items.Add(menuItem);
				}

				return items;
			}

			protected override AxisExpressionParsed GetExpression()
			{
				// Built with an empty axis name. It serves this row's lazy expression and pattern
				// matcher, while the real per-axis expressions come from GetContextMenuItems.
				return PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression(string.Empty).AxisExpressions[0];
			}

			/// <summary>
			/// Matches an expression with exactly one post-aggregate expression whose first column
			/// name maps to a then-reference display name through the axis name map. Other shapes
			/// fall back to the base, which returns false.
			/// </summary>
			protected override bool MatchesCore(AxisExpressionParsed other)
			{
				if (other.PostAggregateExpressions.Count() == 1)
				{
					ColumnExpressionParsed firstColumnExpression = other.PostAggregateExpressions.FirstOrDefault();
					if (firstColumnExpression != null)
					{
						QualifiedName firstColumnQualifiedName = firstColumnExpression.ColumnNamesQualified.FirstOrDefault();
						if (firstColumnQualifiedName != null)
						{
							string displayName;
							return AxisDisplayNameGenerator.TryGetThenReferenceDisplayName(firstColumnQualifiedName.Name, this.axisNameMap, out displayName);
						}
					}
				}
				return base.MatchesCore(other);
			}
		}

		#endregion AxisValuesItem

		#region State

		/// <summary>
		/// Names of aggregation methods that are listed before the snippets. It may be null, and
		/// then every method is listed after them.
		/// </summary>
		private readonly AggregationMenuSettings aggregationMenuSettings;
		/// <summary>
		/// Fixed rows that are searched together with the columns. Invalidate clears and refills it
		/// on every call.
		/// </summary>
		private readonly List<ListItem> additionalItemsBefore = new List<ListItem>();
		private readonly IExpressionAdapter expressionAdapter;
		/// <summary>
		/// The flat, ordered list last produced by RefreshColumnList, with section headers
		/// included. Indices passed to TryGetItemAtIndex and returned by GetSelectedIndex refer to
		/// it.
		/// </summary>
		private readonly List<ListItem> currentVisibleItems = new List<ListItem>();
		private readonly RecentlyUsedExpressionsSettings recentExpressions;
		/// <summary>
		/// These three flags are set by Invalidate and decide which row kinds RefreshColumnList and
		/// CreateItem produce.
		/// </summary>
		private bool showColumns;
		private bool showDateParts;
		private bool showHierarchies;

		#endregion State

		#region Construction

		/// <summary>
		/// Both settings objects are optional: without recent expressions no recent section
		/// appears, and without aggregation settings no aggregation is treated as top-level.
		/// </summary>
		public AxisExpressionListBoxController(IExpressionAdapter expressionAdapter, RecentlyUsedExpressionsSettings recentExpressions = null, AggregationMenuSettings aggregationMenuSettings = null)
		{
			Robustness.ValidateArgumentNotNull("expressionAdapter", expressionAdapter);
			this.expressionAdapter = expressionAdapter;
			this.recentExpressions = recentExpressions;
			this.aggregationMenuSettings = aggregationMenuSettings;

			// An empty pattern makes the first refresh show every row, because RankingSearcher
			// treats it as match-all.
			this.SearchPattern = string.Empty;
		}

		#endregion Construction

		#region Properties

		public AxisExpressionParsed AlreadySelectedExpression { get; private set; }

		public DataTable DataTable { get; private set; }

		public string SearchPattern { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Lazily lists the calculation rows for the column of the given expression, in this order:
		/// an optional row without aggregation, the top-level aggregations, snippets, then the
		/// remaining aggregations. DataTable must already be set by Invalidate. A null expression
		/// yields nothing.
		/// </summary>
		public IEnumerable<ListItem> GetCalculations(AxisExpressionParsed expression)
		{
			if (expression == null)
			{
				yield break;
			}

			expression = this.QualifyNames(expression);

			QualifiedName qualifiedName = expression.FirstColumnNameQualified;

			// When the node is not a data axis, aggregation is assumed to be supported and every
			// data type is accepted.
			IDataAxis axis = this.expressionAdapter.Node as IDataAxis;
			bool supportsAggregation = true;
			if (axis != null)
			{
				supportsAggregation = axis.Configuration.SupportsAggregation;

				// The row without aggregation is offered only when the axis can split, every table
				// the expression references is the current table, and the expression names a
				// column.
				if (supportsAggregation && axis.Configuration.SupportsSplit && !expression.TableNames.Any(tableName => tableName != this.DataTable.Name) && qualifiedName != null)
				{
					yield return new FixedExpressionItem(this.DataTable, AxisExpressionParsed.ColumnContinuous(qualifiedName), Resources.SelectColumnsDialog_AggregationMethodNone);
				}
			}

			var isSupportedDataType = new Predicate<DataType>(type => axis == null || axis.Configuration.IsSupportedDataType(type));

			if (supportsAggregation && this.expressionAdapter.AllowContinuous && this.expressionAdapter.IsAggregationEnabled)
			{
				// GetAggregationListItems is called twice with opposite flags. The two calls split
				// the methods into those listed in the settings and all others, so each method
				// appears once.
				foreach (ListItem listItem in this.GetAggregationListItems(qualifiedName, isSupportedDataType, true))
				{
					yield return listItem;
				}

				if (this.expressionAdapter.SupportsPostAggregation)
				{
					foreach (ListItem item in this.GetExpressionSnippetListItems(qualifiedName, expression, isSupportedDataType))
					{
						yield return item;
					}
				}

				foreach (ListItem listItem in this.GetAggregationListItems(qualifiedName, isSupportedDataType, false))
				{
					yield return listItem;
				}
			}
		}

		/// <summary>
		/// Returns the first calculation row, in GetCalculations order, that matches the
		/// expression, or null when none does or the expression is null.
		/// </summary>
		public ListItem GetMatchingCalculation(AxisExpressionParsed expression)
		{
			if (expression == null)
			{
				return null;
			}

			expression = this.QualifyNames(expression);

			return this.GetCalculations(expression).FirstOrDefault(item => item.Matches(expression));
		}

		/// <summary>
		/// Returns the position of the first visible row that matches the selected expression, or
		/// -1 when nothing matches or nothing is selected. It reads the list built by the last
		/// RefreshColumnList.
		/// </summary>
		public int GetSelectedIndex()
		{
			if (this.AlreadySelectedExpression == null)
			{
				return -1;
			}

			return this.currentVisibleItems.FindIndex(item => item.Matches(this.AlreadySelectedExpression));
		}

		/// <summary>
		/// True when GetCalculations yields at least one row. Any() stops after the first row, so
		/// the later rows are never built.
		/// </summary>
		public bool HasCalculations(AxisExpressionParsed expression)
		{
			if (expression == null)
			{
				return false;
			}

			return this.GetCalculations(expression).Any();
		}

		/// <summary>
		/// Prepares the controller for a table and a selected expression: it records both, derives
		/// the display flags from the axis, and rebuilds the fixed rows. Call it before
		/// RefreshColumnList. A null table is rejected, while a null expression means nothing is
		/// selected.
		/// </summary>
		public void Invalidate(DataTable table, AxisExpressionParsed expression, bool displayColumns)
		{
			Robustness.ValidateArgumentNotNull("table", table);

			// Names are qualified with the adapter's table, so that later comparisons against
			// qualified column names in Matches see the table part.
			expression = this.QualifyNames(expression);

			this.DataTable = table;
			this.AlreadySelectedExpression = expression;

			var axis = this.expressionAdapter.Node as Axis;
			// A node that is not an Axis gives false for both axis kinds but true for row number
			// and hierarchy support. A null-conditional chain yields null, and ?? supplies the
			// default.
			bool axisIsContinuous = axis?.GetContinuousAxis() != null;
			bool axisIsCategorical = axis?.GetCategoricalAxis() != null;
			bool axisSupportsRowNumber = axis?.SupportsRowNumber ?? true;
			bool axisSupportsHierarchies = axis?.SupportsHierarchies ?? true;

			this.showColumns = displayColumns;
			this.showDateParts = axisIsCategorical;
			this.showHierarchies = axisIsCategorical && axisSupportsHierarchies;

			this.additionalItemsBefore.Clear();
			// Fixed rows such as row count or selections are offered only for the adapter's own
			// table. Extra expressions further down are added for any table.
			if (this.DataTable == this.expressionAdapter.DataTable)
			{
				bool shouldShowNamesAndSelections = false;
				bool shouldShowSelections = false;
				bool shouldShowRowCount = false;
				bool shouldShowRowNumber = axisIsCategorical && table.Capabilites.SupportsExpression(PlotExpressionParsed.RowNumberContinuous.PrettyPrint()) && axisSupportsRowNumber;
				bool shouldShowThenReferences = false;

				List<string> thenReferrableAxisNames = new List<string>();

				Visualization vis = axis?.Context.GetAncestor<Visualization>();
				if (vis != null)
				{
					shouldShowNamesAndSelections = vis.IncludeColumnNamesExpression(axis);
					shouldShowSelections = vis.IncludeSelections(axis);
					// Row count requires a continuous axis that supports aggregation, a table that
					// can evaluate the row count expression, and aggregation enabled in the
					// visualization.
					shouldShowRowCount = table.Capabilites.SupportsExpression<PlotExpressionParsed>(PlotExpressionParsed.RowCountContinuous) && axisIsContinuous && axis.Configuration.SupportsAggregation && vis.IsAggregationEnabled();

					if (axis != null && expressionAdapter.SupportsPostAggregation && expressionAdapter.TypeCheckContext != null)
					{
						string displayErrorMessage;
						thenReferrableAxisNames = axis.CreateTypeCheckContext(out displayErrorMessage).ThenReferrableAxisNamesAndDataTypes.Keys.ToList();
						// A then-reference can be added when the axis has no expressions yet, or
						// when it has exactly one and an expression is selected, so that the
						// reference would replace it.
						bool canAddThenReference = axis.PlotExpression.AxisExpressions.Count == 0 || (axis.PlotExpression.AxisExpressions.Count == 1 && expression != null);
						shouldShowThenReferences = thenReferrableAxisNames.Count > 0 && canAddThenReference;
					}
				}
				else if (expressionAdapter.SupportsPostAggregation && expressionAdapter.TypeCheckContext != null)
				{
					thenReferrableAxisNames = expressionAdapter.TypeCheckContext.ThenReferrableAxisNamesAndDataTypes.Keys.ToList();
					shouldShowThenReferences = thenReferrableAxisNames.Count > 0;
				}

				if (shouldShowNamesAndSelections)
				{
					this.additionalItemsBefore.Add(new FixedExpressionItem(table, PlotExpressionParsed.ColumnNamesCategorical.AxisExpressions[0]));
				}

				if (shouldShowSelections)
				{
					this.additionalItemsBefore.Add(new FixedExpressionItem(table, PlotExpressionParsed.SelectionsCategorical.AxisExpressions[0]));
				}

				if (shouldShowRowNumber)
				{
					this.additionalItemsBefore.Add(new FixedExpressionItem(table, PlotExpressionParsed.RowNumberContinuous.AxisExpressions[0]));
				}

				if (shouldShowRowCount)
				{
					this.additionalItemsBefore.Add(new FixedExpressionItem(table, PlotExpressionParsed.RowCountContinuous.AxisExpressions[0]));
				}

				if (shouldShowThenReferences && thenReferrableAxisNames.Count > 0 && this.expressionAdapter.Visualization != null)
				{
					// With one referable axis the then-reference is a plain fixed row. With
					// several, a single AxisValuesItem offers them in a submenu.
					if (thenReferrableAxisNames.Count == 1)
					{
						AxisExpressionParsed expr = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression(thenReferrableAxisNames[0]).AxisExpressions[0];
						IDictionary<string, string> axisNameMap = this.expressionAdapter.Visualization.GetAxisNameMap();
						this.additionalItemsBefore.Add(new FixedExpressionItem(table, expr, axisNameMap: axisNameMap));
					}
					else
					{
						IDictionary<string, string> axisNameMap = this.expressionAdapter.Visualization.GetAxisNameMap();
						this.additionalItemsBefore.Add(new AxisValuesItem(table, thenReferrableAxisNames, axisNameMap));
					}
				}
			}

			// Expressions the adapter supplies for this table are stored without their alias. The
			// alias becomes the row's display name instead.
			var addIfMatch = this.expressionAdapter.GetExtraExpressionsForTable(table);
			foreach (AxisExpressionParsed item in addIfMatch)
			{
				this.additionalItemsBefore.Add(new FixedExpressionItem(table, item.WithoutAlias(), item.Alias));
			}
		}

		/// <summary>
		/// Rebuilds the visible list from the current search pattern and returns how many rows it
		/// has. It returns 0, leaving the list empty, when there is no table, the table has no
		/// columns, or an ArgumentException occurs while building, because the list is only filled
		/// at the end.
		/// </summary>
		public int RefreshColumnList()
		{
			using (Timing.BeginBlock("RefreshColumnList"))
			{
				this.currentVisibleItems.Clear();
				if (this.DataTable == null || this.DataTable.Columns.Any() == false)
				{
					return 0;
				}

				try
				{
					var newList = new List<ListItem>();
					var searcher = new RankingSearcher(this.SearchPattern);
					var itemSections = new List<ItemSection>();

					if (this.showColumns)
					{
						var columnsAndHeaders = new List<Match<ListItem>>();
						// Fixed rows and columns share one section, so they compete in one
						// ranking. The threshold of 1 here is the same as the default used for the
						// columns.
						columnsAndHeaders.AddRange(searcher.Search(this.additionalItemsBefore, 1.0));
						columnsAndHeaders.AddRange(searcher.Search(this.GetColumnsToSearch()));
						itemSections.Add(new ItemSection(Resources.AxisExpressionListBoxControllerColumnsHeader, columnsAndHeaders));
						// Drops the columns section when nothing matched, so it cannot become
						// itemSections[0] below.
						itemSections.RemoveAll(s => s.Rank < 0.0);
					}

					if (!searcher.MatchAll || !this.showColumns)
					{
						// Calculations are built for the best-ranked row of the columns section
						// when it exists. For example, typing a column name lists that column's
						// aggregations. Otherwise they are built for the selected expression.
						AxisExpressionParsed existingExpression = (itemSections.Count > 0) ? itemSections[0].Items[0].Item.Expression : this.AlreadySelectedExpression;
						var aggregations = searcher.Search(this.GetCalculations(existingExpression)).ToList();
						itemSections.Add(new ItemSection(Resources.AxisExpressionListBoxControllerAggregationsHeader, aggregations));
					}

					// Recent expressions are searched only while a search is active and columns
					// are shown.
					if (!searcher.MatchAll && this.showColumns)
					{
						var recent = searcher.Search(this.GetRecentExpressions()).ToList();
						itemSections.Add(new ItemSection(Resources.AxisExpressionListBoxControllerRecentExpressionsHeader, recent));
					}

					// Sections are ordered by their best match, so the section holding the
					// highest-scoring row comes first. Empty ones are then removed.
					Internal.Utilities.Sorter.MergeSort(itemSections);
					itemSections.RemoveAll(s => s.Rank < 0.0);

					bool first = true;
					foreach (var itemSection in itemSections)
					{
						// The first section is shown without a header, and each later one is
						// preceded by its header row.
						if (!first)
						{
							ListItem headerItem = itemSection.GetHeaderItem();
							if (headerItem != null)
							{
								newList.Add(headerItem);
							}
						}
						first = false;
						newList.AddRange(itemSection.Items.Select(ri => ri.Item));
					}

					this.currentVisibleItems.AddRange(newList);

					return this.currentVisibleItems.Count;
				}
				catch (ArgumentException)
				{
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns false with a null item for an index outside the visible list. It never throws
		/// for a bad index.
		/// </summary>
		public bool TryGetItemAtIndex(int index, out ListItem item)
		{
			if (index >= 0 && index < this.currentVisibleItems.Count)
			{
				item = this.currentVisibleItems[index];
				return true;
			}
			else
			{
				item = null;
				return false;
			}
		}

		/// <summary>
		/// Chooses the row type for a column. On a categorical axis, date and time columns get a
		/// time-hierarchy row, and TimeSpan columns get a time-span row unless the table is
		/// external. Hierarchy columns get a hierarchy row, and everything else gets a plain column
		/// row.
		/// </summary>
		private ListItem CreateItem(IDataColumn dataColumn)
		{
			DataType dataType = dataColumn.Properties.DataType;
			if (showDateParts && dataType.IsTime)
			{
				return new TimeHierarchyItem(this.DataTable, dataColumn);
			}
			if (showDateParts && dataType == DataType.TimeSpan && !this.DataTable.IsExternal)
			{
				return new TimeSpanHierarchyItem(this.DataTable, dataColumn);
			}

			QualifiedName qualifiedName = new QualifiedName(dataColumn.Properties.Name, this.DataTable.Name);

			if (dataColumn.Properties.ColumnType == DataColumnType.Hierarchy)
			{
				return new HierarchyItem(qualifiedName);
			}

			// Carries the selected expression's alias over to the new column row. Without a
			// selection the alias is empty, which means none.
			string initialAlias = this.AlreadySelectedExpression != null ? this.AlreadySelectedExpression.Alias : string.Empty;
			return new ColumnItem(qualifiedName, initialAlias);
		}

		/// <summary>
		/// Yields aggregation rows for a column of the current table, meaning one that is
		/// unqualified or qualified with this table's name. Missing columns and hierarchy columns
		/// yield nothing.
		/// </summary>
		private IEnumerable<AggregationListItem> GetAggregationListItems(QualifiedName qualifiedName, Predicate<DataType> isSupportedDataType, bool showTopLevelAggregations)
		{
			if (qualifiedName != null && (qualifiedName.HasTableName == false || this.DataTable.Name.EqualsOrdinal(qualifiedName.TableName)))
			{
				DataColumn column;
				if (this.DataTable.Columns.TryGetValue(qualifiedName.Name, out column) == false)
				{
					yield break;
				}

				if (column.IsHierarchyColumn)
				{
					yield break;
				}

				var topLevelAggregations = this.aggregationMenuSettings?.AggregationsToShow ?? new HashSet<string>();
				foreach (IPublicMethod method in this.DataTable.Capabilites.MethodRegistry.FindAggregationMethods(column.Properties.DataType))
				{
					PlotExpressionParsed plotExpr = PlotExpressionParsed.SingleColumnMethodContinuous(method.Name, qualifiedName, null);
					plotExpr = plotExpr.QualifyNames(this.DataTable.Name);

					// The method's result type is found by type-checking the expression against
					// this table. Methods whose result the axis cannot display are skipped, even
					// if they accept the column's type.
					DataType dataType = plotExpr.CreateTypecheckedExpression(new QualifiedTypeCheckContext(this.DataTable), this.DataTable.Name).AxisExpressions[0].DataType;
					if (isSupportedDataType(dataType) == false)
					{
						continue;
					}

					// The row is yielded only when the method's membership in the top-level set
					// equals the flag. Running once with true and once with false therefore splits
					// the methods without overlap.
					if (topLevelAggregations.Contains(method.Name) == showTopLevelAggregations)
					{
						yield return new AggregationListItem(method, plotExpr.AxisExpressions[0]);
					}
				}
			}
		}

		/// <summary>
		/// Yields rows for visible columns whose type the adapter supports, in table order.
		/// Hierarchy columns are held back until the end, and only when hierarchies are shown.
		/// </summary>
		private IEnumerable<ListItem> GetColumnsToSearch()
		{
			List<IDataColumn> hierarchies = null;
			foreach (DataColumn dataColumn in this.DataTable.Columns)
			{
				if (this.expressionAdapter.SupportsDataType(dataColumn.Properties.DataType) && dataColumn.Visible)
				{
					if (dataColumn.Properties.ColumnType == DataColumnType.Hierarchy)
					{
						if (this.showHierarchies)
						{
							hierarchies = hierarchies ?? new List<IDataColumn>();
							hierarchies.Add(dataColumn);
						}
					}
					else
					{
						yield return this.CreateItem(dataColumn);
					}
				}
			}

			if (hierarchies != null)
			{
				foreach (IDataColumn dataColumn in hierarchies)
				{
					yield return this.CreateItem(dataColumn);
				}
			}
		}

		/// <summary>
		/// Yields snippet rows for the column. This needs a visualization with a preferred axis for
		/// OVER expressions, otherwise nothing is yielded. Each snippet must have a matching method
		/// in the table and must accept the column, the expression and the axis's data types.
		/// </summary>
		private IEnumerable<CalculationItem> GetExpressionSnippetListItems(QualifiedName qualifiedName, AxisExpressionParsed expression, Predicate<DataType> isSupportedDataType)
		{
			string preferredAxisName = null;
			var visualization = this.expressionAdapter.Visualization;
			if (visualization != null)
			{
				preferredAxisName = visualization.GetPreferredAxesForOverExpressions(this.expressionAdapter.IsInner).FirstOrDefault();
			}

			if (string.IsNullOrEmpty(preferredAxisName))
			{
				yield break;
			}

			foreach (ExpressionSnippet snippet in ExpressionSnippetRegistry.GetSnippets())
			{
				string aggregationMethodName = snippet.AggregationMethodName;

				string aggregationMethod;
				// The snippet names its aggregation generically, and the table translates that
				// into its own method name, which is then passed on to CanBeUsedOn and the row.
				// Snippets the table cannot translate are skipped.
				if (!this.DataTable.Capabilites.TryGetCorrespondingMethod(aggregationMethodName, out aggregationMethod) ||
					!snippet.CanBeUsedOn(
						this.DataTable,
						visualization.DataConfiguration,
						expression,
						qualifiedName,
						isSupportedDataType,
						aggregationMethod))
				{
					continue;
				}

				var item = new CalculationItem(snippet, visualization, qualifiedName, preferredAxisName, aggregationMethod);
				yield return item;
			}
		}

		/// <summary>
		/// Lazily yields rows for recently used expressions, parsed against the current node. It
		/// yields nothing without recent settings or an Axis node. Invalid entries are skipped, and
		/// so are continuous ones when the axis is not continuous.
		/// </summary>
		private IEnumerable<ListItem> GetRecentExpressions()
		{
			var axis = this.expressionAdapter.Node as Axis;
			if (recentExpressions != null)
			{
				if (axis == null)
				{
					yield break;
				}

				bool axisIsContinuous = axis.AxisMode == AxisMode.Continuous;
				// Deduplicates by pretty-printed text across all recent entries, so an axis
				// expression that occurs in several of them is listed once.
				var recentAxisExpressions = new HashSet<string>();
				foreach (string recent in this.recentExpressions.RecentExpressions)
				{
					PlotExpressionParsed expr = PlotExpressionParsed.Create(recent, this.expressionAdapter.Node);
					if (expr.IsValid)
					{
						if (expr.IsContinuous && !axisIsContinuous)
						{
							continue;
						}

						foreach (AxisExpressionParsed ax in expr.AxisExpressions)
						{
							string prettyprinted = ax.PrettyPrint();
							if (recentAxisExpressions.Contains(prettyprinted))
							{
								continue;
							}

							recentAxisExpressions.Add(prettyprinted);

							IDictionary<string, string> axisNameMap = null;
							if (this.expressionAdapter.Visualization != null)
							{
								axisNameMap = this.expressionAdapter.Visualization.GetAxisNameMap();
							}

							var recentExpressionItem = new RecentExpressionItem(this.DataTable, ax, axisNameMap);
							yield return recentExpressionItem;
						}
					}
				}
			}
		}

		/// <summary>
		/// Qualifies with the adapter's table, which can differ from the DataTable set by
		/// Invalidate. When either the table or the expression is null, the expression is returned
		/// as it is.
		/// </summary>
		private AxisExpressionParsed QualifyNames(AxisExpressionParsed expression)
		{
			DataTable dataTable = this.expressionAdapter.DataTable;
			if (dataTable != null && expression != null)
				return expression.QualifyNames(dataTable.Name);

			return expression;
		}

		#endregion Methods
	}
}
