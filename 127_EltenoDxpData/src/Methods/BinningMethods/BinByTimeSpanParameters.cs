/*
 * Holds a parsed column expression together with its bin levels and a prune index clamped into the
 * list's range: a negative index becomes 0, and one that is too large becomes the last index, so 5
 * with three levels gives 2. The list is stored as given. An empty list clamps a non-negative
 * index to −1. IsSimple reports whether the expression is a plain column.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Data.Methods.BinningMethods
{
    internal sealed class BinByTimeSpanParameters
    {
        private readonly ColumnExpressionParsed columnExpression;
        private readonly List<TimeSpanHierarchyLevel> levels;
        private readonly int pruneLevel;

        public BinByTimeSpanParameters(ColumnExpressionParsed columnExpression, List<TimeSpanHierarchyLevel> levels, int pruneLevel)
        {
            this.columnExpression = columnExpression;
            this.levels = levels;
            if (pruneLevel < 0)
            {
                this.pruneLevel = 0;
            }
            else if (pruneLevel >= levels.Count)
            {
                this.pruneLevel = levels.Count - 1;
            }
            else
            {
                this.pruneLevel = pruneLevel;
            }
        }

        public bool IsSimple
        {
            get { return this.ColumnExpression.IsSimpleColumn; }
        }

        public ColumnExpressionParsed ColumnExpression
        {
            get { return this.columnExpression; }
        }

        public List<TimeSpanHierarchyLevel> Levels
        {
            get { return this.levels; }
        }

        public int PruneLevel
        {
            get { return this.pruneLevel; }
        }
    }
}
