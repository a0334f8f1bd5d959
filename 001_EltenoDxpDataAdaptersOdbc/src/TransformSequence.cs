/*
 * Chains query transformers into one transformer that runs them in array order, each receiving the
 * query the previous one returned. The + operators build a new sequence with one transformer
 * appended, wrapping a plain function in a QueryTransformer, and leave the left sequence
 * unchanged.
 */
using System;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class TransformSequence : IQueryTransformer
	{
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TransformSequence));
        private readonly IQueryTransformer[] transforms;

        public TransformSequence(params IQueryTransformer[] transforms)
        {
            this.transforms = transforms;
        }

        public string Description => "Transformation sequence";

        public static TransformSequence operator +(TransformSequence left, IQueryTransformer right)
        {
            var l = left.transforms.ToList();
            l.Add(right);
            return new TransformSequence(l.ToArray());
        }

        public static TransformSequence operator +(TransformSequence left, Func<SqlQuery, SqlQuery> right)
        {
            var l = left.transforms.ToList();
            l.Add(new QueryTransformer(right));
            return new TransformSequence(l.ToArray());
        }

        /// <summary>
        /// With no transformers the query comes back as given. When trace logging is on, the query
        /// is logged before the first step and after each step with that step's description;
        /// otherwise the same loop runs without logging.
        /// </summary>
        public SqlQuery Transform(SqlQuery query)
        {
            if (Logger.IsTraceEnabled())
            {
                Logger.TraceFormat("Initial query: '{0}'", query);
                foreach (var transform in this.transforms)
                {
                    query = transform.Transform(query);
                    Logger.TraceFormat("Query after '{0}: {1}'", transform.Description, query);
                }
            }
            else
            {
                foreach (var transform in this.transforms)
                {
                    query = transform.Transform(query);
                }
            }

            return query;
        }
    }
}
