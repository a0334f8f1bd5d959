/*
 * Adapts the single-property dialog to set an expression from a chosen data property. The base is
 * given the node's DataManager and DataType.String. TryApply applies the property to one axis, or
 * to every node of a multi-select adapter, inside one transaction. Expression and argument errors
 * become a resource message and a false result.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Configuration;

namespace Elteno.Dxp.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal class ExpressionSelectSinglePropertyDialogAdapter : SelectSinglePropertyDialogAdapter
    {
        private readonly IExpressionAdapter expressionAdapter;

        public ExpressionSelectSinglePropertyDialogAdapter(IExpressionAdapter expressionAdapter) : base(
            expressionAdapter.Node.Context.GetService<DataManager>(), true, DataType.String)
        {
            this.expressionAdapter = expressionAdapter;
        }

        public override bool TryApply(IDataProperty dataProperty, out string errorMessage)
        {
            var success = false;
            errorMessage = null;
            try
            {
                this.expressionAdapter.Node.Transactions.ExecuteTransaction(delegate
                {
                    var adapter = this.expressionAdapter as MultiSelectExpressionAdapter;
                    if (adapter != null)
                    {
                        // All stops at the first node that returns false, so later nodes are not
                        // processed and success is false.
                        success = adapter.Nodes.All(node => PlotHeuristics.ApplyPreprocessorExpression(node as Axis,
                            dataProperty, null, DataPropertyClass.Document, null));
                    }
                    else
                    {
                        success = PlotHeuristics.ApplyPreprocessorExpression(
                            this.expressionAdapter.Node as Axis, dataProperty,
                            null, DataPropertyClass.Document, null);
                    }
                });
            }
            catch (ExpressionException)
            {
                errorMessage = Resources.AxisFromPropertyDialogExpressionError;
                success = false;
            }
            catch (ArgumentException)
            {
                errorMessage = Resources.AxisFromPropertyDialogExpressionError;
                success = false;
            }

            return success;
        }
    }
}
