/*
 * Turns a pair of scale axes into one change trigger for error-bar UI. The handler stores an X
 * axis, a Y axis and a caller-supplied update trigger. GetTriggers composes a trigger that fires
 * on the axes' expressions, their error-bar settings, the visualization's data table reference and
 * that update trigger. Either axis may be null, and Dispose nulls both; each missing piece then
 * becomes Trigger.NeverTrigger, so composing still works.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
	internal class ErrorBarsUiHandler
	{
		private ScaleAxis xAxis;
		private ScaleAxis yAxis;
        private Trigger updateTrigger;

		internal ScaleAxis XAxis
		{
			get { return xAxis; }
		}

		internal ScaleAxis YAxis
		{
			get { return yAxis; }
		}

		/// <summary>
		/// The X axis context wins when both axes are set. The Y axis context is used only when X
		/// is null, and the result is null when both are null, for example after Dispose.
		/// </summary>
		internal INodeContext NodeContext
		{
			get
			{
				INodeContext context = null;
				if (xAxis != null)
				{
					context = xAxis.Context;
				}
				else if (yAxis != null)
				{
					context = yAxis.Context;

				}
				return context;
			}
		}

		/// <summary>
		/// Rebuilt on each call from the current fields. After Dispose only updateTrigger can still
		/// fire, because the axis and data parts all fall back to NeverTrigger.
		/// </summary>
		internal Trigger GetTriggers()
		{
			return Trigger.CreateCompositeTrigger(new[] {
				GetScaleAxisTrigger(XAxis),
				GetScaleAxisTrigger(YAxis),
				GetErrorBarsTrigger(XAxis),
				GetErrorBarsTrigger(YAxis),
				GetDataTrigger(),
				updateTrigger
			});
		}

		internal void Dispose()
		{
			xAxis = null;
			yAxis = null;			
		}

		private static Trigger GetErrorBarsTrigger(ScaleAxis axis)
		{
			if (axis == null)
			{
				return Trigger.NeverTrigger;
			}

			return Trigger.CreatePropertyTrigger(axis.ErrorBars, new[]
			                                                     	{
			                                                     		ErrorBars.PropertyNames.Enabled,
			                                                     		ErrorBars.PropertyNames.FixedColor,
			                                                     		ErrorBars.PropertyNames.IncludeInAxisRange,
			                                                     		ErrorBars.PropertyNames.LowerExpression,
			                                                     		ErrorBars.PropertyNames.ShowEndCaps,
			                                                     		ErrorBars.PropertyNames.UpperExpression,
                                                                        ErrorBars.PropertyNames.UseMarkerColor
			                                                     	});
		}

		/// <summary>
		/// The data table reference is found through NodeContext, so it depends on at least one
		/// axis still being present.
		/// </summary>
		private Trigger GetDataTrigger()
		{
			var context = NodeContext;
			if (context == null)
			{
				return Trigger.NeverTrigger;
			}

			var visualizationData = context.GetService<VisualizationData>();

			if (visualizationData == null)
			{
				return Trigger.NeverTrigger;
			}

			return Trigger.CreatePropertyTrigger(visualizationData, new[]
			                                                        	{
			                                                        		VisualizationData.PropertyNames.DataTableReference
			                                                        	});
		}

		private static Trigger GetScaleAxisTrigger(ScaleAxis axis)
		{
			if (axis == null)
			{
				return Trigger.NeverTrigger;
			}

			return Trigger.CreatePropertyTrigger(axis, new[]
			{
				Axis.PropertyNames.Expression
			});
		}


		public ErrorBarsUiHandler(ScaleAxis xAxis, ScaleAxis yAxis, Trigger updateTrigger)
		{
			this.xAxis = xAxis;
			this.yAxis = yAxis;
			this.updateTrigger = updateTrigger;
		}
	}
}
