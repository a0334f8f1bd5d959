/*
 * Runs a SQL query through a named sequence of transformations and logs the query text after each
 * one. It then validates the result and, if validation fails, throws a known runtime error
 * carrying the localized message. The base class has no transformations and accepts every query,
 * so it returns its input unchanged; subclasses override the two virtual methods to change this.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Properties;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular {
	internal class TabularQueryTransformer {
		private readonly log4net.ILog logger;

		public TabularQueryTransformer() {
			// GetType returns the runtime subclass, so log output is attributed to the concrete
			// transformer.
			logger = log4net.LogManager.GetLogger(GetType());
		}

		public SqlQuery Transform(SqlQuery query) {
			SqlQuery transformedQuery = query;
			// Transformations run in the order they are yielded, each one receiving the previous
			// one's output.
			foreach ((string name, Func<SqlQuery, SqlQuery> transformation) in GetQueryTransformations()) {
				transformedQuery = transformation(transformedQuery);

				logger.DebugFormat("Query after '{0}' transformation: '{1}'.", name, transformedQuery);
			}

			if (!IsQueryValid(transformedQuery, out string localizedErrorMessage)) {
				throw ExceptionHelper.Exception(DataAdapterMethodError.CreateKnownRuntimeError(
					Internals.Properties.Resources.QueryValidationErrorMessage,
					new[] { new LocalizedKeyValuePair(Internals.Properties.Resources.QueryValidationErrorDetailsTitle, localizedErrorMessage) }));
			}

			return transformedQuery;
		}

		protected virtual IEnumerable<(string name, Func<SqlQuery, SqlQuery>)> GetQueryTransformations() {
			yield break;
		}

		protected virtual bool IsQueryValid(SqlQuery query, out string localizedErrorMessage) {
			localizedErrorMessage = null;
			return true;
		}
	}
}
