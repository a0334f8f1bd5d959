/*
 * Holds the state shared by a sequence of matchers while they pair target columns with input
 * columns. The constructor turns the target and input samples into DataColumnSignature sets
 * filtered by the caller's predicate, leaves out the target's existing origin column and records
 * each signature's ColumnOrigin. Matchers read NonMatchingTarget and NonMatchingInput and report
 * results through AddNewMatches, which moves pairs into Match and removes them from both sets, so
 * later matchers only see what is left. Data samples for either side are fetched on demand under a
 * timeout and cached per LoadingView.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;




namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// The context for a Matcher. Used to store result from previously run matchers as well as utility methods and variables.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MatcherContext
	{
		private readonly LoadingView target;
		private readonly AddDataInput input;
		private readonly NotificationService notificationService;
		private readonly Dictionary<DataColumnSignature, DataColumnSignature> match;
		private readonly HashSet<DataColumnSignature> nonMatchingTarget;
		private readonly HashSet<DataColumnSignature> nonMatchingInput;
		private readonly Dictionary<DataColumnSignature, ColumnOrigin> targetSignaturesToOrigins;
		private readonly Dictionary<DataColumnSignature, ColumnOrigin> inputSignaturesToOrigins;
		private readonly string existingOriginColumn;
		private readonly int inputColumnCount;
		private readonly int targetColumnCount;
		private readonly Func<DataType, DataType, bool> relaxedDataTypeMatcher;
		private readonly int minConfidence;
		/// <summary>
		/// Supplied by the caller and filled by TryGetDataSample, so fetched samples are reused
		/// wherever the same dictionary is passed in.
		/// </summary>
		private readonly Dictionary<LoadingView, CxxViewResult> dataSamplesCache;
		private readonly int sampleTimeout;
		/// <summary>
		/// Set at most once to a non-null value; see the setters.
		/// </summary>
		private string originalValue;
		private string newValue;
		private Action<AddRowsSettings, DataColumnProducer> beforeExecution;

		/// <summary>
		/// The PromptService through which prompting capability can be reached.
		/// </summary>
		private readonly PromptService promptService;

		public MatcherContext(
			LoadingView target,
			CxxViewResult targetSample,
			AddDataInput input,
			CxxViewResult inputSample,
			NotificationService notificationService,
			Predicate<DataColumnSignature> isAllowedMatchingColumn,
			Func<DataType, DataType, bool> relaxedDataTypeMatcher,
			int minConfidence,
			Dictionary<LoadingView, CxxViewResult> dataSamplesCache,
			int sampleTimeout,
			PromptService promptService)
		{
			this.target = target;
			this.input = input;
			this.notificationService = notificationService;
			this.relaxedDataTypeMatcher = relaxedDataTypeMatcher;
			this.minConfidence = minConfidence;
			this.dataSamplesCache = dataSamplesCache;
			this.sampleTimeout = sampleTimeout;
			this.promptService = promptService;
			// existingOriginColumn ends up null when the target has none, and a string compared
			// with null through Equals gives false, so then no target column is skipped.
			if (!target.TryGetAddRowsOriginColumn(out this.existingOriginColumn))
			{
				this.existingOriginColumn = null;
			}

			this.match = new Dictionary<DataColumnSignature, DataColumnSignature>();
			this.nonMatchingTarget = new HashSet<DataColumnSignature>();
			this.nonMatchingInput = new HashSet<DataColumnSignature>();
			// Counts every sample column, including the skipped origin column and columns that the
			// predicate rejects.
			this.targetColumnCount = targetSample.Columns.Count;
			this.targetSignaturesToOrigins = new Dictionary<DataColumnSignature, ColumnOrigin>();
			foreach (CxxDataColumn targetColumn in targetSample.Columns)
			{
				if (targetColumn.Properties.Name.Equals(this.existingOriginColumn, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				DataColumnSignature targetSignature = new DataColumnSignature(targetColumn);
				if (isAllowedMatchingColumn(targetSignature))
				{
					this.nonMatchingTarget.Add(targetSignature);
					this.targetSignaturesToOrigins.Add(targetSignature, targetColumn.ColumnOrigin);
				}
			}

			// Taken from the sample view's column ids rather than from the filtered signature set.
			this.inputColumnCount = inputSample.View.ColumnIds.Count;
			this.inputSignaturesToOrigins = new Dictionary<DataColumnSignature, ColumnOrigin>();
			foreach (CxxDataColumn inputColumn in inputSample.Columns)
			{
				DataColumnSignature inputSignature = new DataColumnSignature(inputColumn);
				if (isAllowedMatchingColumn(inputSignature))
				{
					this.nonMatchingInput.Add(inputSignature);
					this.inputSignaturesToOrigins.Add(inputSignature, inputColumn.ColumnOrigin);
				}
			}
		}

		/// <summary>
		/// <strong>Note:</strong> Currently only one matcher can set this (ie could override default text).
		/// </summary>
		public string OriginalValue
		{
			get
			{
				return this.originalValue;
			}
			set
			{
				// Only an earlier non-null value blocks the setter, so null may be assigned any
				// number of times.
				if (this.originalValue != null)
				{
					throw ExceptionHelper.InvalidOperation("Currently only one matcher can set non-default original value");
				}

				this.originalValue = value;
			}
		}
		/// <summary>
		/// <strong>Note:</strong> Currently only one matcher can set this (ie could override default text).
		/// </summary>
		public string NewValue
		{
			get
			{
				return this.newValue;
			}
			set
			{
				if (this.newValue != null)
				{
					throw ExceptionHelper.InvalidOperation("Currently only one matcher can set non-default new value");
				}

				this.newValue = value;
			}
		}

		public CxxViewResult TryGetInputData()
		{
			return this.TryGetDataSample(this.input.GetLoadingView());
		}

		/// <summary>
		/// Returns the cached sample when one exists; otherwise it asks for at least the first 8192
		/// rows, limited to that count, under sampleTimeout. resultView is assigned only inside the
		/// action handed back to WithTimeOut, and whatever value it holds afterwards is cached, so
		/// a later call for the same view does not fetch again.
		/// </summary>
		private CxxViewResult TryGetDataSample(LoadingView loadingView)
		{
			if (this.dataSamplesCache.TryGetValue(loadingView, out CxxViewResult resultView))
			{
				return resultView;
			}

			AsyncExecutor.Execute(
				this.promptService,
				t =>
				{
					DataRecommendationEngine.WithTimeOut(
					this.sampleTimeout,
					token =>
					{
						var getViewResult = loadingView.GetAtLeastFirstNRowsViewOrNullOnException(t, 8192, LoadingViewRequestOptions.LimitToRequestedRowCount | LoadingViewRequestOptions.AllowArbitraryRowValues, token);
						return () => resultView = getViewResult.Result;
					});
				});

			this.dataSamplesCache.Add(loadingView, resultView);
			return resultView;
		}

		public CxxViewResult TryGetTargetData()
		{
			return this.TryGetDataSample(this.target);
		}

		public Action<AddRowsSettings, DataColumnProducer> BeforeExecution
		{
			get
			{
				return this.beforeExecution;
			}
		}

		/// <summary>
		/// Replaces any earlier action instead of chaining to it.
		/// </summary>
		public void ReplaceBeforeExecutionAction(Action<AddRowsSettings, DataColumnProducer> newAction)
		{
			this.beforeExecution = newAction;
		}

		public string TargetSuggestedOriginColumnName
		{
			get
			{
				return this.target.SuggestedOriginColumnName;
			}
		}

		public string InputDisplayName
		{
			get
			{
				return this.input.DisplayName;
			}
		}

		public Dictionary<DataColumnSignature, DataColumnSignature> Match
		{
			get
			{
				return this.match;
			}
		}
		public HashSet<DataColumnSignature> NonMatchingTarget
		{
			get
			{
				return this.nonMatchingTarget;
			}
		}

		public HashSet<DataColumnSignature> NonMatchingInput
		{
			get
			{
				return this.nonMatchingInput;
			}
		}

		public string ExistingOriginColumn
		{
			get
			{
				return this.existingOriginColumn;
			}
		}
		public int InputColumnCount
		{
			get
			{
				return this.inputColumnCount;
			}
		}
		public NotificationService NotificationService
		{
			get
			{
				return this.notificationService;
			}
		}

		public Func<DataType, DataType, bool> RelaxedDataTypeMatcher
		{
			get
			{
				return this.relaxedDataTypeMatcher;
			}
		}

		public int TargetColumnCount
		{
			get
			{
				return this.targetColumnCount;
			}
		}

		public int MinConfidence
		{
			get
			{
				return this.minConfidence;
			}
		}

		public Dictionary<DataColumnSignature, ColumnOrigin> TargetSignaturesToOrigins
		{
			get
			{
				return this.targetSignaturesToOrigins;
			}
		}

		public Dictionary<DataColumnSignature, ColumnOrigin> InputSignaturesToOrigins
		{
			get
			{
				return this.inputSignaturesToOrigins;
			}
		}

		/// <summary>
		/// Keys are target-side signatures and values input-side ones; Dictionary.Add throws if a
		/// key is already in Match, and each pair removed from the sets becomes invisible to later
		/// matchers.
		/// </summary>
		public void AddNewMatches(Dictionary<DataColumnSignature, DataColumnSignature> newMatches)
		{
			foreach (var pair in newMatches)
			{
				this.match.Add(pair.Key, pair.Value);
				this.nonMatchingTarget.Remove(pair.Key);
				this.nonMatchingInput.Remove(pair.Value);
			}
		}
	}
}
