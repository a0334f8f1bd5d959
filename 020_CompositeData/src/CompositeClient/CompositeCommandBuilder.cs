using System;
using System.Data;
using System.Data.Common;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// Builds the INSERT, UPDATE and DELETE commands of a CompositeDataAdapter from its select
    /// command. Parameters are named ":p1", ":p2", ... as the commands bind them by name.
    /// </summary>
    public sealed class CompositeCommandBuilder : DbCommandBuilder
    {
        public CompositeCommandBuilder()
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
        }

        public CompositeCommandBuilder(CompositeDataAdapter adapter) : this()
        {
            DataAdapter = adapter;
        }

        public new CompositeDataAdapter DataAdapter
        {
            get { return (CompositeDataAdapter) base.DataAdapter; }
            set { base.DataAdapter = value; }
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
            CompositeParameter p = (CompositeParameter) parameter;
            object providerType = row[SchemaTableColumn.ProviderType];
            if (providerType != DBNull.Value)
            {
                p.CompositeDbType = (CompositeDbType) Convert.ToInt32(providerType);
            }
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return ":p" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return ":" + parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return GetParameterName(parameterOrdinal);
        }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            CompositeDataAdapter compositeAdapter = (CompositeDataAdapter) adapter;
            if (adapter == base.DataAdapter)
            {
                compositeAdapter.RowUpdating -= RowUpdatingHandler;
            }
            else
            {
                compositeAdapter.RowUpdating += RowUpdatingHandler;
            }
        }

        private void RowUpdatingHandler(object sender, CompositeRowUpdatingEventArgs e)
        {
            base.RowUpdatingHandler(e);
        }
    }
}
