/*
 * Static helpers built around a column's ColumnCategory. They map each category to resource text,
 * choose aggregation methods for a column, and pick columns from a table by category and data
 * type. GetUnsuitableAggregationMethods supplies the per-category exclusions that both
 * GetSuitableAggregationMethods and GetSuggestedAggregationMethod filter against. The Find methods
 * try a fixed sequence of increasingly loose FindFirst searches and return the first hit, passing
 * the caller's usedColumns set into every search. GetCategory is the single place where a column's
 * category is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Contains a list of categories for columns and also contains utility methods for ColumnCategories.
    /// </summary>
    internal class ColumnCategories
    {
        /// <summary>
        /// Gets the column categories.
        /// </summary>
        /// <returns>List of ColumnCategories</returns>
        internal static List<ColumnCategory> GetCategories()
        {
            // Nine categories in a fixed order. Callers receive a new list on each call.
            return new List<ColumnCategory>
                       {
                           ColumnCategory.Numbers, 
                           ColumnCategory.Currency, 
                           ColumnCategory.Time, 
                           ColumnCategory.Location, 
                           ColumnCategory.Categories, 
                           ColumnCategory.Identifiers,
                           ColumnCategory.Text,
                           ColumnCategory.Images,
                           ColumnCategory.Binary,
                       };
        }

        /// <summary>
        /// Gets the display name for the ColumnCategory.
        /// </summary>
        /// <param name="category"> Column Category</param>
        /// <returns>Display Name</returns>
        internal static string GetDisplayNameForCategory(ColumnCategory category)
        {
            // Each handled category maps to its resource string. Any other enum value returns
            // null.
            switch (category)
            {
                case ColumnCategory.Categories: return Properties.Resources.DataPanelColumnCategory_Categories;
                case ColumnCategory.Identifiers: return Properties.Resources.DataPanelColumnCategory_Identifiers;
                case ColumnCategory.Location: return Properties.Resources.DataPanelColumnCategory_Location;
                case ColumnCategory.Currency: return Properties.Resources.DataPanelColumnCategory_Currency;
                case ColumnCategory.Numbers: return Properties.Resources.DataPanelColumnCategory_Numbers;
                case ColumnCategory.Time: return Properties.Resources.DataPanelColumnCategory_Time;
                case ColumnCategory.Images: return Properties.Resources.DataPanelColumnCategory_Images;
                case ColumnCategory.Binary: return Properties.Resources.DataPanelColumnCategory_Binary;
                case ColumnCategory.Text: return Properties.Resources.DataPanelColumnCategory_Text;
                default: return null;
            }
        }

        /// <summary>
        /// Gets the description for a ColumnCategory.
        /// </summary>
        /// <param name="category">Column Category</param>
        /// <returns>Description</returns>
        internal static string GetDescriptionForCategory(ColumnCategory category)
        {
            // Same mapping as GetDisplayNameForCategory, but to the description resources.
            // Unhandled values return null.
            switch (category)
            {
                case ColumnCategory.Categories: return Properties.Resources.DataPanelColumnCategoryDescription_Categories;
                case ColumnCategory.Identifiers: return Properties.Resources.DataPanelColumnCategoryDescription_Identifiers;
                case ColumnCategory.Location: return Properties.Resources.DataPanelColumnCategoryDescription_Location;
                case ColumnCategory.Currency: return Properties.Resources.DataPanelColumnCategoryDescription_Currency;
                case ColumnCategory.Numbers: return Properties.Resources.DataPanelColumnCategoryDescription_Numbers;
                case ColumnCategory.Time: return Properties.Resources.DataPanelColumnCategoryDescription_Time;
                case ColumnCategory.Images: return Properties.Resources.DataPanelColumnCategoryDescription_Images;
                case ColumnCategory.Binary: return Properties.Resources.DataPanelColumnCategoryDescription_Binary;
                case ColumnCategory.Text: return Properties.Resources.DataPanelColumnCategoryDescription_Text;
                default: return null;
            }
        }

        /// <summary>
        /// Gets the suitable aggregation methods for a data column.
        /// </summary>
        internal static IEnumerable<string> GetSuitableAggregationMethods(DataColumn dataColumn)
        {
            // Computed once, before the query. The Where below captures this set and runs lazily
            // when the caller enumerates.
            Set<string> unsuitableMethods = GetUnsuitableAggregationMethods(dataColumn);

            // The registry methods for the column's data type, in registry order, minus the names
            // this column's category rules out.
            return dataColumn.Context.GetAncestor<DataTable>().Capabilites.MethodRegistry.FindAggregationMethods(dataColumn.DataType)
                .Select(method => method.Name)
                .Where(m=>!unsuitableMethods.Contains(m));
        }

        /// <summary>
        /// Get the aggregation method suited for this column.
        /// </summary>
        /// <param name="dataColumn">Column to find the aggregation method.</param>
        /// <param name="preferredAggregationMethod">User selected aggregation method, if any</param>
        /// <param name="axis">The axis on which the column is used.</param>
        /// <param name="ignoreUserOverride">Ignore user setting from the preferences</param>
        /// <returns>Recommended aggregation method for the column.</returns>
        internal static string GetSuggestedAggregationMethod(DataColumn dataColumn, string preferredAggregationMethod, IDataAxis axis = null, bool ignoreUserOverride = false)
        {
            // A cube measure replaces the caller's choice with "Default". That name only comes
            // first if the registry also lists it (see the insert after the category switch).
            if (dataColumn.Values.IsCubeMeasure) preferredAggregationMethod = "Default"; // Cubes dont support aggregation methods yet
            DataTable dataTable = dataColumn.Context.GetAncestor<DataTable>();
            // Candidate names in registry order. Entries inserted at index 0 later take priority,
            // because the final loop returns the first suitable name.
            List<string> methods = dataTable.Capabilites.MethodRegistry.FindAggregationMethods(dataColumn.DataType).Select(method => method.Name).ToList();

            // The column's own preference, unless the caller asks to ignore it. For numeric
            // columns, an empty value falls back to the visualization preferences, and then to the
            // column's default method.
            string preferredMethod = ignoreUserOverride ? null : dataColumn.Properties.PreferredAggregationMethod;
            if (string.IsNullOrEmpty(preferredMethod) && dataColumn.DataType.IsNumeric)
            {
                // The null-conditional leaves pref null when no preference manager is available,
                // so the numeric fallback is skipped.
                VisualizationPreferences pref = dataColumn.Context.GetService<InternalPreferenceManager>()?.GetPreference<VisualizationPreferences>();
                if (pref != null)
                    preferredMethod = pref.PreferredAggregationMethodForNumericColumns;
            }

            // Check for default method
            if (string.IsNullOrEmpty(preferredMethod))
                preferredMethod = dataColumn.Properties.PreferredDefaultAggregationMethod;

            // A preference the registry does not offer is ignored. When it is offered, it moves to
            // the front. It also becomes the caller's choice if none was given, and a "Sum" entry
            // is removed unless the preference is "Sum" itself.
            if (!string.IsNullOrEmpty(preferredMethod) && methods.Contains(preferredMethod))
            {
                methods.Insert(0, preferredMethod);
                if (string.IsNullOrEmpty(preferredAggregationMethod))
                { // An explicit user selection (preferredAggregationMethod) will overrule the PreferredDefaultAggregationMethod so we make 
                    // sure to have it in this select list.
                    preferredAggregationMethod = preferredMethod;
                }
                if (preferredMethod != "Sum")
                    methods.Remove("Sum");
            }
            
            DataType dataType = dataColumn.DataType;

            // With still no choice, a column placed on an Axis asks its enclosing Visualization
            // for a default. Any other axis, or a null axis, leaves the choice empty.
            if (string.IsNullOrEmpty(preferredAggregationMethod))
            {
                if (axis is Axis axisObj)
                {
                    Visualization visualization = axisObj.Context.GetAncestor<Visualization>();
                    if (visualization != null)
                        preferredAggregationMethod = visualization.GetDefaultAggregationMethod(dataTable, dataType, false, axis);
                }
            }

            ColumnCategory category = GetCategory(dataColumn);            
            Set<string> unsuitableMethods = GetUnsuitableAggregationMethods(dataColumn);

            // The column-level preference is exempted from the category exclusions. For example, a
            // preferred "Sum" on a Time column can still be returned.
            if (!string.IsNullOrEmpty(preferredMethod))
                unsuitableMethods.Remove(preferredMethod);

            bool isNumericNonInteger = dataColumn.DataType.IsNumeric && !dataColumn.DataType.IsInteger ;
            // Only the Time, Location and categorical-like cases can replace the choice, and only
            // with "UniqueCount". Numbers, Currency and other categories keep whatever was chosen
            // above.
            switch (category)
            {
                case ColumnCategory.Time:
                    if (!dataColumn.DataType.IsNumeric)
                    { //string columns in a time category, should not use Sum for the default
                        // A numeric Time column keeps its choice. A non-numeric one falls back to
                        // "UniqueCount" when the choice is empty, excluded, or not offered by the
                        // registry.
                        if (string.IsNullOrEmpty(preferredAggregationMethod) || unsuitableMethods.Contains(preferredAggregationMethod) || !methods.Contains(preferredAggregationMethod))
                            preferredAggregationMethod = "UniqueCount";
                    }
                    break;
                case ColumnCategory.Location:
                    // This condition amounts to "non-numeric or integer". A non-integer numeric
                    // Location column keeps its choice unchanged.
                    if (!isNumericNonInteger && 
                        (!dataColumn.DataType.IsNumeric || dataColumn.DataType.IsInteger))
                    { //integers in a location category, should not use Sum for the default
                        if (string.IsNullOrEmpty(preferredAggregationMethod) || unsuitableMethods.Contains(preferredAggregationMethod) || !methods.Contains(preferredAggregationMethod))
                            preferredAggregationMethod = "UniqueCount";
                    }
                    break;
                case ColumnCategory.Categories:
                case ColumnCategory.Binary:
                case ColumnCategory.Images:
                case ColumnCategory.Text:
                case ColumnCategory.Identifiers:
                    // Every column in these categories falls back to "UniqueCount" under the same
                    // three conditions as the Time case.
                    if (string.IsNullOrEmpty(preferredAggregationMethod) || unsuitableMethods.Contains(preferredAggregationMethod) || !methods.Contains(preferredAggregationMethod))
                        preferredAggregationMethod = "UniqueCount";
                    break;
                default:
                    break;
            }
            // Kept as the last-resort return value for when every listed method is excluded or the
            // list is empty. It can be null.
            string preferredForTooltip = preferredAggregationMethod;
            // Placed ahead of the column preference inserted earlier. A choice the registry does
            // not offer, such as "UniqueCount" for some types, is not inserted.
            if (!string.IsNullOrEmpty(preferredAggregationMethod) && methods.Contains(preferredAggregationMethod))
            {
                methods.Insert(0, preferredAggregationMethod);
            }

            // IndexOf finds the first occurrence, which may be a copy inserted at index 0. So a
            // front-inserted "Count" becomes "UniqueCount" when the registry lists "UniqueCount"
            // later.
            int indexCount = methods.IndexOf("Count");
            int indexUniqueCount = methods.IndexOf("UniqueCount");
            // When Count comes before UniqueCount they swap places. If either is missing, its
            // IndexOf is -1. With Count missing, -1 is less than any found index, so no swap is
            // made.
            if (indexCount >= 0 && indexCount < indexUniqueCount)
            { // Make sure to use UniqueCount on integer columns suitable for that, also on the TableStatistics property on reference layer
                methods[indexCount] = "UniqueCount";
                methods[indexUniqueCount] = "Count";
            }

            // The first name not in the exclusion set wins. For example, ["UniqueCount", "Sum",
            // "Avg"] on a Numbers column returns "Sum".
            foreach (string method in methods)
            {
                if (unsuitableMethods.Contains(method))
                    continue;
                return method;
            }

            return preferredForTooltip;
        }

        /// <summary>
        /// Only Numbers and Currency count. Location, Time and the other categories do not.
        /// </summary>
        internal static bool CategoryImpliesNumericData(ColumnCategory category)
        {
            return category == ColumnCategory.Numbers ||
                   category == ColumnCategory.Currency;
        }

        /// <summary>
        /// The single place where a column's category is read. All category checks in this class go
        /// through it.
        /// </summary>
        internal static ColumnCategory GetCategory(DataColumn dataColumn)
        {
            return dataColumn.Category;
        }

        internal static DataColumn FindFirstPositiveNumericColumn(DataTable dataTable, HashSet<DataColumn> usedColumns)
        {
            // Narrows FindNumericColumn to numeric columns with valid rows whose minimum valid
            // value is zero or more. The predicate is applied in each of that method's stages.
            return FindNumericColumn(dataTable, usedColumns, column => column.Properties.DataType.IsNumeric && column.InternalRowValues.HasValidRows && column.RowValues.GetMinNumericValue().ValidValue >= 0);
        }

        internal static DataColumn FindTimeColumn(DataTable dataTable, HashSet<DataColumn> usedColumns)
        {
            // A column categorized as Time is preferred. If none is found, the search falls back
            // to any column whose data type is a time type, whatever its category.
            DataColumn foundColumn = dataTable.Columns.FindFirst(c => (GetCategory(c) == ColumnCategory.Time), usedColumns);
            if (foundColumn != null)
            {
                return foundColumn;
            }

            return dataTable.Columns.FindFirst(column => column.Properties.DataType.IsTime, usedColumns);
        }
        internal static DataColumn FindNumericColumn(DataTable dataTable, HashSet<DataColumn> usedColumns, Predicate<DataColumn> predicate = null)
        {
            // The first stage accepts any numeric column whose values report an "IsDefault"
            // property, whatever that property's value is. The optional predicate is applied in
            // this and every later stage.
            DataColumn foundColumn = dataTable.Columns.FindFirst((column => (predicate == null || predicate(column)) && column.Properties.DataType.IsNumeric && column.Values.TryGetProperty<object>("IsDefault", out object value)), usedColumns);
            if (foundColumn != null)
            {
                return foundColumn;
            }

            // For external tables, a measure group chosen from the used columns narrows the
            // search. A floating-point column in that group is tried before any numeric one.
            if (dataTable.IsExternal)
            {
                string preferredMeasureGroup = DataTableCapabilites.GetPreferredMeasureGroup(usedColumns);
                if (!string.IsNullOrEmpty(preferredMeasureGroup))
                {
                    foundColumn = dataTable.Columns.FindFirst(col => (predicate == null || predicate(col)) && DataTableCapabilites.IsFloatingPointColumn(col) && col.Values.MeasureGroupNames.Contains(preferredMeasureGroup), usedColumns);
                    if (foundColumn == null)
                        foundColumn = dataTable.Columns.FindFirst(col => (predicate == null || predicate(col)) && col.DataType.IsNumeric && col.Values.MeasureGroupNames.Contains(preferredMeasureGroup), usedColumns);
                }

            }
            // Next come non-hierarchy floating-point columns with valid rows and a Numbers or
            // Currency category. After that the same search runs without the floating-point
            // requirement. The result is null if every stage fails.
            if (foundColumn == null)
                foundColumn = dataTable.Columns.FindFirst((c => (predicate == null || predicate(c)) && !c.IsHierarchyColumn && DataTableCapabilites.IsFloatingPointColumn(c) && c.Values.HasValidRows && CategoryImpliesNumericData(GetCategory(c))), usedColumns);

            if (foundColumn == null)
                foundColumn = dataTable.Columns.FindFirst((c => (predicate == null || predicate(c)) && !c.IsHierarchyColumn && c.Values.HasValidRows && CategoryImpliesNumericData(GetCategory(c))), usedColumns);

            return foundColumn;
        }

        internal static DataColumn FindCategoricalColumn(DataTable dataTable, HashSet<DataColumn> usedColumns, bool allowTime = false)
        {
            // The lambdas capture these locals by reference. Each pass reassigns them just before
            // its FindFirst call, alternating a narrow 3 to 10 distinct-value band with a wide 2
            // to 100 one.
            int categoricalLimitLow = 3;
            int categoricalLimitHigh = 10;

            //First Pass - look for low categories (3-10) and only categorical category types
            DataColumn dataColumn = dataTable.Columns.FindFirst(c => !c.IsHierarchyColumn
                                                                    && c.Properties.DataType.IsSimple
                                                                    && c.DistinctValues.HasCountBetween(categoricalLimitLow, categoricalLimitHigh)
                                                                    && (GetCategory(c) == ColumnCategory.Categories
                                                                        || (GetCategory(c) == ColumnCategory.Location && !c.DataType.IsNumeric)), usedColumns);
            if (dataColumn != null)
            {
                return dataColumn;
            }

            //Second Pass - look for smaller categories (2-100)
            categoricalLimitLow = 2;
            categoricalLimitHigh = 100;
            // Same filter as the first pass with the wide band, so a categorical column with many
            // distinct values is still preferred over time or numeric columns.
            dataColumn = dataTable.Columns.FindFirst(c => !c.IsHierarchyColumn && c.Properties.DataType.IsSimple && c.DistinctValues.HasCountBetween(categoricalLimitLow, categoricalLimitHigh) && (GetCategory(c) == ColumnCategory.Categories || (GetCategory(c) == ColumnCategory.Location && !c.DataType.IsNumeric)), usedColumns);
            if (dataColumn != null)
            {
                return dataColumn;
            }

            // If the page allows Time columns to be treated as Categorical columns allow that.
            if (allowTime)
            {
                //Third Pass - look for low category types
                categoricalLimitLow = 3;
                categoricalLimitHigh = 10;
                // The conditional operator binds loosest, so this reads as: all three tests pass
                // and the category is Time. It behaves like a plain conjunction.
                dataColumn = dataTable.Columns.FindFirst(c => !c.IsHierarchyColumn && c.Properties.DataType.IsSimple && c.DistinctValues.HasCountBetween(categoricalLimitLow, categoricalLimitHigh) ? GetCategory(c) == ColumnCategory.Time : false, usedColumns);
                if (dataColumn != null)
                {
                    return dataColumn;
                }

                //Fourth Pass - look for smaller category types
                categoricalLimitLow = 2;
                categoricalLimitHigh = 100;
                dataColumn = dataTable.Columns.FindFirst(c => !c.IsHierarchyColumn && c.Properties.DataType.IsSimple && c.DistinctValues.HasCountBetween(categoricalLimitLow, categoricalLimitHigh) ? GetCategory(c) == ColumnCategory.Time : false, usedColumns);
                if (dataColumn != null)
                {
                    return dataColumn;
                }
            }

            //Fiftch Pass - look for low numeric categories (3-10)            
            categoricalLimitLow = 3;
            categoricalLimitHigh = 10;
            // Numbers and Currency columns with few distinct values are considered only after
            // every categorical and allowed time pass has failed.
            dataColumn = dataTable.Columns.FindFirst(c => 
                    !c.IsHierarchyColumn &&
                    c.Properties.DataType.IsSimple && 
                    c.DistinctValues.HasCountBetween(categoricalLimitLow, categoricalLimitHigh) && 
                    !(GetCategory(c) == ColumnCategory.Location && c.DataType.IsNumeric && !c.DataType.IsInteger) &&// Exclude doubles even in categorical group
                    CategoryImpliesNumericData(GetCategory(c)), usedColumns);
            if (dataColumn != null)
            {
                return dataColumn;
            }

            //Sixth Pass - Larger numeric category
            categoricalLimitLow = 2;
            categoricalLimitHigh = 100;
            dataColumn = dataTable.Columns.FindFirst(c =>
                    !c.IsHierarchyColumn &&
                    c.Properties.DataType.IsSimple &&
                    c.DistinctValues.HasCountBetween(categoricalLimitLow, categoricalLimitHigh) && 
                    !(GetCategory(c) == ColumnCategory.Location && c.DataType.IsNumeric && !c.DataType.IsInteger) && // Exclude doubles even in categorical group
                    CategoryImpliesNumericData(GetCategory(c)), usedColumns);
            if (dataColumn != null)
            {
                return dataColumn;
            }

            // As a last resort for external tables, a hierarchy column is chosen, preferring one
            // in the preferred measure group. For other tables, a miss here returns null.
            if (dataTable.IsExternal)
            {
                string preferredMeasureGroup = DataTableCapabilites.GetPreferredMeasureGroup(usedColumns);
                if (!string.IsNullOrEmpty(preferredMeasureGroup))
                {
                    dataColumn = dataTable.Columns.FindFirst(col => col.IsHierarchyColumn && col.Values.MeasureGroupNames.Contains(preferredMeasureGroup), usedColumns);
                }
                if (dataColumn == null)
                    dataColumn = dataTable.Columns.FindFirst(col => col.IsHierarchyColumn, usedColumns);
            }

            return dataColumn;
        }

        /// <summary>
        /// Gets the unsuitable aggregation methods.
        /// </summary>
        /// <param name="dataColumn"> Data Column.</param>
        /// <returns> Method names</returns>
        private static Set<string> GetUnsuitableAggregationMethods(DataColumn dataColumn)
        {
            // Each call builds a new set, so a caller can remove entries, as
            // GetSuggestedAggregationMethod does for the column preference.
            ColumnCategory category = GetCategory(dataColumn);

            var unsuitableMethods = new Set<string>();

            bool isNumericNonInteger = dataColumn.DataType.IsNumeric && !dataColumn.DataType.IsInteger;
            // Numbers and Currency exclude only "UniqueCount". Time and Location exclude "Sum",
            // plus "UniqueCount" when the type is a non-integer number. Integer Location columns
            // also exclude "Avg" and "Median". Categorical-like columns exclude "Sum" and "Avg".
            // Other categories exclude nothing.
            switch (category)
            {
                case ColumnCategory.Numbers:
                case ColumnCategory.Currency:
                    unsuitableMethods.Add("UniqueCount");
                    break;
                case ColumnCategory.Time:
                    unsuitableMethods.Add("Sum");
                    if (isNumericNonInteger)
                        unsuitableMethods.Add("UniqueCount");
                    break;
                case ColumnCategory.Location:
                    unsuitableMethods.Add("Sum");
                    if (isNumericNonInteger)
                        unsuitableMethods.Add("UniqueCount");
                    if (dataColumn.DataType.IsInteger)
                    {
                        unsuitableMethods.Add("Avg");
                        unsuitableMethods.Add("Median");
                    }
                    break;
                case ColumnCategory.Categories:
                case ColumnCategory.Binary:
                case ColumnCategory.Images:
                case ColumnCategory.Text:
                case ColumnCategory.Identifiers:
                    unsuitableMethods.Add("Sum");
                    unsuitableMethods.Add("Avg");
                    break;
                default:
                    break;
            }

            return unsuitableMethods;
        }
    }
}
