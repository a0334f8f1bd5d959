/*
 * Holds the geocoding column classification rules read from XML and picks, for a set of data
 * columns, which rule each column fits best. FromXmlStream reads a Rules root element into rules.
 * It returns one shared empty collection on a null stream, unreadable XML or a missing root.
 * GetPossibleColumnValueSetMatches groups the rules by geocoding hierarchy and chooses the best
 * rule for each column within a hierarchy. It sums those scores per hierarchy and returns the
 * column-rule pairs of the winning hierarchy.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Columns;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Internal.Xml;
	using log4net;

	
	/// <summary>
	/// Collection of <see cref="ColumnClassificationRule"/>s.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class ColumnClassificationRuleCollection : IEnumerable<ColumnClassificationRule>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ColumnClassificationRuleCollection));
		private readonly List<ColumnClassificationRule> rules;
		/// <summary>
		/// Shared instance returned by every path in FromXmlStream that yields no rules, so those
		/// callers all receive the same object.
		/// </summary>
		private static readonly ColumnClassificationRuleCollection Empty = new ColumnClassificationRuleCollection(Array.Empty<ColumnClassificationRule>());

		private ColumnClassificationRuleCollection(IEnumerable<ColumnClassificationRule> rules)
		{
			// Copying into a list runs the lazy iterator from CreateRulesFromXml once, so each
			// rule is parsed here and not on every enumeration.
			this.rules = new List<ColumnClassificationRule>(rules);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<ColumnClassificationRule> GetEnumerator()
		{
			return this.rules.GetEnumerator();
		}

		/// <summary>
		/// Creates a column classification rule collection from an XML stream.
		/// Returns an empty collection if the stream is missing or cannot be read.
		/// </summary>
		[DoNotUseOutsideAssembly]
        internal static ColumnClassificationRuleCollection FromXmlStream(Stream stream)
		{
			if (stream == null)
			{
				return Empty;
			}
			
			XmlDocument document = null;
			try
			{
				// Only XmlException is caught and turned into an empty collection; any other
				// exception from loading reaches the caller.
				document = SafeXmlHelper.LoadXmlDocument(stream);
			}
			catch (XmlException e)
			{
				Log.Error("Failed to load column classification rule collection.", e);
				return Empty;
			}

			// The path is relative to the document node, so Rules must be the root element; only
			// its direct Rule children are read below.
			XmlNode rulesNode = document.SelectSingleNode("Rules");
			if (rulesNode == null)
			{
				return Empty;
			}

			IEnumerable<ColumnClassificationRule> rules = CreateRulesFromXml(rulesNode.SelectNodes("Rule"));
			return new ColumnClassificationRuleCollection(rules);
		}

		internal IEnumerable<Tuple<DataColumn, ColumnClassificationRule>> GetPossibleColumnValueSetMatches(IEnumerable<DataColumn> columns, bool autoConfigure)
		{
			// The columns are materialized once because they are walked again for every hierarchy
			// and their count sizes the progress subtask.
			IList<DataColumn> dataColumns = columns as IList<DataColumn> ?? columns.ToList();
			var bestResult = new List<Tuple<DataColumn, ColumnClassificationRule>>();
			double bestResultMatch = 0d;
			bool bestResultCanBeApplied = false;
			// Rules are evaluated one hierarchy at a time; rules of other hierarchies are skipped
			// below by a case-insensitive name comparison.
			Set<string> hierarchyNames = new Set<string>();
			foreach (var rule in this.rules)
			{
				hierarchyNames.Add(rule.GeocodingHierarchy);
			}

			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_GeocodingColumnClassification, () =>
			{
				foreach (string hierarchyName in hierarchyNames)
				{
					var result = new List<Tuple<DataColumn, ColumnClassificationRule>>();

					double accumulatedMatch = 0d;
					bool accumulatedCanBeApplied = false;

					ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_GeocodingColumnClassification, dataColumns.Count,
						Resources.Progressdescription_GeocodingColumnClassification, () =>
							{
								foreach (DataColumn columnToMatch in dataColumns)
								{
									ProgressService.CurrentProgress.CheckCancel();
									ProgressService.CurrentProgress.TryReportProgress();

									// Columns for which GetColumnGeocodingAwareness returns true
									// are left out and never receive a rule.
									if (Geocoder.GetColumnGeocodingAwareness(columnToMatch))
									{
										continue;
									}

									ColumnClassificationRule bestRule = null;
									bool bestCanBeApplied = false;
									DataColumn column = columnToMatch;
									double bestMatch = 0d;
									string hierarchyName1 = hierarchyName;
									ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_GeocodingRuleEvalutation, this.rules.Count, Resources.ProgressDescription_GeocodingRuleEvaluation,
										() =>
											{
												foreach (ColumnClassificationRule rule in this.rules)
												{
													if (!String.Equals(rule.GeocodingHierarchy, hierarchyName1, StringComparison.OrdinalIgnoreCase))
													{
														continue;
													}

													ProgressService.CurrentProgress.CheckCancel();
													ProgressService.CurrentProgress.TryReportProgress();

													bool ruleMatched;
													double match;
													bool canBeApplied;
													// In auto configuration a rule matches if
													// CanBeAppliedTo succeeds or value matching gives a
													// positive score; values are only checked when the
													// rule cannot be applied, the column is integer or
													// string, and its category is Identifiers.
													if (autoConfigure)
													{
														canBeApplied = rule.CanBeAppliedTo(column, out match);
														bool shouldCheckValues = column.DataType.IsInteger ||
														                         column.DataType == DataType.String;

														//Special handling is done for a Zip column having US values in auto configuration,
														//the value check is skipped when looking for 'World' rules
														if (column.Name.ToUpperInvariant() == "ZIP" && hierarchyName1.Equals("World", StringComparison.InvariantCulture))
														{
														    
														}
														else if (!canBeApplied && shouldCheckValues && ColumnCategories.GetCategory(column) == ColumnCategory.Identifiers)
														{
															//check number of matched values
															match = rule.MatchValues(column);
														}
														ruleMatched = canBeApplied || match > 0;
													}
													else
													{
														//add manually, only check value match
														canBeApplied = rule.CanBeAppliedTo(column, out match);
														// Here a rule counts only with a positive score,
														// taken from CanBeAppliedTo or, when that fails,
														// from the column's values.
														if (!canBeApplied)
														{
															match = rule.MatchValues(column);
														}
														ruleMatched = match > 0;
													}

													if (ruleMatched)
													{
														if (Log.IsDebugEnabled)
														{
															Log.DebugFormat(CultureInfo.InvariantCulture,
																"Values in rule matched column {0} match = {1} values CanBeApplied {2}, [Hierarchy={3}, Type={4}, Representation={5}, Priority={6}]",
																column.EscapedQualifiedName,
																match,
																canBeApplied,
																rule.GeocodingHierarchy,
																rule.GeocodingType,
																rule.GeocodingRepresentation,
																rule.Priority);
														}

														// The first matched rule is kept; a later one
														// replaces it if it scores higher, if it can be
														// applied while the kept one cannot, or if the
														// scores are almost equal and its priority is
														// higher. For example, a kept rule scoring 5 that
														// cannot be applied loses to one scoring 1 that can.
														if (bestRule == null)
														{
															bestRule = rule;
															bestMatch = match;
															bestCanBeApplied = canBeApplied;
														}
														else if (match > bestMatch ||
														         canBeApplied && !bestCanBeApplied ||
														         (FloatingPoint.AlmostEqual(match, bestMatch) && rule.Priority > bestRule.Priority))
														{
															bestRule = rule;
															bestMatch = match;
															bestCanBeApplied = canBeApplied;
														}
													}
												}
											});

									if (bestRule != null)
									{
										result.Add(new Tuple<DataColumn, ColumnClassificationRule>(columnToMatch, bestRule));
										accumulatedMatch += bestMatch;
										// Scores add up per hierarchy, while the applied flag is
										// overwritten, so it reflects the last column that got a
										// rule.
										accumulatedCanBeApplied = bestCanBeApplied;
									}
								}
							});

					// Example: hierarchy A gives two columns best scores 3 and 2, for a total of
					// 5; hierarchy B gives one column 4, so A wins. A total of zero never wins,
					// because the best list starts empty and the tie branch needs both lists to be
					// non-empty. If no hierarchy scores, an empty list is returned.
					if (accumulatedMatch > bestResultMatch)
					{
						bestResult = result;
						bestResultMatch = accumulatedMatch;
						bestResultCanBeApplied = accumulatedCanBeApplied;
					}
					else if (FloatingPoint.AlmostEqual(accumulatedMatch, bestResultMatch) && result.Count > 0 && bestResult.Count > 0)
					{
						// if two lists have the same match, use the one with the highest priority rule matched, or the list that can
						// be applied
						int priority = result.First().Item2.Priority;
						// On a tie the first pair of each list decides: the higher priority wins,
						// or at equal priority the new list wins if it can be applied and the kept
						// one cannot.
						int bestPriority = bestResult.First().Item2.Priority;

						bool canBeApplied = accumulatedCanBeApplied;
						bool bestCanBeApplied = bestResultCanBeApplied;

						if (priority > bestPriority)
						{
							bestResult = result;
							bestResultMatch = accumulatedMatch;
						}
						else if (FloatingPoint.AlmostEqual((float)priority, (float)bestPriority) && canBeApplied && !bestCanBeApplied)
						{
							bestResult = result;
							bestResultMatch = accumulatedMatch;
						}
					}
				}
			});

			return bestResult;
		}

		private static IEnumerable<ColumnClassificationRule> CreateRulesFromXml(XmlNodeList ruleNodes)
		{
			foreach (XmlNode ruleNode in ruleNodes)
			{
				yield return ColumnClassificationRule.FromXml(ruleNode);
			}
		}
	}
}
