/*
 * Fills the "navigation" entry of a JSON bundle with the canvas item type, active item id, node id
 * and group id that locate a data table, column, producer or data function output in the data
 * canvas. The public setters find the owning DataTable or DataFunction through the context's
 * ancestors and leave the bundle unchanged when there is none. All of them end in
 * CreateCommonNavigationBundle, which replaces any earlier navigation entry. Output targets are
 * found by running the nested HasProducer visitor over a data function's outputs.
 */
using System;

using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Canvas
{
    internal static class DataCanvasNavigation
    {
        public static void SetDataFunctionOutputTarget(JsonBundle bundle, ExternalColumnProducer producer)
        {
            // Only producers whose refresh computer is a DataFunctionImpl are traced back to a
            // data function; any other producer leaves the bundle unchanged.
            if (producer.NeedsRefreshComputer is DataFunctionImpl refresher)
            {
                DataFunction dataFunction = refresher.Context.GetAncestor<DataFunction>();
                if (dataFunction != null)
                {
                    // Every matching output writes the navigation entry, so if several outputs
                    // reference the producer, the last one in Outputs order wins.
                    foreach (DataFunctionOutput output in dataFunction.Outputs)
                    {
                        if (output.Accept(new HasProducer(producer)))
                        {
                            SetDataFunctionNavigation(bundle, dataFunction, output.DocumentNodeId, DataFunctionsCanvas.DataFunctionNodeType.OutputTarget);
                        }
                    }
                }
            }
        }

        private static void SetDataFunctionNavigation(JsonBundle bundle, DataFunction dataFunction, Guid nodeId, DataFunctionsCanvas.DataFunctionNodeType nodeType)
        {
            // The output's node id serves as both node id and group id; the returned child bundle
            // then gets the nodeType, which says what kind of node to select.
            JsonBundle node = CreateCommonNavigationBundle(bundle, DataCanvasItemType.DataFunction, dataFunction.DocumentNodeId, nodeId, nodeId);
            node["nodeType"] = nodeType;
        }

        public static void SetDataColumn(JsonBundle bundle, DataColumn dataColumn)
        {
            DataTable table = dataColumn.Context.GetAncestor<DataTable>();
            if (table != null)
            {
                // The table's own id is the node id and the column id becomes the group id, so the
                // column is addressed inside the table's node.
                SetTableNavigation(bundle, table, table.Id, dataColumn.Id);
            }
        }

        public static void SetLeafDataColumnProducer(JsonBundle bundle, DataColumnProducer producer)
        {
            DataTable dataTable = producer.Context.GetAncestor<DataTable>();
            if (dataTable != null)
            {
                SetTableNavigation(bundle, dataTable, producer.DocumentNodeId, producer.DocumentNodeId);
            }
        }

        public static void SetFinalTableNavigation(JsonBundle bundle, DataTable table)
        {
            // A null group id marks navigation to the table node itself, with no column or
            // producer group.
            SetTableNavigation(bundle, table, table.Id, null);
        }

        private static void SetTableNavigation(JsonBundle bundle, DataTable dataTable, Guid nodeId, Guid? groupId)
        {
            CreateCommonNavigationBundle(bundle, DataCanvasItemType.DataTable, dataTable.Id, nodeId, groupId);
        }

        private static JsonBundle CreateCommonNavigationBundle(JsonBundle bundle, DataCanvasItemType type, Guid activeItemId, Guid nodeId, Guid? groupId)
        {
            JsonBundle navigation = new JsonBundle();
            navigation["itemType"] = type.ToString();
            navigation["itemId"] = activeItemId;
            navigation["id"] = nodeId;
            navigation["groupId"] = groupId;
            bundle["navigation"] = navigation;
            return navigation;
        }

        private class HasProducer : IDataFunctionOutputVisitor<bool>
        {
            private readonly ExternalColumnProducer producer;

            internal HasProducer(ExternalColumnProducer producer)
            {
                this.producer = producer;
            }

            public bool Visit(ColumnsOutput output)
            {
                return IsProducer(output.ProducerReference);
            }

            public bool Visit(JoinOutput output)
            {
                return IsProducer(output.ProducerReference);
            }

            /// <summary>
            /// PropertyOutput has no producer reference, so it never matches.
            /// </summary>
            public bool Visit(PropertyOutput output)
            {
                return false;
            }

            public bool Visit(ReplaceDataOutput output)
            {
                return IsProducer(output.ProducerReference);
            }

            public bool Visit(RowsOutput output)
            {
                return IsProducer(output.ProducerReference);
            }

            public bool Visit(TableOutput output)
            {
                return IsProducer(output.ProducerReference);
            }

            private bool IsProducer(Elteno.Dxp.Data.NameMappers.ExternalProducerReference producerReference)
            {
                // A null reference means the output is not bound to a producer and counts as no
                // match; otherwise the producers are compared with ==.
                return producerReference != null && producerReference.Producer == producer;
            }
        }
    }
}
