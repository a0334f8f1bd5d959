using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents an array of matched expression objects.
    /// </summary>
    [Serializable]
    [Immutable]
    [PersistenceVersion(12, 0)]
    internal sealed class MatchedExpressionList : IEnumerable<MatchedExpression>, ISerializable
    {
        /// <summary>
        /// Starts empty, so the default constructor never yields a null list and Count is 0.
        /// </summary>
        private ImmutableList<MatchedExpression> matchedExpressions = new ImmutableList<MatchedExpression>(new MatchedExpression[] { });

        /// <summary>
        /// Constructor.
        /// </summary>
        public MatchedExpressionList()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MatchedExpressionList(ImmutableList<MatchedExpression> expressions)
        {
            // The given list is kept as is, not copied; a null here makes Count and enumeration
            // throw.
            this.matchedExpressions = expressions;
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        public MatchedExpressionList(SerializationInfo info, StreamingContext context)
        {
            // The key must match the one written in GetObjectData.
            this.matchedExpressions =
                (ImmutableList<MatchedExpression>)info.GetValue("MatchedExpressions",
                                                                typeof(ImmutableList<MatchedExpression>));
        }

        /// <summary>
        /// Returns the number of expressions in this MatchedExpressionList.
        /// </summary>
        public int Count => this.matchedExpressions.Count;

        /// <summary>
        /// Performs a fast string comparison of two matched expression list instances.
        /// </summary>
        /// <param name="first">The first instance.</param>
        /// <param name="second">The second instance.</param>
        /// <returns> Returns true if each instance has the same expressions, in the same order.</returns>
        public static bool AreEqual(MatchedExpressionList first, MatchedExpressionList second)
        {
            if (first == null && second == null)
            {
                return true;
            }
            if (first == null || second == null)
            {
                return false;
            }
            // Counts are compared first, so a shorter list never matches a longer one.
            if (first.matchedExpressions.Count != second.matchedExpressions.Count)
            {
                return false;
            }

            // Order counts: the same expressions in another order compare unequal.
            for (int i = 0; i < first.matchedExpressions.Count; i++)
            {
                if (!MatchedExpression.FastStringCompare(first.matchedExpressions[i], second.matchedExpressions[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the expression to list of expressions.
        /// </summary>
        /// <param name="expression">The expression to add.</param>
        public void Add(MatchedExpression expression)
        {
            this.matchedExpressions = new ImmutableList<MatchedExpression>(this.matchedExpressions.Concat(new[] { expression }));
        }

        #region IEnumerable<MatchedExpression> Members

        /// <summary>
        /// Gets an enumerator for the list of MatchedExpression.
        /// </summary>
        public IEnumerator<MatchedExpression> GetEnumerator()
        {
            return this.matchedExpressions.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.matchedExpressions.GetEnumerator();
        }

        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MatchedExpressions", this.matchedExpressions);
        }

        #endregion
    }
}
