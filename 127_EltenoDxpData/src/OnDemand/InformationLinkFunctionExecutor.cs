/*
 * Runs an on-demand data function backed by an information link. It resolves the link's job spec
 * from the GUID in the function settings, turns the input arguments into a tree of
 * where-parameters through the nested query builder, and binds the query result to the function's
 * single output parameter. The builder resolves columns, named parameters and procedure parameters
 * against the link's cached elements, and its tuple builder joins each row's values into an AND
 * group that is kept as one disjunct. Credential prompts are yielded before the query runs. When
 * Build returns false, an empty data source is queried instead and its reader is tagged IsEmpty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using log4net;

namespace Elteno.Dxp.Data.OnDemand {
	[DoNotUseOutsideAssembly]
	sealed class InformationLinkFunctionExecutor : DataOnDemandFunctionExecutor {

        #region Constants
        /// <summary>
        /// Settings key whose string value is the information link id; GuidConverter turns it into
        /// the Guid used to fetch the job spec.
        /// </summary>
        public const string InformationLinkId = "InformationLinkId";
        #endregion

        #region Static fields

	    private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(InformationLinkFunctionExecutor));

        #endregion

		/// <summary>
		/// Supplies the information-link hooks of the shared where-query builder: lookups against
		/// the link's cached elements, and factories that wrap InformationLinkParameter objects so
		/// the base class can combine them.
		/// </summary>
		private sealed class InformationLinkOnDemandWhereQueryBuilder : DataOnDemandWhereQueryParametersBuilder {
			/// <summary>
			/// The Create* methods below unwrap this by casting, so every wrapper they receive must
			/// be of this type.
			/// </summary>
			private sealed class InformationLinkWhereParameter : WhereParameterWrapper {
				private readonly InformationLinkParameter parameter;

				public InformationLinkWhereParameter(InformationLinkParameter parameter) {
					this.parameter = parameter;
				}

				public InformationLinkParameter Parameter { get { return this.parameter; } }
			}

			/// <summary>
			/// The factory methods cast ExternalDataTypeWrapper arguments back to this type to get
			/// the raw ExternalDataType.
			/// </summary>
			private sealed class InformationLinkExternalDataType : ExternalDataTypeWrapper {
				private readonly ExternalDataType externalType;

				public InformationLinkExternalDataType(ExternalDataType externalType) {
					this.externalType = externalType;
				}

				public ExternalDataType ExternalDataType => this.externalType;

	            public override DataType ToInternalDataType() {
					return DataTypes.ToDataType(this.externalType);
				}

				public override bool IsString() {
					return this.externalType == ExternalDataType.String;
				}
			}

			/// <summary>
			/// Calls must come in the order BeginTuple, any number of AddTupleComponent, then
			/// FinishTuple; a null conjuncts list means no tuple is open. Each finished tuple
			/// becomes one AND composite in disjuncts, e.g. (A=1, B=null) gives "A = 1" and "B is
			/// null" joined by and.
			/// </summary>
			private class InformationLinkFilterParameterBuilder : ITupleFilterParameterBuilder {
				private readonly InformationLinkOnDemandWhereQueryBuilder queryBuilder;
				private IList<WhereParameterWrapper> conjuncts;
				private readonly IList<WhereParameterWrapper> disjuncts = new List<WhereParameterWrapper>();

				public InformationLinkFilterParameterBuilder(InformationLinkOnDemandWhereQueryBuilder queryBuilder) {
					this.queryBuilder = queryBuilder;
				}

				public void BeginTuple() {
					// Starting a tuple while one is still open fails this check.
					Robustness.Validate(conjuncts == null, "FinishTuple has not been called.");

					this.conjuncts = new List<WhereParameterWrapper>();
				}

				public void AddTupleComponent(string columnId, object value, ExternalDataTypeWrapper externalType) {
					Robustness.Validate(conjuncts != null, "BeginTuple has not been called.");

					// A null component becomes an is-null test instead of a single-value equality.
					if (value == null) {
						conjuncts.Add(queryBuilder.CreateFilterParameterIsNull(columnId));
					} else {
						conjuncts.Add(queryBuilder.CreateFilterParameter(ColumnFilterRelation.SetSingleElement, columnId, new[] {value}, externalType));
					}
				}

				public void FinishTuple() {
					Robustness.Validate(conjuncts != null, "BeginTuple has not been called.");

					disjuncts.Add(queryBuilder.CreateCompositeParameter(AndOrExpression.And, conjuncts));
					// Closing the tuple lets the next BeginTuple pass and makes a stray
					// AddTupleComponent fail.
					conjuncts = null;
				}

				public IList<WhereParameterWrapper> GetDisjuncts() {
					return disjuncts;
				}
			}

			/// <summary>
			/// Filled only by PostBuild after a successful build and passed to
			/// InformationLinkDataSource; it stays empty otherwise.
			/// </summary>
			private readonly List<InformationLinkParameter> parameters = new List<InformationLinkParameter>();
			public IList<InformationLinkParameter> Parameters {
				get { return this.parameters; }
			}

			private readonly InformationLinkElement informationLink;
			/// <summary>
			/// Stays false unless the client is online with a known server whose version passes
			/// GetServerParametersSupportNull.
			/// </summary>
			private readonly bool serverParametersSupportNull;
		
			public InformationLinkOnDemandWhereQueryBuilder(List<Pair<InputParameterSettings, DataRowReader>> inputArguments, DataOnDemandMetadata metadata, InformationLinkElement informationLink, ImportContext importContext) : base(inputArguments, metadata, GuidConverter.Convert(informationLink.Id), importContext) {
				this.informationLink = informationLink;

				ConnectivityService connectivityService = importContext.GetService<ConnectivityService>();
				if (connectivityService.IsOnline && connectivityService.Server != null) {
					this.serverParametersSupportNull = GetServerParametersSupportNull(connectivityService.Server.TechnicalVersion);
				}
			}

			/// <summary>
			/// Unwraps each of WrappedParameters by cast, so all of them must come from this
			/// builder's factories.
			/// </summary>
			protected override void PostBuild(bool success) {
				if (success) {
					parameters.AddRange(WrappedParameters.Select(p => ((InformationLinkWhereParameter)p).Parameter));
				}
			}

			/// <summary>
			/// First keeps the id if it names a column element, then looks the column up by name
			/// and returns that element's id, and returns null when neither matches.
			/// </summary>
			protected override string RemapColumnId(string columnId, string columnName) {
				if (ContainsColumn(columnId)) {
					return columnId;
				}
				Log.DebugFormat("Could not find column with ID '{0}'. Looking for column by name '{1}' instead.", columnId, columnName);

				ColumnElement columnElement;
				if (informationLink.CachedElements.TryGetColumnElement(columnName, out columnElement)) {
					Log.DebugFormat("Found column with ID '{0}'.", columnElement.Id);
					return columnElement.Id.ToString();
				}
				Log.DebugFormat("Could not find column '{0}'.", columnName);
				return null;
			}

			/// <summary>
			/// True only when the id maps to a cached element that is a ColumnElement; a procedure
			/// with that GUID gives false.
			/// </summary>
			protected override bool ContainsColumn(string columnId) {
				InformationModelElement node;
				return informationLink.CachedElements.TryGetValue(GuidConverter.Convert(columnId), out node) && node is ColumnElement;
			}

			protected override string EscapeString(string value) {
				return InformationModel.Parameter.EscapeStringValue(value);
			}

			/// <summary>
			/// Throws an argument exception when the id is missing from the cache or names
			/// something other than a column.
			/// </summary>
			protected override ExternalDataTypeWrapper GetColumnDataType(string columnId, string columnName) {
				InformationModelElement columnNode;
				if (informationLink.CachedElements.TryGetValue(GuidConverter.Convert(columnId), out columnNode)) {
					ColumnElement columnElement = columnNode as ColumnElement;
					if (columnElement != null) {
						return new InformationLinkExternalDataType(DataTypes.ConvertToDataSourceDataType(columnElement.DataType));
					}
				}
				throw ExceptionHelper.Argument("{0} is not a valid column element", columnName);
			}

			protected override ExternalDataTypeWrapper GetNamedParameterDataType(string paramName) {
				Parameter param;
				if (informationLink.NamedParameterDefinitions.TryGetValue(paramName, out param)) {
					return new InformationLinkExternalDataType(param.DataType);
				}
				throw ExceptionHelper.Argument("Information link {0} has no named parameter {1}", GuidConverter.Convert(informationLink.Id), paramName);
			}

			protected override bool ContainsNamedParameter(string paramName) {
				return informationLink.NamedParameterDefinitions.ContainsKey(paramName);
			}

			/// <summary>
			/// Indexes without a check, so the name must already be known to exist, as
			/// ContainsNamedParameter reports.
			/// </summary>
			protected override bool NamedParameterAllowsMultipleValues(string paramName) {
				return informationLink.NamedParameterDefinitions[paramName].AllowsMultipleValues;
			}

			protected override bool ContainsProcedure(string procedureId) {
				InformationModelElement procedureNode;
				return informationLink.CachedElements.TryGetValue(GuidConverter.Convert(procedureId), out procedureNode) && procedureNode is ProcedureElement;
			}

			protected override ExternalDataTypeWrapper GetProcedureParameterDataType(string procedureId, string procedureName, string paramName) {
				Parameter procedureParameter = GetProcedureParameter(procedureId, procedureName, paramName);
				return new InformationLinkExternalDataType(procedureParameter.DataType);
			}

			/// <summary>
			/// Older servers make every procedure parameter report non-nullable, whatever its own
			/// Nullable flag says.
			/// </summary>
			protected override bool ProcedureParameterAllowsNull(string procedureId, string procedureName, string paramName) {
				if (!this.serverParametersSupportNull) {
					// Server does not support passing null through an on demand information link referenced parameter
					return false;
				}
				Parameter procedureParameter = GetProcedureParameter(procedureId, procedureName, paramName);
				return procedureParameter.Nullable;
			}

			/// <summary>
			/// Maps the relation to a comparison template with %Column% and %Value% or %Values%
			/// placeholders; SetElement gives an in-list over all values, and any other relation
			/// throws.
			/// </summary>
			protected override WhereParameterWrapper CreateFilterParameter(ColumnFilterRelation relation, string columnId, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType) {
				string comparison;
				switch (relation) {
					case ColumnFilterRelation.SetSingleElement:
						comparison = "%Column% = %Value%";
						break;
					case ColumnFilterRelation.SetElement:
						comparison = "%Column% in (%Values%)";
						break;
					case ColumnFilterRelation.LessThanOrEqualToExpression:
						comparison = "%Column% <= %Value%";
						break;
					case ColumnFilterRelation.GreaterThanOrEqualToExpression:
						comparison = "%Column% >= %Value%";
						break;
					default:
						throw ExceptionHelper.NotImplemented("Relation {0} not implemented.", relation);
				}
				return new InformationLinkWhereParameter(InformationLinkParameter.CreateFilterParameter(GuidConverter.Convert(columnId), comparison, valuesArray, ((InformationLinkExternalDataType) externalColumnExternalType).ExternalDataType));
			}
			
			protected override WhereParameterWrapper CreateFilterParameterIsNull(string columnId) {
				// An is-null test carries no values and no data type.
				return new InformationLinkWhereParameter(InformationLinkParameter.CreateFilterParameter(GuidConverter.Convert(columnId), "%Column% is null", null));
			}

			protected override WhereParameterWrapper CreateNamedParameter(string paramName, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType) {
				return new InformationLinkWhereParameter(InformationLinkParameter.CreateNamedParameter(paramName, valuesArray, ((InformationLinkExternalDataType) externalColumnExternalType).ExternalDataType));
			}

			protected override WhereParameterWrapper CreateReferencedParameter(string procedureId, string paramName, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType) {
				return new InformationLinkWhereParameter(InformationLinkParameter.CreateReferencedParameter(GuidConverter.Convert(procedureId), paramName, valuesArray, ((InformationLinkExternalDataType) externalColumnExternalType).ExternalDataType));
			}

			/// <summary>
			/// Every expression other than And becomes "or".
			/// </summary>
			protected override WhereParameterWrapper CreateCompositeParameter(AndOrExpression expression, IList<WhereParameterWrapper> parameters) {
				List<InformationLinkParameter> parameterList = parameters.Select(p => ((InformationLinkWhereParameter)p).Parameter).ToList();
				return new InformationLinkWhereParameter(InformationLinkParameter.CreateCompositeParameter(expression == AndOrExpression.And ? "and" : "or", parameterList));
			}
			
			/// <summary>
			/// Each call returns a fresh tuple builder with empty disjuncts that creates its
			/// parameters through this query builder.
			/// </summary>
			protected override ITupleFilterParameterBuilder CreateTupleBuilder(ImportContext importContext,  IEnumerable<string> columnIds) {
				return new InformationLinkFilterParameterBuilder(this);
			}

			/// <summary>
			/// Finds the procedure by GUID, then scans its parameters for the first whose
			/// ParameterId equals paramName; a missing parameter and a non-procedure id throw
			/// different messages.
			/// </summary>
			private Parameter GetProcedureParameter(string procedureId, string procedureName, string paramName) {
				InformationModelElement procedureNode;
				if (informationLink.CachedElements.TryGetValue(GuidConverter.Convert(procedureId), out procedureNode)) {
					ProcedureElement procedureElement = procedureNode as ProcedureElement;
					if (procedureElement != null) {
						foreach (Parameter procedureParam in procedureElement.Parameters) {
							if (procedureParam.ParameterId == paramName) {
								return procedureParam;
							}
						}
						throw ExceptionHelper.Argument("Procedure {0} has no parameter {1}", procedureName, paramName);
					}
				}
				throw ExceptionHelper.Argument("{0} is not a valid procedure element", procedureName);
			}

			protected override bool VerifyNamedParameters() {
				return true;
			}

			private static bool GetServerParametersSupportNull(Version version) {
				if (version.Major > 36) return true;
				if (version.Major == 35 && (version.Revision > 410 || version.Minor > 0)) return true;
				if (version.Major == 29 && ((version.Minor == 11 && version.Revision > 620) || version.Minor > 11)) return true;
				if (version.Major == 29 && ((version.Minor == 4 && version.Revision > 260) || (version.Minor > 4 && version.Minor < 10))) return true;
				return false;
			}
		}

		/// <summary>
		/// Being an iterator, none of these steps, including the counter and the offline check, run
		/// until the caller enumerates the result.
		/// </summary>
		public override IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation) {

			CorePerformanceCounters.Data.IncrementOnDemandExecutionCount();

			InternalInformationModelManager internalInformationModelManager = invocation.ImportContext.GetService<InternalInformationModelManager>();
			// A missing model manager is treated as the client being offline.
			if (internalInformationModelManager == null) {
				throw new ImportException("Could not load on-demand data because the client is offline.");
			}

			String informationLinkId = invocation.DataFunctionDefinition.Settings[InformationLinkId];
			
			Guid id = GuidConverter.Convert(informationLinkId);
			Services.ZalviniaSoapServices.JobSpec jobSpec = GetJobSpec(internalInformationModelManager, id);

			var informationLink = new InformationLinkElement(jobSpec);
			var metadata = DataOnDemandMetadata.CreateFromInformationLink(informationLink);
			// Exactly one output is required because SetOutputResult always writes to
			// OutputParameters[0].
			if (invocation.DataFunctionDefinition.OutputParameters.Count != 1) {
				if (Log.IsDebugEnabled) {
					Log.DebugFormat("Unexpected number of output results {0} for connection {1} function.", invocation.DataFunctionDefinition.OutputParameters.Count, informationLink.Id);
				}
				throw ExceptionHelper.InvalidOperation("Unexpected number of output results.");
			}

			var queryBuilder = new InformationLinkOnDemandWhereQueryBuilder(GetInputArguments(invocation, informationLink.Id.ToString()), metadata, informationLink, invocation.ImportContext);
			// Prompts are only requested when the build succeeds; a failed build goes straight to
			// the empty data source.
			if (queryBuilder.Build()) {
				foreach (PromptRequest pr in GetPromptRequests(internalInformationModelManager, jobSpec)) {
					yield return pr;
				}

				Log.Debug("Executing query");

				var dataSource = new InformationLinkDataSource(informationLink, queryBuilder.Parameters);
				SetOutputResult(dataSource, invocation, false);
				// Recorded only on the success path, after the output has been set.
				invocation.ExecutedInformationLinkElement = informationLink;
			} else {
				SetOutputResult(new EmptyInformationLinkDataSource(informationLink, internalInformationModelManager), invocation, true);
			}
		}

		/// <summary>
		/// Offline here yields no prompts, unlike ExecuteFunction, which throws.
		/// </summary>
		public override IEnumerable<PromptRequest> GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition) {
			InternalInformationModelManager internalInformationModelManager = importContext.GetService<InternalInformationModelManager>();
			if (internalInformationModelManager == null) {
				return Array.Empty<PromptRequest>();
			}
			Guid id = GuidConverter.Convert(functionDefinition.Settings[InformationLinkId]);
			Services.ZalviniaSoapServices.JobSpec jobSpec = GetJobSpec(internalInformationModelManager, id);
			return GetPromptRequests(internalInformationModelManager, jobSpec);
		}

		/// <summary>
		/// Each request is yielded before validation, so the caller can answer it and resuming the
		/// enumeration validates that answer; an invalid one throws before the next prompt.
		/// </summary>
		private static IEnumerable<PromptRequest> GetPromptRequests(InternalInformationModelManager internalInformationModelManager, Services.ZalviniaSoapServices.JobSpec jobSpec) {
			var prompts = internalInformationModelManager.GetCredentialsPromptModels(jobSpec, true);
			foreach (var prompt in prompts) {
				var req = new PromptRequest(prompt);
				yield return req;
				req.ValidateAndThrowExceptionIfNecessary();
			}
		}

		/// <summary>
		/// Only InformationModelException is wrapped into an ImportException with a user message;
		/// other exceptions pass through unchanged.
		/// </summary>
		private static Services.ZalviniaSoapServices.JobSpec GetJobSpec(InternalInformationModelManager internalInformationModelManager, Guid informationLinkId) {
			try {
				bool debug = Log.IsDebugEnabled;
				if (debug) {
					Log.DebugFormat(CultureInfo.InvariantCulture, "Getting JobSpec for information link {0}", informationLinkId);
				}
				var jobSpec = internalInformationModelManager.GetJobSpecForId(informationLinkId);
				if (debug) {
					Log.Debug("Finished getting JobSpec");
				}
				return jobSpec;
			} catch (InformationModelException e) {
				var ex = new ImportException("The referenced information link (" + informationLinkId + ") could not be loaded from the server.", e);
				ex.SetUserMessage(Properties.Resources.Trail_InformationLink_FailedToLoad, true);
				throw ex;
			}
		}

		/// <summary>
		/// Cancellation is checked before connecting. The invocation takes the connection as a
		/// disposable because the returned reader is used after this method ends.
		/// </summary>
		private static void SetOutputResult(DataSource dataSource, DataFunctionInvocation invocation, bool isEmpty) {
			ProgressService.CurrentProgress.CheckCancel();
			var connection = dataSource.Connect(invocation.ImportContext, DataSourcePromptMode.None);
			invocation.AddDisposable(connection);
			var queryResult = connection.ExecuteQuery2();
			if (isEmpty) {
				queryResult = GetIsEmptyRowReader(queryResult);
			}

			var outputParameter = invocation.DataFunctionDefinition.OutputParameters[0];
			invocation.SetOutput(outputParameter.Name, queryResult);
		}

		/// <summary>
		/// Rows still come from the given reader; only result properties carrying IsEmpty set to
		/// true are added.
		/// </summary>
		private static DataRowReader GetIsEmptyRowReader(DataRowReader rowReader) {
			var resultProperties = new ResultProperties();
			resultProperties.SetProperty("IsEmpty", true);
			rowReader = new DataRowReaderWrapper(rowReader, resultProperties);
			return rowReader;
		}
	}
}
