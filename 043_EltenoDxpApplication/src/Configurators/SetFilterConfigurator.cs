using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Configurators
{
    /// <summary>
    /// Sets the filter of a column: the values a check box, list box, radio button or text filter
    /// lets through, or the range of a range filter.
    /// </summary>
    internal class SetFilterConfigurator : Configurator
    {
        private string filteringSchemeName;
        private string tableName;
        private string tableId;
        private string columnName;
        private IList<string> values;
        private string lowValue;
        private string highValue;

        #region Arguments

        /// <summary>
        /// Sets the name of the filtering scheme (its filtering) to operate on. If omitted the
        /// active filtering scheme is used.
        /// </summary>
        public string FilteringSchemeName
        {
            get { return this.filteringSchemeName; }
            set { this.filteringSchemeName = value; }
        }

        /// <summary>
        /// Sets the name of the data table. Cannot be used at the same time as <see cref="TableId"/>.
        /// If neither is specified, the active table is used.
        /// </summary>
        public string TableName
        {
            get { return this.tableName; }
            set { this.tableName = value; }
        }

        /// <summary>
        /// Sets the id of the data table. Cannot be used at the same time as <see cref="TableName"/>.
        /// </summary>
        public string TableId
        {
            get { return this.tableId; }
            set { this.tableId = value; }
        }

        /// <summary>
        /// Sets the name of the column whose filter is set. Required.
        /// </summary>
        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

        /// <summary>
        /// Sets the values, in the invariant format of the column's data type, that the filter lets
        /// through: all of them for a check box or list box filter, the first for a radio button or
        /// text filter.
        /// </summary>
        public IList<string> Values
        {
            get { return this.values; }
            set { this.values = value; }
        }

        /// <summary>
        /// Sets the low end of the range of a range filter, in the invariant format of the column's
        /// data type. If omitted the range starts at the lowest value.
        /// </summary>
        public string LowValue
        {
            get { return this.lowValue; }
            set { this.lowValue = value; }
        }

        /// <summary>
        /// Sets the high end of the range of a range filter. If omitted the range ends at the
        /// highest value.
        /// </summary>
        public string HighValue
        {
            get { return this.highValue; }
            set { this.highValue = value; }
        }

        #endregion

        /// <inheritdoc/>
        protected override void ApplyCore(Document document, ConfigurationIssueCollection issues)
        {
            string failureReason;
            FilteringScheme filteringScheme;
            DataTable table;
            if (TryGetFilteringScheme(document, out filteringScheme, out failureReason) && TryGetDataTable(document, out table, out failureReason))
            {
                failureReason = SetFilter(filteringScheme[table], table);
            }

            // A null reason means success.
            if (failureReason != null)
            {
                issues.Add(Resources.Configurator_FailedToConfigureFilter, failureReason);
            }
        }

        /// <inheritdoc/>
        internal override void ValidateSettings()
        {
            if (string.IsNullOrEmpty(this.ColumnName))
            {
                throw new ConfiguratorSettingsException(this.GetType(), "A column must be specified.");
            }

            if (this.Values == null && this.LowValue == null && this.HighValue == null)
            {
                throw new ConfiguratorSettingsException(this.GetType(), "Values, or a low or high value, must be specified.");
            }

            if (this.TableId != null && this.TableName != null)
            {
                throw new ConfiguratorSettingsException(this.GetType(), "The table must be specified using a single argument, or not at all (using active table).");
            }

            Guid id;
            if (this.TableId != null && !Guid.TryParse(this.TableId, out id))
            {
                throw new ConfiguratorSettingsException(GetType(), "Invalid guid: " + this.TableId);
            }
        }

        private string SetFilter(FilterCollection filters, DataTable table)
        {
            if (!table.Columns.Contains(this.ColumnName))
            {
                return Localization.Format(Resources.Configurator_MissingColumnInTable, this.ColumnName, table.Name);
            }

            DataColumn column = table.Columns[this.ColumnName];
            Filter filter = filters[column];
            if (filter == null)
            {
                return Localization.Format(Resources.Configurator_NoFilterForColumn, this.ColumnName);
            }

            DataType dataType = column.Properties.DataType;
            RangeFilter rangeFilter = filter.As<RangeFilter>();
            if (rangeFilter != null)
            {
                object low;
                object high;
                if (!TryParse(dataType, this.LowValue, out low))
                {
                    return Localization.Format(Resources.Configurator_NonExistingLowValue, this.LowValue);
                }

                if (!TryParse(dataType, this.HighValue, out high))
                {
                    return Localization.Format(Resources.Configurator_NonExistingHighValue, this.HighValue);
                }

                rangeFilter.ValueRange = new ValueRange(low ?? rangeFilter.ValueDataRange.Low, high ?? rangeFilter.ValueDataRange.High);
                return null;
            }

            if (this.Values == null)
            {
                return Localization.Format(Resources.Configurator_FilterTypeNotSupported, this.ColumnName);
            }

            var parsedValues = new List<object>();
            foreach (string text in this.Values)
            {
                object value;
                if (!TryParse(dataType, text, out value))
                {
                    return Localization.Format(Resources.Configurator_NonExistingValue, text);
                }

                parsedValues.Add(value);
            }

            CheckBoxFilter checkBoxFilter = filter.As<CheckBoxFilter>();
            if (checkBoxFilter != null)
            {
                checkBoxFilter.UncheckAll();
                foreach (object value in parsedValues)
                {
                    checkBoxFilter.Check(value);
                }

                return null;
            }

            ListBoxFilter listBoxFilter = filter.As<ListBoxFilter>();
            if (listBoxFilter != null)
            {
                listBoxFilter.IncludeAllValues = false;
                listBoxFilter.SetSelection(parsedValues);
                return null;
            }

            RadioButtonFilter radioButtonFilter = filter.As<RadioButtonFilter>();
            if (radioButtonFilter != null && parsedValues.Count == 1)
            {
                radioButtonFilter.Value = parsedValues[0];
                return null;
            }

            TextFilter textFilter = filter.As<TextFilter>();
            if (textFilter != null && this.Values.Count == 1)
            {
                textFilter.Value = this.Values[0];
                return null;
            }

            return Localization.Format(Resources.Configurator_FilterTypeNotSupported, this.ColumnName);
        }

        /// <summary>
        /// Parses the text in the invariant format of the data type; null text gives null.
        /// </summary>
        private static bool TryParse(DataType dataType, string text, out object value)
        {
            if (text == null)
            {
                value = null;
                return true;
            }

            return dataType.InvariantFormatter.TryParse(text, out value);
        }

        private bool TryGetFilteringScheme(Document document, out FilteringScheme filteringScheme, out string errorMessage)
        {
            DataFilteringSelection filtering;
            if (this.FilteringSchemeName != null)
            {
                if (!document.Data.Filterings.TryGetValue(this.FilteringSchemeName, out filtering))
                {
                    filteringScheme = null;
                    errorMessage = Localization.Format(Resources.Configurator_NoFilteringScheme, this.FilteringSchemeName);
                    return false;
                }
            }
            else
            {
                filtering = document.ActiveFilteringSelectionReference;
                if (filtering == null)
                {
                    filteringScheme = null;
                    errorMessage = Resources.Configurator_NoFilteringSchemeSpecifiedOrActive;
                    return false;
                }
            }

            filteringScheme = document.FilteringSchemes[filtering];
            errorMessage = filteringScheme == null ? Localization.Format(Resources.Configurator_NoFilteringScheme, filtering.Name) : null;
            return filteringScheme != null;
        }

        /// <summary>
        /// Gets the table by <see cref="TableName"/>, by <see cref="TableId"/>, or else the active table.
        /// </summary>
        private bool TryGetDataTable(Document document, out DataTable table, out string errorMessage)
        {
            table = null;
            if (this.TableName != null)
            {
                if (document.Data.Tables.Contains(this.TableName))
                {
                    table = document.Data.Tables[this.TableName];
                    errorMessage = null;
                }
                else
                {
                    errorMessage = Localization.Format(Resources.Configurator_NoDataTableWithName, this.TableName);
                }
            }
            else if (this.TableId != null)
            {
                Guid id = new Guid(this.TableId);
                if (document.Data.Tables.Contains(id))
                {
                    table = document.Data.Tables[id];
                    errorMessage = null;
                }
                else
                {
                    errorMessage = Localization.Format(Resources.Configurator_NoDataTableWithId, this.TableId);
                }
            }
            else
            {
                table = document.ActiveDataTableReference;
                errorMessage = table != null ? null : Localization.Format(Resources.Configurator_NoDataTableSpecifiedOrActive);
            }

            return table != null;
        }
    }
}
