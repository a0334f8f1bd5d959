/*
 * Decides whether a data function output can be previewed and, when asked, builds a view of that
 * output's data. Each Visit method first records the preview state through SetPreviewDisabled or
 * SetPreviewEnabled, so the caller reads CanShowData, DisabledReason, ColumnCount and RowCount
 * after the visit returns. The join, replace-data, rows and table visits share
 * HandleExternalColumnProducerOutput, which reads the view from an external producer. Columns
 * outputs build a table from their own result columns, and property outputs build a one-row
 * constant column. Views built here are added to the shared disposable collection. When
 * shouldGetView is false, every visit still sets the preview state but returns null.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Contains the logic for extracting data from the <see cref="DataFunctionOutput">data function outputs</see>. 
    /// </summary>
    internal class DataFunctionOutputDataGetter : IDataFunctionOutputVisitor<CxxViewResult>
    {
        /// <summary>
        /// When false, a visit only computes the preview state and returns null without building or
        /// fetching a view.
        /// </summary>
        private readonly bool shouldGetView;
        private readonly CxxSession session;
        private readonly GlobalMethodRegistry globalMethodRegistry;
        /// <summary>
        /// Supplied by the caller; views built by this class are added here so they are disposed
        /// with the collection rather than by this class.
        /// </summary>
        private readonly DisposableCollection toDispose;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFunctionOutputDataGetter"/> class.
        /// </summary>
        /// <param name="shouldGetView"><see langword="true"/> to extract data.</param>
        /// <param name="session">The CXX session.</param>
        /// <param name="globalMethodRegistry">The method registry to use.</param>
        /// <param name="toDispose">The collection of disposable objects.</param>
        public DataFunctionOutputDataGetter(bool shouldGetView, CxxSession session, GlobalMethodRegistry globalMethodRegistry, DisposableCollection toDispose)
        {
            this.shouldGetView = shouldGetView;

            this.session = session;
            this.globalMethodRegistry = globalMethodRegistry;
            this.toDispose = toDispose;
        }

        /// <summary>
        /// Set by the most recent visit. Every Visit path sets these four values before it returns,
        /// except the property visit when the property class is not handled and an exception is
        /// thrown.
        /// </summary>
        internal bool CanShowData { get; private set; }
        internal string DisabledReason { get; private set; }
        internal int ColumnCount { get; private set; }
        internal int RowCount { get; private set; }

        private void SetPreviewDisabled(string reason)
        {
            CanShowData = false;
            DisabledReason = reason;
            // A count of -1 marks the size as unknown whenever the preview is disabled.
            ColumnCount = -1;
            RowCount = -1;
        }

        private void SetPreviewEnabled(int columnCount, int rowCount)
        {
            CanShowData = true;
            // The reason is cleared to an empty string, not null, when the preview is enabled.
            DisabledReason = string.Empty;
            ColumnCount = columnCount;
            RowCount = rowCount;
        }

        /// <summary>
        /// Visits the <see cref="ColumnsOutput"/>.
        /// </summary>
        /// <param name="output">The output to visit.</param>
        /// <returns>The <see cref="CxxViewResult"/> if data should be extracted. Otherwise returns <see langword="null"/>.</returns>
        public CxxViewResult Visit(ColumnsOutput output)
        {
            if (output.DataTableReference == null)
            {
                SetPreviewDisabled(Properties.Resources.NoDataFunctionOutputPreview_MissingDataTable);
                return null;
            }

            IList<DataColumn> cols = output.ResultColumns;

            if (cols.Count == 0)
            {
                SetPreviewDisabled(Properties.Resources.NoDataFunctionOutputPreview_ProducerHasNoData);
                return null;
            }

            int columnCount = cols.Count;

            // The row count comes from the data table that owns the first result column, so all
            // columns are counted against that table's rows.
            int rowCount = cols[0].Context.GetAncestor<DataTable>().RowCount;

            // The preview state is set before the shouldGetView check, so callers get the counts
            // even when no view is built.
            SetPreviewEnabled(columnCount, rowCount);

            if (!shouldGetView)
            {
                return null;
            }

            // The builder is disposed when the block ends; the table built from it is kept in the
            // returned result.
            using (var tableBuilder = new CxxTableBuilder(session))
            {
                var names = new ImmutableListBuilder<string>();
                var propertiesList = new ImmutableListBuilder<ImmutableDataColumnProperties>();
                var origins = new ImmutableListBuilder<ColumnOrigin>();

                foreach (var col in cols)
                {
                    // Columns without an implementation column are skipped, which keeps names,
                    // properties, ids and origins aligned. ColumnCount still uses cols.Count, so
                    // three result columns with one lacking an implementation give ColumnCount 3
                    // but a view with 2 columns.
                    if (col.ImplementationColumn == null)
                    {
                        continue;
                    }

                    names.Add(col.Name);
                    propertiesList.Add(new ImmutableDataColumnProperties(col.Properties));
                    tableBuilder.AddColumn(col.ImplementationColumn.Id);
                    origins.Add(col.ImplementationColumn.ColumnOrigin);
                }

                var table = tableBuilder.BuildTable();
                // The column ids are read back from the session for the built table rather than
                // taken from the source columns.
                var ids = new ImmutableList<CxxColumnId>(session.ColumnManager.Tables.GetAllCurrentColumnIds(table));
                // Each view gets a fresh GUID string as its identifier.
                var result = new CxxViewResult(new CxxCreateViewResult(Guid.NewGuid().ToString(), table, names.Build(), ids, propertiesList.Build(), origins.Build(), 0, 0), new ResultProperties(), session, globalMethodRegistry);
                // The caller's collection disposes this view; it is not disposed here.
                toDispose.Add(result);

                return result;
            }
        }

        private CxxViewResult HandleExternalColumnProducerOutput(NameMappers.ExternalProducerReference producerReference)
        {
            // This covers both a missing reference and a reference whose producer is gone.
            if (producerReference == null || producerReference.Producer == null)
            {
                SetPreviewDisabled(Properties.Resources.NoDataFunctionOutputPreview_MissingProducer);
                return null;
            }

            ExternalColumnProducer prod = producerReference.Producer;

            if (!prod.HasData)
            {
                SetPreviewDisabled(Properties.Resources.NoDataFunctionOutputPreview_ProducerHasNoData);
                return null;
            }

            // The view is fetched before the shouldGetView check because the counts come from it.
            // This view is returned as the producer supplies it and is not added to toDispose.
            CxxViewResult result = prod.GetViewResult();

            SetPreviewEnabled(result.Columns.Count, result.RowCount);

            if (!shouldGetView)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Visits the <see cref="JoinOutput"/>.
        /// </summary>
        /// <param name="output">The output to visit.</param>
        /// <returns>The <see cref="CxxViewResult"/> if data should be extracted. Otherwise returns <see langword="null"/>.</returns>
        public CxxViewResult Visit(JoinOutput output)
        {
            if (output.DataTableReference == null)
            {
                SetPreviewDisabled(Properties.Resources.NoDataFunctionOutputPreview_MissingDataTable);
                return null;
            }

            // Join outputs use the same producer path as replace-data, rows and table outputs once
            // the target table is present.
            return HandleExternalColumnProducerOutput(output.ProducerReference);
        }

        /// <summary>
        /// Visits the <see cref="PropertyOutput"/>.
        /// </summary>
        /// <param name="output">The output to visit.</param>
        /// <returns>The <see cref="CxxViewResult"/> if data should be extracted. Otherwise returns <see langword="null"/>.</returns>
        public CxxViewResult Visit(PropertyOutput output)
        {
            if (output.ResultingProperty == null)
            {
                string resourceMsg;

                // The message is chosen by property class, and an unhandled class throws instead
                // of leaving the preview state unset.
                switch (output.PropertyClass)
                {
                    case DataPropertyClass.Analysis:
                        resourceMsg = Properties.Resources.NoDataFunctionOutputPreview_MissingDocumentProperty;
                        break;
                    case DataPropertyClass.Table:
                        resourceMsg = Properties.Resources.NoDataFunctionOutputPreview_MissingTableProperty;
                        break;
                    case DataPropertyClass.Column:
                        resourceMsg = Properties.Resources.NoDataFunctionOutputPreview_MissingColumnProperty;
                        break;
                    default:
                        throw new EnumNotImplementedException<DataPropertyClass>(output.PropertyClass);
                }

                // The missing property's name is formatted into the chosen message.
                SetPreviewDisabled(Localization.Format(resourceMsg, output.PropertyName));
                return null;
            }

            // A property output always previews as a single cell: one column and one row.
            SetPreviewEnabled(1, 1);

            if (!shouldGetView)
            {
                return null;
            }

            // A null value becomes a constant null column. It is built from the data type's
            // default properties, with Name set to the property's name.
            if (output.ResultingProperty.Value == null)
            {
                WrappedPropertyContainer wrapper = new(output.ResultingProperty.Metadata.DataType.DefaultProperties);
                wrapper.SetProperty("Name", output.ResultingProperty.Metadata.Name);

                CxxViewResult view2 = ColumnFactory.CreateConstantNullColumns(session, globalMethodRegistry, 1, new[] { wrapper });
                this.toDispose.Add(view2);
                
                return view2;
            }

            // A non-null value becomes a one-row constant column of the property's data type,
            // renamed to the property's name.
            CxxCreateViewResult createView = new CxxCreateViewResult(ColumnFactory.CreateConstantColumn(session, globalMethodRegistry, output.ResultingProperty.Metadata.DataType, 1, output.ResultingProperty.Value).WithNewName(output.ResultingProperty.Metadata.Name));
            CxxViewResult view = new CxxViewResult(createView, new ResultProperties(), this.session, this.globalMethodRegistry);
            this.toDispose.Add(view);

            return view;
        }

        /// <summary>
        /// Visits the <see cref="ReplaceDataOutput"/>.
        /// </summary>
        /// <param name="output">The output to visit.</param>
        /// <returns>The <see cref="CxxViewResult"/> if data should be extracted. Otherwise returns <see langword="null"/>.</returns>
        public CxxViewResult Visit(ReplaceDataOutput output)
        {
            if (output.DataTableReference == null)
            {
                SetPreviewDisabled(Properties.Resources.NoDataFunctionOutputPreview_MissingDataTable);
                return null;
            }

            return HandleExternalColumnProducerOutput(output.ProducerReference);
        }

        /// <summary>
        /// Visits the <see cref="RowsOutput"/>.
        /// </summary>
        /// <param name="output">The output to visit.</param>
        /// <returns>The <see cref="CxxViewResult"/> if data should be extracted. Otherwise returns <see langword="null"/>.</returns>
        public CxxViewResult Visit(RowsOutput output)
        {
            if (output.DataTableReference == null)
            {
                SetPreviewDisabled(Properties.Resources.NoDataFunctionOutputPreview_MissingDataTable);
                return null;
            }

            return HandleExternalColumnProducerOutput(output.ProducerReference);
        }

        /// <summary>
        /// Visits the <see cref="TableOutput"/>.
        /// </summary>
        /// <param name="output">The output to visit.</param>
        /// <returns>The <see cref="CxxViewResult"/> if data should be extracted. Otherwise returns <see langword="null"/>.</returns>
        public CxxViewResult Visit(TableOutput output)
        {
            if (output.DataTableReference == null)
            {
                SetPreviewDisabled(Properties.Resources.NoDataFunctionOutputPreview_MissingDataTable);
                return null;
            }

            return HandleExternalColumnProducerOutput(output.ProducerReference);
        }
    }
}
