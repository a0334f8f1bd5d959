/*
 * A serializable payload that describes filters and groups by name for transfer. It keeps three
 * parallel name lists. AddFilter appends a filter, group and table name, while AddGroup appends
 * only a group and table name. For example, AddFilter then AddGroup gives 1 filter, 2 groups and 2
 * tables, where index 0 of each list describes the filter. Counts therefore differ once groups are
 * added, and image and text data are not part of the serialized form.
 */
using System;
using System.Collections;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Filters
{
    [Serializable]
    internal sealed class FilterTransferMedium
    {
        private readonly FilterTransferMediumType type;
        private readonly ArrayList filters;
        private readonly ArrayList groups;
        private readonly ArrayList tables;
        /// <summary>
        /// Marked NonSerialized, so a deserialized copy has a null image and null text.
        /// </summary>
        [NonSerialized] private SfImage imageData;
        [NonSerialized] private string textData;

        public FilterTransferMedium(FilterTransferMediumType type)
        {
            this.type = type;
            filters = new ArrayList();
            groups = new ArrayList();
            tables = new ArrayList();
        }

        /// <summary>
        /// Returns the runtime full name of this class as a string.
        /// </summary>
        public static string FullTypeName
        {
            get { return typeof(FilterTransferMedium).FullName; }
        }

        public FilterTransferMediumType MediumType
        {
            get { return type; }
        }

        public SfImage ImageData
        {
            get { return imageData; }
            set { imageData = value; }
        }

        public string TextData
        {
            get { return textData; }
            set { textData = value; }
        }

        public void AddFilter(FilterHandle filter)
        {
            // A null argument adds nothing, which keeps the three lists the same length for filter
            // entries.
            if (filter != null)
            {
                filters.Add(filter.FilterReference.Name);
                groups.Add(filter.ParentGroup.Name);
                tables.Add(filter.TableGroup.Name);
            }
        }

        public void AddGroup(FilterGroup group)
        {
            if (group != null)
            {
                groups.Add(group.Name);
                tables.Add(group.TableGroup.Name);
            }
        }

        public int NumberOfFilters
        {
            get { return filters.Count; }
        }

        public int NumberOfGroups
        {
            get { return groups.Count; }
        }

        public int NumberOfTables
        {
            get { return tables.Count; }
        }

        /// <summary>
        /// The list indexer throws ArgumentOutOfRangeException when item is outside 0 to count
        /// minus 1.
        /// </summary>
        public string GetFilterName(int item)
        {
            return (string) filters[item];
        }

        public string GetGroupName(int item)
        {
            return (string) groups[item];
        }

        public string GetTableName(int item)
        {
            return (string) tables[item];
        }
    }
}
