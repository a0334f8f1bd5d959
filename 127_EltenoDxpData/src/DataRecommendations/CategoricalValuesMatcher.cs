using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// Matches output rows by considering the distinct values in output columns
	/// and input columns. If the even control the output and input both use the same
	/// values (especially a low amount of distinct values) it is likely that it is the same
	/// source column. 
	/// </summary>
	internal sealed class CategoricalValuesMatcher : RowsMatcher
	{
		private readonly CxxSession session;

		private readonly GlobalMethodRegistry globalMethodRegistry;

		private readonly DataManager dataManager;

		public CategoricalValuesMatcher(CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataManager dataManager)
		{
			this.session = session;
			this.globalMethodRegistry = globalMethodRegistry;
			this.dataManager = dataManager;
		}

		/// <summary>
		/// Helper function to determining if we can ever reach the min confidence level
		/// by matching up nonmatching input columns with nonmatching output columns.
		/// If the count of found matches + the maximumly possible extra matches still
		/// don't reach or go beyond the min confidence level, we can stop looking for matches
		/// in this matcher.
		/// </summary>
		/// <param name="context">The current matcher context</param>
		/// <param name="maxMatches">The amount of nonmatching input or target columns.</param>
		/// <returns><c>true</c> if we can not reach min confidence, otherwise <c>false</c>.</returns>
		private static bool CannotReachMinConfidence(MatcherContext context, int maxMatches)
		{
			// All the matches we found + the max possible extra matches this matcher can still find
			double extraMatches = context.Match.Count + maxMatches;

			// The output origin column will never get matched since the origin values are unique per row of output actions
			double outputDenominator = context.TargetColumnCount - (string.IsNullOrEmpty(context.ExistingOriginColumn) ? 0 : 1);

			// The best possible confidence we can reach by using this matcher
			ushort bestConfidenceUsingThisMatcher = (ushort)((100.0 * (extraMatches / outputDenominator + extraMatches / context.InputColumnCount)) / 2.0);
			// The cast truncates toward zero, so the bound is rounded down before it is compared
			// with the minimum.
			return bestConfidenceUsingThisMatcher < context.MinConfidence;
		}

		/// <inheritdoc/>
		public override Dictionary<DataColumnSignature, DataColumnSignature> Match(MatcherContext context)
		{
			// Gather string columns from input
			List<DataColumnSignature> nonMatchingOutput = new List<DataColumnSignature>(); // The output columns not yet matched
			List<DataColumnSignature> nonMatchingInput = new List<DataColumnSignature>(); // The input columns not yet matched

			// Only consider string and binary columns. Other columns are assumed to be IDs or other high unique value crap
			HashSet<DataType> consideredTypes = new HashSet<DataType>();
			consideredTypes.Add(DataType.String);
			consideredTypes.Add(DataType.Binary);
			foreach (DataColumnSignature columnSignature in context.NonMatchingInput)
			{
				if (consideredTypes.Contains(columnSignature.DataType))
				{
					nonMatchingInput.Add(columnSignature);
				}
			}

			// The bound is checked with the input count first, so no output columns and no data
			// are read when the input alone already rules out a useful result.
			if (nonMatchingInput.Count == 0 || CannotReachMinConfidence(context, nonMatchingInput.Count))
			{
				return new Dictionary<DataColumnSignature, DataColumnSignature>();
			}

			// Gather string columns in output
			foreach (DataColumnSignature columnSignature in context.NonMatchingTarget)
			{
				if (consideredTypes.Contains(columnSignature.DataType))
				{
					nonMatchingOutput.Add(columnSignature);
				}
			}

			// The bound is checked again with the output count, because the smaller of the two
			// lists limits how many pairs are possible.
			if (nonMatchingOutput.Count == 0 || CannotReachMinConfidence(context, nonMatchingOutput.Count))
			{
				return new Dictionary<DataColumnSignature, DataColumnSignature>();
			}

			// Compute detail cardinality of the input columns
			CxxViewResult inputViewResult = context.TryGetInputData();
			// Without input data no distinct counts can be computed, so no columns are matched
			// instead of failing.
			if (inputViewResult == null)
			{
				return new Dictionary<DataColumnSignature, DataColumnSignature>();
			}
			CxxCreateViewResult inputView = inputViewResult.View;
			// Ignore marking filters on input since column signatures already contain origins:
			DataRowCursorBuilder inputDataRowCursorBuilder = new DataRowCursorBuilder(inputView, new ResultProperties(), dataManager.Properties, globalMethodRegistry, session);
			List<ExpressionCursor<int>> inputUniqueCountCursors = new List<ExpressionCursor<int>>();
			foreach (var inputSignature in nonMatchingInput)
			{
				// Each cursor yields one value, the distinct count of its column, and the cursor
				// at index i belongs to nonMatchingInput[i].
				inputUniqueCountCursors.Add(
					inputDataRowCursorBuilder.Create<int>(
							ExpressionCursorBuilder.UniqueCount(
								ExpressionCursorBuilder.Column(inputSignature.DataType, new Expressions.QualifiedName(inputSignature.Name, inputView.ViewName), context.InputSignaturesToOrigins[inputSignature]))));
				// We don't use the marking filters for this view so we don't need to get the LockHandle.
			}

			// Compute detail cardinality of the output columns
			CxxViewResult outputViewResult = context.TryGetTargetData();
			if (outputViewResult == null)
			{
				return new Dictionary<DataColumnSignature, DataColumnSignature>();
			}
			CxxCreateViewResult outputView = outputViewResult.View;
			// Ignore marking filters on output since column signatures already contain origins:
			List<ExpressionCursor<int>> outputUniqueCountCursors = new List<ExpressionCursor<int>>();
			var outputDataRowCursorBuilder = new DataRowCursorBuilder(outputView, new ResultProperties(), dataManager.Properties, globalMethodRegistry, session);
			foreach (var outputSignature in nonMatchingOutput)
			{
				outputUniqueCountCursors.Add(
					outputDataRowCursorBuilder.Create<int>(
							ExpressionCursorBuilder.UniqueCount(
								ExpressionCursorBuilder.Column(outputSignature.DataType, new Expressions.QualifiedName(outputSignature.Name, outputView.ViewName), context.TargetSignaturesToOrigins[outputSignature]))));
				// We don't use the marking filters for this view so we don't need to get the LockHandle.
			}

			// Create candidates of columns, that have a low enough guaranteed minimum mismatch in their distinct counts.
			// Guaranteed minimum mismatch % is computing how large % either the input or target view has more distinct
			// values than the other view.

			/// It is possible the input and output have the same exact distinct values even though they are
			/// different columns, e.g. importing the categories in two different columns. It is also likely that the
			/// input has a superset of the values in the input. 
		 	/// We want to favor that the input is a subset of the output, 
			/// so that we don't match e.g. a column "genes" and a column "cancers" from the input to one column in the output
			/// only because it happened to contain all the values in the input.
			SortedSet<MatchCandidate> candidates = new SortedSet<MatchCandidate>(CandidateComparer.Default);
			using (DataRowCursor2 outputCursor = outputDataRowCursorBuilder.Build())
			using (DataRowCursor2 inputCursor = inputDataRowCursorBuilder.Build())
			{
				// The unique count cursors aggregate over the whole view, so one MoveNext on each
				// built cursor makes every count available.
				outputCursor.MoveNext();
				inputCursor.MoveNext();
				for (int out_i = 0; out_i < outputUniqueCountCursors.Count; out_i++)
				{
					for (int in_i = 0; in_i < inputUniqueCountCursors.Count; in_i++)
					{
						// Only columns of the same data type and compatible content type are
						// compared, so string columns never pair with binary ones.
						if (nonMatchingOutput[out_i].DataType == nonMatchingInput[in_i].DataType &&
							RowsMatcher.ContentTypeMatch(nonMatchingOutput[out_i], nonMatchingInput[in_i]))
						{
							int outColumnDistinctValues = outputUniqueCountCursors[out_i].CurrentValue;
							int inColumnDistinctValues = inputUniqueCountCursors[in_i].CurrentValue;

							double mismatch = 0;
							// We care more about the input being a subset of the output than the other
							// way around, since the output is used to match many different inputs.
							if (outColumnDistinctValues < inColumnDistinctValues)
							{
								// The mismatch is the share of the larger distinct count that the
								// smaller one cannot cover, and two columns with different counts
								// can never match better than this. Example: 10 input values
								// against 8 output values gives 2/10 = 0.2.
								mismatch = (double)(inColumnDistinctValues - outColumnDistinctValues) / (double)inColumnDistinctValues;
							}
							else
							{
								mismatch = (double)(outColumnDistinctValues - inColumnDistinctValues) / (double)outColumnDistinctValues;
							}

							// A candidate is kept only when it covers at least 60% of the larger
							// distinct count, and the same 0.4 limit applies later to the actual
							// mismatch.
							if (mismatch <= 0.4)
							{
								candidates.Add(new MatchCandidate(nonMatchingOutput[out_i], outColumnDistinctValues, nonMatchingInput[in_i], inColumnDistinctValues, mismatch));
							}
						}
					}
				}
			}

			// candidates now has potential matches sorted on smallest minimum mismatch first.

			// For those matches, we need to compute the actual mismatch for column pairs
			// with a small minimum mismatch. We do this by computing the actual mismatch 
			// per potential pair to avoid matching every input and ouput column with cardinality N x M.
			// The matchers work on column signatures, so we will only match columns from the same source anyways.

			// Build matches in descending order of confidence to avoid matching
			// a column to one that is not the best match. This also allows us to stop trying to find
			// matches when we reach a confidence level below the lowest that we want to accept and
			// we will not find any good matches.

			Dictionary<DataColumnSignature, DataColumnSignature> result = new Dictionary<DataColumnSignature, DataColumnSignature>();

			// The type check context and metadata cover both views, because every union query
			// built below reads from the output view and the input view.
			QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(outputView, dataManager.Properties, globalMethodRegistry, session);
			typeCheckContext.Add(inputView);

			MetadataBuilder metadataBuilder = new MetadataBuilder(dataManager.Properties);
			metadataBuilder.Add(session, globalMethodRegistry, inputView, null);
			metadataBuilder.Add(session, globalMethodRegistry, outputView, null);
			var metadata = metadataBuilder.Build();

			// The union of both columns counts the distinct values they have together. Example: 8
			// target values, 10 input values and 12 together give max((12-8)/10, (12-10)/8) =
			// max(0.4, 0.25) = 0.4.
			double ComputeActualMismatch(string targetName, ColumnOrigin targetOrigin, int targetDistinctValueCount, string inputName, ColumnOrigin inputOrigin, int inputDistinctValueCount)
			{
				// Compute the mismatch in matching column name and origin
				// Def UnionAll(output_data, inputdata).
				// Then match rows
				var v1 = ParsedSelectItem.Column(new QualifiedName(targetName, "T"));
				var v2 = ParsedSelectItem.Column(new QualifiedName(inputName, "I"));
				var union = new ParsedUnionDefinition(
					ParsedSelectStatement.Select(v1).From(outputView.ViewName, "T").AsSubQuery("T"),
					ParsedSelectStatement.Select(v2).From(inputView.ViewName, "I").AsSubQuery("I"),
					InternalUnionType.UnionAll,
					new ImmutableList<ParsedSelectItem>(v1),
					new ImmutableList<ParsedSelectItem>(v2),
					new ImmutableList<ParsedAlias>(new ParsedAlias("R")),
					new ParsedAlias("U"));

				// Query SELECT R.*, COUNT(DISTINCT R.U) AS U FROM (UNION U) AS R GROUP BY R.* ORDER BY U
				// Select R, countdistinct(R.U) as R where output.U == R.U
				// 
				var subQuery = ParsedSelectItem.UniqueCount(ParsedSelectItem.Column(new QualifiedName("R", "U")), new ParsedAlias("R"));
				var query = new ParsedSelectStatement(new ParsedSelectClause(new ImmutableList<ParsedSelectItem>(subQuery)), new ParsedFromClause(union, ImmutableList<ParsedUnpivotExpression>.Empty));

				CxxCreateViewResult groupedTargetView = CxxCreateViewResult.Create(CreateViewExpressionParsed.Create("U", new QueryExpressionParsed(query)).CreateTypecheckedExpression(typeCheckContext, outputView.ViewName), metadata, session);

				var groupedTargetCursorBuilder = new DataRowCursorBuilder(groupedTargetView, new ResultProperties(), dataManager.Properties, globalMethodRegistry, session);
				var distinctCountCursor = groupedTargetCursorBuilder.Create<int>(ExpressionCursorBuilder.Column<int>(new QualifiedName("R", "U"), ColumnOrigin.Combine(targetOrigin, inputOrigin)));
				double mismatch = 0;
				using (DataRowCursor2 cursor = groupedTargetCursorBuilder.Build())
				{
					cursor.MoveNext();

					// Missing distinct values cant be matching since there were zero matching columns.
					// Additional distinct values means one input has more distinct values than output,
					// so those additional distinct values are not matched.
					double mismatchToInput = (double)(distinctCountCursor.CurrentValue - targetDistinctValueCount) / (double)inputDistinctValueCount;
					double mismatchToTarget = (double)(distinctCountCursor.CurrentValue - inputDistinctValueCount) / (double)targetDistinctValueCount;
					mismatch = Math.Max(mismatchToInput, mismatchToTarget);
				}

				// Each temporary grouped view is removed from the session once it has been read,
				// so the session does not collect one table per evaluated candidate.
				session.ColumnManager.Tables.Remove(groupedTargetView.ViewId);
				return mismatch;
			}

			Dictionary<DataColumnSignature, SortedSet<MatchCandidate>> targetMatchingInputSignaturesCandidates = new Dictionary<DataColumnSignature, SortedSet<MatchCandidate>>();
			SortedSet<MatchCandidate> bestCandidatesQueue = new SortedSet<MatchCandidate>(CandidateComparer.Default);
			while (candidates.Count > 0)
			{
				MatchCandidate highestConfidenceCandidate = candidates.Min; // Get candidate with smallest mismatch.
				candidates.Remove(highestConfidenceCandidate);
				SortedSet<MatchCandidate> matchesForThisTargetSignature;
				// A candidate is skipped only when its target already has an accepted match whose
				// mismatch is no larger than this candidate's guaranteed lower bound, so it cannot
				// win.
				if (targetMatchingInputSignaturesCandidates.TryGetValue(highestConfidenceCandidate.Target, out matchesForThisTargetSignature) &&
					matchesForThisTargetSignature.Min.GuaranteedMismatch <= highestConfidenceCandidate.GuaranteedMismatch)
				{
					// Skip candidates of target signature if we already have a better match: 
					// This is an optimization:
					// Since we are iterating over the guaranteed mismatches in sorted order and adding them
					// to the list of potential matches one by one, we don't need to compute the actual mismatch
					// if the candidate of the target has a larger guaranteed mismatch than one of the candidates
					// we've already looked at. We are looking at them in descending order anyways, so we know
					// we will not use this candidate either way.
					continue;
				}

				double mismatch = ComputeActualMismatch(highestConfidenceCandidate.Target.Name, context.TargetSignaturesToOrigins[highestConfidenceCandidate.Target], highestConfidenceCandidate.TargetUniqueCount, highestConfidenceCandidate.Input.Name, context.InputSignaturesToOrigins[highestConfidenceCandidate.Input], highestConfidenceCandidate.InputUniqueCount);
				if (mismatch <= 0.4)
				{
					// The candidate is rebuilt with its actual mismatch so that the queue and the
					// per target set sort by the real value and not by the bound.
					MatchCandidate matchWithActualMismatch = new MatchCandidate(highestConfidenceCandidate.Target, highestConfidenceCandidate.TargetUniqueCount, highestConfidenceCandidate.Input, highestConfidenceCandidate.InputUniqueCount, mismatch);
					if (matchesForThisTargetSignature == null)
					{
						matchesForThisTargetSignature = new SortedSet<MatchCandidate>(CandidateComparer.Default);
						targetMatchingInputSignaturesCandidates.Add(highestConfidenceCandidate.Target, matchesForThisTargetSignature);
					}
					matchesForThisTargetSignature.Add(matchWithActualMismatch);
					bestCandidatesQueue.Add(matchWithActualMismatch);
				}
			}

			// Signatures are compared by reference, so two equal but distinct signature objects
			// count as different inputs here.
			HashSet<DataColumnSignature> matchedInputSignatures = new HashSet<DataColumnSignature>(ReferenceEqualityComparer<DataColumnSignature>.Default);
			// Work our way from the best candidates to the ones with higher mismatch
			while (bestCandidatesQueue.Count > 0)
			{
				// Pick the best match
				MatchCandidate candidate = bestCandidatesQueue.Min;

				// Have we already matched this input signature?
				if (matchedInputSignatures.Contains(candidate.Input))
				{
					// Yes, continue to next best candidate until all pairs are done.
					bestCandidatesQueue.Remove(candidate);
				}
				else
				{
					// No, this is the best match left, add it to result.
					result.Add(candidate.Target, candidate.Input);

					// Keep track of input columns already matched by adding it to the result ...
					matchedInputSignatures.Add(candidate.Input);

					// Remove all matches for this target, since the target is now matched and they are
					// guaranteed worse matches.
					bestCandidatesQueue.RemoveWhere(targetMatchingInputSignaturesCandidates[candidate.Target].Contains);
				}
			}

			// Great success!
			return result;
		}

		/// <summary>
		/// Represents a chance of matching an input column signatures to a output column signatures
		/// without using representative output data for a given signature.
		/// </summary>
		private sealed class MatchCandidate
		{
			private readonly DataColumnSignature target;

			private readonly int targetUniqueCount;

			private readonly DataColumnSignature input;

			private readonly int inputUniqueCount;

			private readonly double guaranteedMismatch;

			private readonly Guid id;

			public MatchCandidate(DataColumnSignature target, int targetUniqueCount, DataColumnSignature input, int inputUniqueCount, double guaranteedMismatch)
			{
				this.target = target;
				this.targetUniqueCount = targetUniqueCount;
				this.input = input;
				this.inputUniqueCount = inputUniqueCount;
				this.guaranteedMismatch = guaranteedMismatch;
				// A new id for each instance lets the comparer keep candidates whose mismatch is
				// equal, which a sorted set would otherwise merge as duplicates.
				this.id = Guid.NewGuid();
			}

			/// <summary>
			/// The target signature of the match candidate.
			/// </summary>
			public DataColumnSignature Target
			{
				get { return this.target; }
			}

			/// <summary>
			/// The input signature of the match candidate.
			/// </summary>
			public DataColumnSignature Input
			{
				get { return this.input; }
			}

			/// <summary>
			/// The minimum guaranteed mismatch of the candidate.
			/// </summary>
			public double GuaranteedMismatch
			{
				get { return this.guaranteedMismatch; }
			}

			/// <summary>
			/// The count of unique values in the output representive output data.
			/// </summary>
			public int TargetUniqueCount
			{
				get { return targetUniqueCount; }
			}

			/// <summary>
			/// The count of unique values in the representive input data.
			/// </summary>
			public int InputUniqueCount
			{
				get { return inputUniqueCount; }
			}

			/// <summary>
			/// A guid to fix the case where the guaranteed mismatch and signature are equal but you still want to keep both candidates.
			/// <c>ComputeActualMatching</c> can cause this case for equal guaranteed mismatch and origins.
			/// </summary>
			public Guid Id
			{
				get { return id; }
			}
		}
		private sealed class CandidateComparer : IComparer<MatchCandidate>
		{
			public static readonly CandidateComparer Default = new CandidateComparer();

			public int Compare(MatchCandidate x, MatchCandidate y)
			{
				if (x.GuaranteedMismatch < y.GuaranteedMismatch)
				{
					return -1;
				}
				if (x.GuaranteedMismatch > y.GuaranteedMismatch)
				{
					return 1;
				}
				// If the mismatch is not strictly in order, sort based on an id to allow multiple candidates with same mismatch.
				// Since we want to keep multiple candidates with close to similar mismatch and origin values:
				// Example:
				// A mismatch of 0.25 and a mismatch of (999/1000)
				// A mismatch of 0.50 and a mismatch of (500/500)
				// we want to keep both candidates as they could both be the correct match for other values that have not been considered.
				return x.Id.CompareTo(y.Id);
			}
		}
	}
}
