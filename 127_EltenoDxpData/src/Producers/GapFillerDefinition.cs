using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Methods.InternalMethods;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Producers
{
    /// <summary>
    /// Defines a gapfiller plan.
    /// </summary>
    /// <remarks>
    /// This is an immutable data structure.
    /// </remarks>
    [Serializable, Immutable, PersistenceVersion(12, 0) ]
    internal sealed class GapFillerDefinition : ISerializable
    {
        private readonly ImmutableList<TimeHierarchyLevel> timeHierarchyLevels;
        private readonly int monthsOffset;
        private readonly bool showUnfiltered;
        private readonly QualifiedName timeColumnName;

        private readonly ImmutableList<QualifiedName> groupByColumns;
        private readonly ImmutableList<QualifiedName> valueColumns;


        /// <summary>
        /// Levels are sorted by the hierarchy comparer so later steps see them in a fixed order
        /// regardless of input order.
        /// </summary>
        public GapFillerDefinition( QualifiedName timeColumnName,
            IEnumerable<TimeHierarchyLevel> timeHierarchyLevels,
            int monthsOffset,
            IEnumerable<QualifiedName> groupByColumns,
            IEnumerable<QualifiedName> valueColumns,
            bool showUnfiltered)
        {
            this.timeColumnName = timeColumnName;
            var levelList = new List<TimeHierarchyLevel>( timeHierarchyLevels );
            levelList.Sort( TimeHierarchy.HierarchyLevelComparer );
            this.timeHierarchyLevels = new ImmutableList<TimeHierarchyLevel>( levelList );
            this.monthsOffset = monthsOffset;
            this.groupByColumns = new ImmutableList<QualifiedName>( groupByColumns );
            this.valueColumns = new ImmutableList<QualifiedName>( valueColumns );
            this.showUnfiltered = showUnfiltered;
        }


        /// <summary>
        /// Levels are read back as stored; no re-sort is done here, so they keep the order in which
        /// they were persisted.
        /// </summary>
        private GapFillerDefinition(SerializationInfo info, StreamingContext context)
        {
            this.timeColumnName = (QualifiedName)info.GetValue("TimeColumnName", typeof(QualifiedName) );

            this.groupByColumns = (ImmutableList<QualifiedName>)info.GetValue("GroupByColumns", typeof(ImmutableList<QualifiedName>) );
            this.valueColumns = (ImmutableList<QualifiedName>)info.GetValue("ValueColumns", typeof(ImmutableList<QualifiedName>));

            this.monthsOffset = (int)info.GetValue("MonthsOffset", typeof(int) );

            this.timeHierarchyLevels = (ImmutableList<TimeHierarchyLevel>)info.GetValue("TimeHierarchyLevels", typeof(ImmutableList<TimeHierarchyLevel>));
            this.showUnfiltered = info.GetBoolean( "ShowUnfiltered" );
        }

        /// <summary>
        /// Gets the time column name.
        /// </summary>
        public QualifiedName TimeColumnName
        {
            get
            {
                return this.timeColumnName;
            }
        }

        /// <summary>
        /// Gets the list of time hierarchy levels.
        /// </summary>
        public IList<TimeHierarchyLevel> TimeHierarchyLevels
        {
            get
            {
                return this.timeHierarchyLevels;
            }
        }

        /// <summary>
        /// Gets the number of months to offset.
        /// </summary>
        public int MonthsOffset
        {
            get
            {
                return this.monthsOffset;
            }
        }

        /// <summary>
        /// Gets the list of group-by columns.
        /// </summary>
        public IList<QualifiedName> GroupByColumns
        {
            get
            {
                return this.groupByColumns;
            }
        }

        /// <summary>
        /// Gets the list of value columns.
        /// </summary>
        public IList<QualifiedName> ValueColumns
        {
            get
            {
                return this.valueColumns;
            }
        }

        /// <summary>
        /// Gets whether the gapfiller keeps old values.
        /// </summary>
        public bool ShowUnfiltered
        {
            get
            {
                return this.showUnfiltered;
            }
        }

        /// <summary>
        /// Gets the referenced columns.
        /// </summary>
        public IEnumerable<QualifiedName> ReferencedColumns
        {
            // Lazily yields the time column first, then group-by columns, then value columns;
            // duplicates are not removed.
            get
            {
                yield return this.timeColumnName;
                foreach( var n in this.groupByColumns ) yield return n;
                foreach( var n in this.valueColumns ) yield return n;
            }
        }


        /// <summary>
        /// Estimates the number of rows the gapfiller would produce for a given table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>The estimated row count, or positive infinity if the time column cannot be found or is not a date time column.</returns>
        /// <exception cref="NullReferenceException"> if either table or the TimeColumn are not specified.</exception>
        /// <exception cref="InvalidOperationException"> if the smallest time hierarchy level is not supported.</exception>
        /// <remarks>
        /// This method can be time consuming, since it computes the time range and the distinct value counts
        /// of the group-by columns. If the group-by columns are not specified, the categorial multiplicand is 1.
        /// </remarks>
        public double GetRowEstimate( DataTable table)
        {
            DataColumn timeDataColumn;
            // A missing or non-DateTime time column yields infinity, so any row-count limit check
            // treats it as too large.
            if( !table.Columns.TryGetValue( this.timeColumnName.Name, out timeDataColumn ) ) return double.PositiveInfinity;
            var timeColumn = timeDataColumn.ImplementationColumn as CxxDataColumn<DateTime>;
            if( timeColumn == null ) return double.PositiveInfinity;

            MinAndMax minAndMax = timeColumn.FindMaxAndMin();
            // No valid min/max, as in an empty column, means nothing to fill, so zero rows.
            if( !minAndMax.IsValid ) return 0;

            var timeEst = this.GetDateTimeRowEstimate(minAndMax);
            var catEst = this.GetCategoricalRowEstimate(table);
            if( catEst < 0 ) return double.PositiveInfinity;

            // For 100 time steps and group columns with 3 and 4 distinct values, the estimate is
            // 100 × 12 = 1200. A missing group column makes the categorical factor −1, so the
            // estimate is positive infinity.
            return timeEst * catEst;
        }


        public MinAndMax ClampMinAndMaxTime(MinAndMax minAndMaxTime)
        {
            return GapFillerTimestampsMethod.ClampMinAndMaxTimeInternal(this.timeHierarchyLevels, minAndMaxTime);
        }


        public IEnumerable<DateTime> GetTimestamps(MinAndMax range)
        {
            return GapFillerTimestampsMethod.GetTimestamps(this.timeHierarchyLevels, this.showUnfiltered, range);
        }

        void ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue("TimeColumnName", this.timeColumnName);
            // Levels are converted to the form expected by the version being persisted to.
            info.AddValue("TimeHierarchyLevels", new ImmutableList<TimeHierarchyLevel>(TimeHierarchy.ConvertForPersistence(this.timeHierarchyLevels, context.GetPersistingVersion())));

            info.AddValue("MonthsOffset", this.monthsOffset);

            info.AddValue("GroupByColumns", this.groupByColumns);
            info.AddValue("ValueColumns", this.valueColumns);

            info.AddValue("ShowUnfiltered", this.showUnfiltered);
        }

        /// <summary>
        /// Counts steps of the smallest level over the clamped range. Months use 30-day steps: 90
        /// days gives 3 months, or 1 quarter. Years use whole calendar-year difference, so a range
        /// within one year gives 0.
        /// </summary>
        private double GetDateTimeRowEstimate(MinAndMax minAndMax)
        {
            MinAndMax clampedMinAndMax = this.ClampMinAndMaxTime( minAndMax);
            var max = (DateTime)clampedMinAndMax.Max;
            var min = (DateTime)clampedMinAndMax.Min;

            TimeHierarchyLevel smallestLevel = GapFillerTimestampsMethod.GetSmallestLevel(this.timeHierarchyLevels);
            switch (smallestLevel)
            {
                case TimeHierarchyLevel.Year:
                    return max.Year - min.Year;
                case TimeHierarchyLevel.IsoYear:
                    return max.Year - min.Year;
                case TimeHierarchyLevel.Quarter:
                    return (max - min).TotalDays / 30 / 3;
                case TimeHierarchyLevel.Month:
                    return (max - min).TotalDays / 30;
                // Week levels count days, not weeks, so for a 14-day range the estimate is 14.
                case TimeHierarchyLevel.Week:
                case TimeHierarchyLevel.YearAndWeek:
                case TimeHierarchyLevel.IsoWeek:
                    return (max - min).TotalDays;
                case TimeHierarchyLevel.DayOfYear:
                case TimeHierarchyLevel.DayOfMonth:
                case TimeHierarchyLevel.DayOfWeek:
                    return (max - min).TotalDays;
                case TimeHierarchyLevel.Hour:
                    return (max - min).TotalHours;
                case TimeHierarchyLevel.Minute:
                    return (max - min).TotalMinutes;
                case TimeHierarchyLevel.Second:
                    return (max - min).TotalSeconds;
                case TimeHierarchyLevel.Millisecond:
                    return (max - min).TotalMilliseconds;
                default:
                    throw ExceptionHelper.InvalidOperation("Invalid time hierarchy level: {0}.", smallestLevel);
            }
        }


        private int GetCategoricalRowEstimate( DataTable table )
        {
            int multiplicand = 1;
            foreach (var colName in this.groupByColumns)
            {
                DataColumn dataColumn;
                // A missing group-by column returns −1 at once, skipping the remaining columns.
                if( !table.Columns.TryGetValue( colName.Name, out dataColumn ) ) return -1;
                // The int product of distinct counts is capped at int.MaxValue.
                long product = (long)multiplicand * dataColumn.AsCxxDataColumn().DistinctValues.Count;
                multiplicand = product > int.MaxValue ? int.MaxValue : (int)product;
            }
            return multiplicand;
        }
    }
}
