/*
 * Column identifier for a hierarchy level that keeps both the level it is named by and an
 * underlying level; the level number, external number, hierarchy name and structural comparison
 * all read the underlying level.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class LevelReference : DxpColumnIdentifier
    {
        #region LevelNumberComparer

        /// <summary>
        /// Orders levels by LevelNumber using subtraction: levels 1 and 3 give -2, so lower numbers
        /// sort first.
        /// </summary>
        internal class LevelNumberComparer : IComparer<LevelReference>
        {
            public int Compare(LevelReference x, LevelReference y)
            {
                return x.LevelNumber - y.LevelNumber;
            }
        }

        #endregion

        /// <summary>
        /// The base identifier comes from level, while every derived value below comes from
        /// underlyingLevel.
        /// </summary>
        public LevelReference(HierarchyLevelDefinition level, HierarchyLevelDefinition underlyingLevel)
            : base(level.UniqueIdentifier)
        {
            Level = level;
            UnderlyingLevel = underlyingLevel;
        }

        /// <summary>
        /// Uses the one level as both the named and the underlying level.
        /// </summary>
        public LevelReference(HierarchyLevelDefinition level)
            : this(level, level)
        {
        }

        public HierarchyLevelDefinition Level
        {
            get;
            private set;
        }

        public HierarchyLevelDefinition UnderlyingLevel
        {
            get;
            private set;
        }

        public string HierarchyUniqueName
        {
            get
            {
                return UnderlyingLevel.ParentHierarchy.UniqueIdentifier;
            }
        }

        public int LevelNumber
        {
            get
            {
                return UnderlyingLevel.LevelNumber;
            }
        }

        public int ExternalLevelNumber
        {
            get
            {
                return UnderlyingLevel.ExternalLevelNumber;
            }
        }

        internal int StructuralCompareTo(LevelReference right)
        {
            // Ordinal order of the underlying identifiers; Level plays no part, so two references
            // sharing an underlying level compare equal.
            return String.CompareOrdinal(UnderlyingLevel.UniqueIdentifier, right.UnderlyingLevel.UniqueIdentifier);
        }

        protected override void AcceptCore(QueryVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
