/*
 * Rewrites parsed expression trees: each class is a ParsedCreator that overrides Replace or Visit
 * to hand back a substitute node. Two visitors turn BinByDateTime and FiscalBinByDateTime calls
 * into a BinByDateTimeConcatenate call whose trailing arguments are one time-part call per
 * hierarchy level on the date argument. The argument rewriter turns NavigatePeriod level names
 * into leaf distances and appends the FiscalYearOffset property to three-argument
 * FiscalBinByDateTime calls, which gives the four arguments the fiscal visitor requires. The last
 * visitor collapses long chains of equality Or or inequality And comparisons into a guarded In
 * comparison. Validation messages are stored in fields and read through each Error property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {
	/// <summary>
	/// Rewrites BinByDateTime(date, levels, steps) into BinByDateTimeConcatenate(date, levels, 0,
	/// part1(date), ...), with one time-part call per parsed level, up to steps + 1 of them.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RewriteBinByDateTimeVisitor : ParsedCreator {
		/// <summary>
		/// Holds the first parse error, but a later mixed ISO/non-ISO error overwrites it. The
		/// field lives on this instance, so it collects errors for the whole tree.
		/// </summary>
		private string error;

		/// <summary>
		/// Returning the same instance means nested rewrites share the error field.
		/// </summary>
		public override ParsedCreator GetNewCreator() {
			return this;
		}

		public string Error {
			get { return error; }
		}

		protected override ParsedSqlAst Replace(ParsedFunctionCall functionCall) {
			if (!functionCall.FunctionName.Equals("BinByDateTime", StringComparison.OrdinalIgnoreCase)) {
				return functionCall;
			}

			// Calls with fewer than three arguments are left unchanged; arguments past the third
			// are dropped from the rewritten call.
			if (functionCall.Arguments.Count < 3) {
				return functionCall;
			}

			// A level or steps argument that is not a constant of the expected type becomes null
			// here. This yields no levels, or a steps count of 0.
			var levelArg = functionCall.Arguments[1] as ParsedConstant<string>;
			var stepsArg = functionCall.Arguments[2] as ParsedConstant<int>;
			var levels = GetLevels(levelArg);
			var newArgs = new ParsedExpressionListBuilder<ParsedSelectItem>();
			newArgs.Add(functionCall.Arguments[0]);
			newArgs.Add(functionCall.Arguments[1]);
			// The third slot of the new call is always the constant 0, whatever steps value was
			// given.
			newArgs.Add(ParsedSelectItem.Constant<int>(0, DataType.Integer));

			// Every time-part call takes the original date argument; lastResult is never
			// reassigned inside the loop.
			var lastResult = new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { functionCall.Arguments[0] });
			var steps = stepsArg != null ? stepsArg.Value : 0;
			var i = 0;
			// The counter stops the loop after steps + 1 levels. Example: levels Year, Quarter,
			// Month with steps 1 adds Year (i=1), then Quarter (i=2 > 1, break), giving two part
			// calls.
			foreach (var level in levels) {
				var methodName = DataTableCapabilites.TimeHierarchyLevelToMethodName(level);
				var timePartFunctionCall = ParsedSelectItem.FunctionCall(methodName, lastResult, null, null);
				newArgs.Add(timePartFunctionCall);
				i++;
				if (i > steps) {
					break;
				}
			}

			return new ParsedFunctionCall(functionCall.Namespace, "BinByDateTimeConcatenate",
																		functionCall.LeftParenLayout,
																		functionCall.DistinctLayout, newArgs.Build(),
																		functionCall.RightParenLayout,
																		functionCall.OverExpressions, functionCall.OverLayout,
																		functionCall.Alias,
																		functionCall.LayoutInformation, functionCall.Cache,
																		functionCall.DisableOverOptimizations);
		}

		/// <summary>
		/// Parses the level string into time hierarchy levels. On failure it returns an empty list
		/// and records an error, so the caller still builds a concatenate call with no part calls.
		/// </summary>
		private List<TimeHierarchyLevel> GetLevels(ParsedConstant<string> levelsArg) {
			List<TimeHierarchyLevel> levels;
			// A missing or non-string level argument is parsed as the empty string.
			if (!BinByDateTimeHierarchyMethods.TryParseLevels(levelsArg != null ? levelsArg.Value : string.Empty, out levels)) {
				levels = new List<TimeHierarchyLevel>();
				// Only the first parse failure is recorded; a null argument reports an invalid
				// call of BinByDateTime instead of quoting a value.
				if (string.IsNullOrEmpty(error)) {
					error = levelsArg != null
											? Localization.Format(Resources.ArgumentIsInvalid, levelsArg.Value)
											: Localization.Format(Resources.Expression_InvalidFunctionCallType, "BinByDateTime");
				}
			}
			// Levels must be all ISO or all non-ISO. For example, IsoYear plus Month gives a count
			// of 1 out of 2, which empties the list and sets the error unconditionally.
			var intervalCount = levels.Count(level => level == TimeHierarchyLevel.IsoWeek || level == TimeHierarchyLevel.IsoYear);
			if (intervalCount > 0 && intervalCount != levels.Count && levelsArg != null) {
				levels = new List<TimeHierarchyLevel>();
				error = Localization.Format(Resources.ArgumentIsInvalidMixingIsoAndNonIsoLevels, levelsArg.Value);
			}
			return levels;
		}
	}

	/// <summary>
	/// Fiscal version of the date binning rewrite. It needs four arguments and puts the fourth
	/// (fiscal offset) both in the concatenate call and in every fiscal part call.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RewriteFiscalBinByDateTimeVisitor : ParsedCreator {
		private string error;

		public string Error {
			// Joining a one-element array returns the stored error, or an empty string when none
			// was recorded.
			get { return string.Join(Environment.NewLine, (IEnumerable<string>) new[] {error}); }
		}

		/// <summary>
		/// Shares this instance, and its error, with nested rewrites.
		/// </summary>
		public override ParsedCreator GetNewCreator() {
			return this;
		}

		protected override ParsedSqlAst Replace(ParsedFunctionCall functionCall) {
			if (!functionCall.FunctionName.Equals("FiscalBinByDateTime", StringComparison.OrdinalIgnoreCase)) {
				return functionCall;
			}

			// Calls with fewer than four arguments stay as written; the argument rewriter is what
			// produces the four-argument form.
			if (functionCall.Arguments.Count < 4) {
				return functionCall;
			}

			var levelArg = functionCall.Arguments[1] as ParsedConstant<string>;
			var stepsArg = functionCall.Arguments[2] as ParsedConstant<int>;
			var levels = GetLevels(levelArg);
			var newArgs = new ParsedExpressionListBuilder<ParsedSelectItem>();
			newArgs.Add(functionCall.Arguments[0]);
			newArgs.Add(functionCall.Arguments[1]);
			// Unlike the non-fiscal rewrite, the third slot carries the fourth original argument
			// rather than a 0 constant.
			newArgs.Add(functionCall.Arguments[3]);
			// Each fiscal part call gets (date, offset), built once and reused for every level.
			var trimmedArgs = new ParsedExpressionListBuilder<ParsedSelectItem>() { functionCall.Arguments[0], functionCall.Arguments[3] }.Build();
			
			var steps = stepsArg != null ? stepsArg.Value : 0;
			var i = 0;
			foreach (var level in levels) {
				// Indexing the map is safe here because GetLevels empties the list if any level
				// lacks a fiscal method.
				var methodName = TimeHierarchy.LevelToFiscalMethod[level];
				var timePartFunctionCall = new ParsedFunctionCall(functionCall.Namespace, methodName, null, null,
																													trimmedArgs,
																													null, ParsedSelectItem.EmptyList, null, null, null, false, false);
				newArgs.Add(timePartFunctionCall);

				// Same limit as the non-fiscal rewrite: at most steps + 1 part calls.
				i++;
				if (i > steps) {
					break;
				}
			}

			return new ParsedFunctionCall(functionCall.Namespace, "BinByDateTimeConcatenate",
																		functionCall.LeftParenLayout,
																		functionCall.DistinctLayout, newArgs.Build(),
																		functionCall.RightParenLayout,
																		functionCall.OverExpressions, functionCall.OverLayout,
																		functionCall.Alias,
																		functionCall.LayoutInformation, functionCall.Cache,
																		functionCall.DisableOverOptimizations);
		}

		/// <summary>
		/// Returns the parsed levels only if every one has a fiscal method and they are in
		/// hierarchy order; otherwise it returns an empty list.
		/// </summary>
		private List<TimeHierarchyLevel> GetLevels(ParsedConstant<string> levelsArg) {
			List<TimeHierarchyLevel> levels;
			if (!BinByDateTimeHierarchyMethods.TryParseLevels(levelsArg != null ? levelsArg.Value : string.Empty, out levels)) {
				levels = new List<TimeHierarchyLevel>();
			}

			// A single level with no fiscal method discards the whole list, not just that level.
			foreach (var level in levels) {
				if (!TimeHierarchy.LevelToFiscalMethod.ContainsKey(level)) {
					levels = new List<TimeHierarchyLevel>();
					break;
				}
			}
			
			var count = levels.Count;
			if (count > 0) {  // Ignore empty collections since the 'if' above will result in an error otherwise
				var comparer = TimeHierarchy.HierarchyLevelComparer;
				// Find the first violation
				for (var i = 1; i < count; i++) {
					var previous = levels[i - 1];
					var current = levels[i];
					// An out-of-order pair empties the list without setting an error, because the
					// error branch below runs only when the list was empty before this check.
					if (comparer.Compare(current, previous) == -1) {
						levels = new List<TimeHierarchyLevel>();
						break;
					}
				}
			} else {
				// Keeps only the first error; a null argument reports an invalid
				// FiscalBinByDateTime call.
				if (string.IsNullOrEmpty(error)) {
					error = levelsArg != null
											? Localization.Format(Resources.ArgumentIsInvalid, levelsArg.Value)
											: Localization.Format(Resources.Expression_InvalidFunctionCallType, "FiscalBinByDateTime");
				}
			}

			return levels;
		}
	}

	/// <summary>
	/// Normalizes arguments of NavigatePeriod and FiscalBinByDateTime calls, using the type-check
	/// context to resolve hierarchies and data properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RewriteMethodArgumentsVisitor : ParsedCreator {
		private readonly QualifiedTypeCheckContext context;
		/// <summary>
		/// One list shared by this visitor and every creator it spawns, so Error reports all
		/// problems found in the tree.
		/// </summary>
		private readonly List<string> errors;

		public RewriteMethodArgumentsVisitor(QualifiedTypeCheckContext context)
			: this(context, new List<string>()) {
		}

		private RewriteMethodArgumentsVisitor(QualifiedTypeCheckContext context, List<string> errors) {
			this.context = context;
			this.errors = errors;
		}

		public string Error {
			get {
				return string.Join(Environment.NewLine, errors);
			}
		}

		/// <summary>
		/// Enables visiting of post-aggregation expressions, so calls there are rewritten too.
		/// </summary>
		protected override bool VisitPostAggreagationExpression {
			get {
				return true;
			}
		}

		/// <summary>
		/// Passes the same context and error list, so nested visitors add to one shared error set.
		/// </summary>
		public override ParsedCreator GetNewCreator() {
			return new RewriteMethodArgumentsVisitor(context, errors);
		}

		/// <summary>
		/// Only the two named functions are rewritten; a null result from either helper keeps the
		/// original call.
		/// </summary>
		protected override ParsedSqlAst Replace(ParsedFunctionCall old) {
			var oldArguments = old.Arguments;

			ImmutableList<ParsedSelectItem> newArguments;
			if ("NavigatePeriod".Equals(old.FunctionName, StringComparison.OrdinalIgnoreCase)) {
				newArguments = RewriteNavigatePeriodArguments(oldArguments.Expressions);
			} else if ("FiscalBinByDateTime".Equals(old.FunctionName, StringComparison.OrdinalIgnoreCase)) {
				newArguments = RewriteFiscalBinByDateTimeMethodArguments(oldArguments.Expressions);
			} else
				return old;

			// The rebuilt argument list has no layout entries; the remaining call layout is copied
			// from the old node.
			return newArguments == null ? old : new ParsedFunctionCall(old.Namespace, old.FunctionName, old.LeftParenLayout, old.DistinctLayout,
						new ParsedExpressionList<ParsedSelectItem>(newArguments, ImmutableList<ASTLayoutInformation>.Empty), old.RightParenLayout, old.OverExpressions,
						old.OverLayout, old.Alias, old.LayoutInformation, old.Cache, old.DisableOverOptimizations);
		} //end overridden function Replace

		/// <summary>
		/// Returns how many levels a level argument sits above the leaf, or -1 if a name is
		/// unknown. Example: levels Year, Quarter, Month and "Quarter" checks Month (i=0), then
		/// Quarter (i=1), and returns 1.
		/// </summary>
		private static int GetDistanceFromLeaf(List<string> levels, ParsedSelectItem arg) {
			var stringArg = arg as ParsedConstant<string>;
			if (stringArg != null) {
				for (var i = 0; i < levels.Count; i++) {
					var levelName = stringArg.Value;
					// Reading from the end makes index 0 the leaf level.
					var expectedValue = levels[levels.Count - i - 1]; //Backwards indexing
					if (levelName.Equals(expectedValue, StringComparison.OrdinalIgnoreCase)) {
						return i;
					}

					//Otherwise we might have the case where the hierarchy level is specified in the short form
					if (("Fiscal" + levelName).Equals(expectedValue, StringComparison.OrdinalIgnoreCase)) {
						return i;
					}
				} //end for ilevels
			} else {
				// Non-string arguments are cast to an integer constant and returned as given;
				// callers check the argument type first, since this cast throws otherwise.
				var intArg = (ParsedConstant<int>) arg;
				return intArg.Value;
			} //end if arg is string

			return -1;
		} //end static function GetDistanceFromLeaf

		/// <summary>
		/// Change FiscalBinByDateTime from having a fiscal start data argument without a NULL first to
		/// a fiscalYearOffset without NULL first.
		/// </summary>
		/// <param name="oldArguments">The current set of arguments</param>
		/// <returns>The new list of arguments, or null if we couldn't finish the rewrite.</returns>
		private ImmutableList<ParsedSelectItem> RewriteFiscalBinByDateTimeMethodArguments(ImmutableList<ParsedSelectItem> oldArguments) {
			// Only the exact three-argument form is rewritten; other counts keep the call
			// unchanged.
			if (oldArguments.Count != 3)
				return null;
			var newArguments = new ImmutableListBuilder<ParsedSelectItem>(new[] { oldArguments[0], oldArguments[1], oldArguments[2] });
			IDataProperty start;
			// The offset is appended only if the property is registered; otherwise a copy of the
			// same three arguments is returned.
			if (context.PropertyRegistry.TryGetProperty(DataPropertyClass.Analysis, "FiscalYearOffset", out start)) {
				// The property value is unboxed as an int, so a non-int value would throw.
				var constant = ParsedSelectItem.Constant((int)start.Value, DataType.Integer);
				newArguments.Add(constant);
			}
			return newArguments.Build();
		}

		/// <summary>
		/// Changes level names to indexes.
		/// </summary>
		/// <param name="oldArguments">The current set of arguments</param>
		/// <returns>The new list of arguments, or null if we couldn't finish the rewrite.</returns>
		private ImmutableList<ParsedSelectItem> RewriteNavigatePeriodArguments(ImmutableList<ParsedSelectItem> oldArguments) {
			// With fewer than three arguments the call is left untouched and no error is added.
			if (oldArguments.Count < 3)
				return null; //Nothing more we can do

			var firstArgumentFunctionCall = oldArguments[0] as ParsedFunctionCall;
			// These two function names make the rewrite skip silently, leaving the original call
			// in place.
			if (firstArgumentFunctionCall != null) {
				//Some functions their hierarchy when running js compiling, lets skip those and do what we can
				if ("Hierarchy550BC684".Equals(firstArgumentFunctionCall.FunctionName, StringComparison.OrdinalIgnoreCase) || "ThenExpressionHierarchy550BC684".Equals(firstArgumentFunctionCall.FunctionName, StringComparison.OrdinalIgnoreCase))
					return null;
			}

			var newArguments = new ImmutableListBuilder<ParsedSelectItem>();
			var hierarchyObject = oldArguments[0] as ParsedHierarchyObject;

			// A first argument that is not a hierarchy object is reported as an error, and the
			// call is left unchanged.
			if (hierarchyObject == null) {
				var error = Localization.Format(Resources.ConfigurationError_NavigatePeriod_FirstArgumentIsNotAHierarchy, "NavigatePeriod");
				errors.Add(error);
				return null;
			}

			newArguments.Add(oldArguments[0]);

			QualifiedTypeCheckContext.HierarchyEntry hierarchyEntry;
			// Axis hierarchies are resolved by name alone; data table hierarchies use the full
			// qualified name. A failed lookup records an invalid-hierarchy error.
			if (hierarchyObject.IsAxisHierarchy) {
				if (!context.TryGetAxisHierarchyEntry(hierarchyObject.Name.Name, out hierarchyEntry)) {
					var error = Localization.Format(Resources.ConfigurationError_NavigatePeriod_InvalidHierarchy, "NavigatePeriod", hierarchyObject.Name.Name);
					errors.Add(error);
					return null;
				}
			} else {
				if (!context.TryGetValidDataTableHierarchyEntry(hierarchyObject.Name, out hierarchyEntry)) {
					var error = Localization.Format(Resources.ConfigurationError_NavigatePeriod_InvalidHierarchy, "NavigatePeriod", hierarchyObject.Name.Name);
					errors.Add(error);
					return null;
				}
			} //end if type of hierarchy

			// Level names come from the first tuple item of each entry, ordered root to leaf.
			var hierarchyLevels = hierarchyEntry.Levels.Select(l => l.Item1).ToList();
			
			var levelArg = oldArguments[1];
			// A non-constant level argument stops the rewrite without adding an error.
			if (!(levelArg is ParsedConstant<int>) && !(levelArg is ParsedConstant<string>)) {
				return null;
			} //end if level arg type integer

			var distanceFromLeaf = GetDistanceFromLeaf(hierarchyLevels, levelArg);
			if (distanceFromLeaf == -1) {
				var error = Localization.Format(Resources.ConfigurationError_NavigatePeriod_InvalidHierarchyLevel, "NavigatePeriod", hierarchyObject.Name.Name, levelArg, string.Join("', '", hierarchyLevels));
				errors.Add(error);
				return null;
			} //end if distance from leaf not found
			
			//This is safe since levelArg is weak or equal to ParsedConstant<int> constant given it doesnt hit an exception before
			var levelConstant = new ParsedConstant<int>(distanceFromLeaf, DataType.Integer, levelArg.Alias, levelArg.LayoutInformation?.WithoutText());
			newArguments.Add(levelConstant);
			newArguments.Add(oldArguments[2]);

			// With only three arguments, the fourth defaults to the same leaf distance as the
			// level argument.
			if (oldArguments.Count == 3) {
				//We need to add an extra argument (vs. previous default)
				var axis2LevelConstant = ParsedSelectItem.Constant(distanceFromLeaf, DataType.Integer);
				newArguments.Add(axis2LevelConstant);
			} else {
				var axis2LevelArg = oldArguments[3];
				
				//The next element will tell us how to modify resulting axis...

				//Level is a (constant) string, rewrite it into an integer
				var axis2LevelStringArg = axis2LevelArg as ParsedConstant<string>;
				if (axis2LevelStringArg != null) {
					var newOffset = GetDistanceFromLeaf(hierarchyLevels, axis2LevelStringArg);
					if (newOffset == -1) {
						var error = Localization.Format(Resources.ConfigurationError_NavigatePeriod_InvalidHierarchyLevel, "NavigatePeriod", hierarchyObject.Name.Name, axis2LevelArg, string.Join("', '", hierarchyLevels));
						errors.Add(error);
						return null;
					} //end if distance from leaf not found

					// A named fourth level becomes a relative offset. Example: levels Year,
					// Quarter, Month, level "Month" (0) and axis level "Year" (2) give 0 - 2 = -2.
					var newArg2 = new ParsedConstant<int>(distanceFromLeaf - newOffset, DataType.Integer, axis2LevelArg.Alias, axis2LevelArg.LayoutInformation?.WithoutText());
					newArguments.Add(newArg2);
				} else {
					// An integer fourth argument is kept as is; any other kind abandons the
					// rewrite without an error. Arguments after the fourth are dropped.
					var axis2LevelIntArg = axis2LevelArg as ParsedConstant<int>;
					if (axis2LevelIntArg == null) {
						return null; //no more evaluations
					}
					newArguments.Add(axis2LevelIntArg);
				} //end if string constant
			} //end if too few operands

			return newArguments.Build();
		}
	} //end internal Visitor class RewriteMethodArgumentsVisitor

	/// <summary>
	/// This visitor changes, for example, "[Feature] = "one" Or [Feature] = "two" Or ((([Feature] = "three") Or ...) Or [Feature] = "ten")"
	/// into "If([Feature] = Null, Null, ExpressionInList([Feature], "one", "two", "three", ..., "ten"))"
	/// where "ExpressionInList" is an unregistered function.
	/// </summary>
	/// <remarks>
	/// The if-function optmizes away the whole test if the dimension is null.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class RewriteDeepExpressionsVisitor : ParsedCreator {
		/// <summary>
		/// One shared null constant is used as the If branch for a null operand.
		/// </summary>
		static readonly ParsedNullConstant NullConstant = new ParsedNullConstant();

		/// <summary>
		/// A fresh instance per nested creator; this visitor keeps no state.
		/// </summary>
		public override ParsedCreator GetNewCreator() {
			return new RewriteDeepExpressionsVisitor();
		}

		/// <summary>
		/// Or chains of equalities are tried first, then And chains of inequalities, which become a
		/// negated In. Anything else gets the default visit.
		/// </summary>
		public override void Visit(ParsedBinaryOperator op) {
			if (TryRewrite(op, "Or", "=", false))
				return;

			if (TryRewrite(op, "And", "<>", true))
				return;

			base.Visit(op);
		}

		/// <summary>
		/// Matches a comparison with the given operator that has a constant on either side. If both
		/// sides are constant, the first is taken as the constant.
		/// </summary>
		private static bool TryMatchComparison(string comparisonOperator, ParsedSelectItem expr, out ParsedSelectItem operandExpr,
																					 out ParsedSelectItem constantExpr) {
			operandExpr = null;
			constantExpr = null;
			var c = expr as ParsedSearchComparisonOperator;
			if (c == null || !c.Operator.Equals(comparisonOperator, StringComparison.OrdinalIgnoreCase))
				return false;

			if (c.First.IsConstant) {
				constantExpr = c.First;
				operandExpr = c.Second;
				return true;
			}

			if (c.Second.IsConstant) {
				constantExpr = c.Second;
				operandExpr = c.First;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Matches a binary operator of the given kind where one side is a constant comparison. The
		/// left side is tried first, and the other side is returned as the rest of the chain.
		/// </summary>
		private static bool TryMatchHeadOfOperatorChain(string binaryOperator, string comparisonOperator, ParsedSelectItem expr, out ParsedSelectItem operandExpr,
																										out ParsedSelectItem constantExpr, out ParsedSelectItem tailExpr) {
			var binOp = expr as ParsedBinaryOperator;
			if (binOp != null && binOp.OperatorSymbol.Equals(binaryOperator, StringComparison.OrdinalIgnoreCase)) {
				if (TryMatchComparison(comparisonOperator, binOp.LeftHandSide, out operandExpr, out constantExpr)) {
					tailExpr = binOp.RightHandSide;
					return true;
				}

				if (TryMatchComparison(comparisonOperator, binOp.RightHandSide, out operandExpr, out constantExpr)) {
					tailExpr = binOp.LeftHandSide;
					return true;
				}
			}

			operandExpr = null;
			constantExpr = null;
			tailExpr = null;
			return false;
		}

		/// <summary>
		/// Collects constants compared against one operand along a chain. Example: ((A=1 Or A=2) Or
		/// A=3) matches A=3 with tail (A=1 Or A=2), the loop takes A=1 with tail A=2, and the final
		/// check takes A=2. The result is In(A, 3, 1, 2) with no tail.
		/// </summary>
		private bool TryRewrite(ParsedBinaryOperator op, string binaryOperator, string comparisonOperator, bool generateNotIn) {
			ParsedSelectItem operandExpr, constExpr, orTail;
			if (!TryMatchHeadOfOperatorChain(binaryOperator, comparisonOperator, op, out operandExpr, out constExpr, out orTail))
				return false;

			Debug.Assert(operandExpr != null);
			Debug.Assert(orTail != null);
			// IsConstant can be true while the node does not expose a data type, so such chains
			// are not rewritten.
			var firstConstExpr = (constExpr as IParsedConstant);
			if (firstConstExpr == null)
				return false;
			var firstConstType = firstConstExpr.DataType;
			var constListBuilder = new ImmutableListBuilder<ParsedSelectItem>(new[] { constExpr });

			// The operand is compared structurally, so each later comparison must refer to the
			// same expression as the first.
			var comparer = new ParsedSqlAstComparer(operandExpr, false, true);

			// We have matched at least one constant comparison. We continue to match constant comparisons
			// and keep on adding them to the constant list.
			var lhs = operandExpr;
			ParsedSelectItem nextTail;
			while (TryMatchHeadOfOperatorChain(binaryOperator, comparisonOperator, orTail, out operandExpr, out constExpr, out nextTail) && comparer.Match(operandExpr)) {
				var isConst = constExpr is IParsedConstant;
				// A constant of a different data type ends the chain there; the rest stays in the
				// tail.
				if (!isConst || (isConst && ((IParsedConstant)constExpr).DataType != firstConstType)) {
					break;
				}
				constListBuilder.Add(constExpr);
				orTail = nextTail;
			}

			// In the case that we have at least 2 matches at this point, the last const expression may not have matched
			// a pair, so we need to check it once more.
			if (TryMatchComparison(comparisonOperator, orTail, out operandExpr, out constExpr) && comparer.Match(operandExpr)) {
				var isConst = constExpr is IParsedConstant;
				if (isConst && ((IParsedConstant)constExpr).DataType == firstConstType) {
					constListBuilder.Add(constExpr);
					orTail = null;	// Means that this is the last one.
				}
			}
			
			// Chains of fewer than three constants are left to the default visit.
			if (constListBuilder.Count < 3)
				return false;

			var inComp = new ParsedInComparison(lhs, constListBuilder.Build(), generateNotIn, op.Alias, op.LayoutInformation);
			var notNull = new ParsedNullComparison(lhs, false);
			// The In comparison is wrapped in If with a null comparison on the operand and a Null
			// branch, keeping the rewritten node's alias.
			ParsedSelectItem innerIfFunction = ParsedSelectItem.FunctionCall("If", new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { notNull, NullConstant, inComp }), op.Alias, null);

			// Any unmatched remainder is visited recursively and rejoined with the same operator,
			// so later chains in it can also be rewritten.
			if (orTail != null) {
				var newTail = VisitChild(orTail);
				innerIfFunction = new ParsedBinaryOperator(binaryOperator, innerIfFunction, newTail, op.Alias, op.LayoutInformation);
			}
			
			Result = innerIfFunction;
			return true;
		}
	} //end internal class RewriteDeepExpressionsVisitor
}
