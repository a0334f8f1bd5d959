/*
 * Connects a scatter plot's X and Y jitter to the configuration panel. Get multiplies the stored
 * values by 1000 and adds the lock flag. Set divides incoming values by 1000 and may update the
 * flag. The trigger fires on either jitter property.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Jittering
{
	#pragma warning disable ELTENO002 // Visual-specific pull request exception.
	internal class ScatterPlotJitteringConfig : JitteringConfiguration<ScatterPlot>
	{
		const int ToPercent = 1000;
		volatile bool lockValues;
		public ScatterPlotJitteringConfig(ScatterPlot visualization) : base(visualization)
		{
			// The sliders start locked when X and Y differ by less than LockValuesPrecision, for
			// example 0.3 and 0.3008.
			lockValues = Math.Abs(visualization.XJitter - visualization.YJitter) < LockValuesPrecision;
		}

		public override JitteringSettings Get(ScatterPlot modelSnapshot)
		{
			return new JitteringSettings(new[]
			{
				new JitteringAxis(JitteringAxisType.X,modelSnapshot.XJitter * ToPercent),
				new JitteringAxis(JitteringAxisType.Y, modelSnapshot.YJitter * ToPercent)
			}, lockValues);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node,
				ScatterPlot.PropertyNames.XJitter,
				ScatterPlot.PropertyNames.YJitter);
		}

		public override (JitteringSettings, bool) Set(JitteringSettings settings)
		{
			// A null axis value, or an axis type other than X or Y, leaves the node untouched.
			foreach (var axis in settings.Axes)
			{
				switch (axis.MergeKey)
				{
					case JitteringAxisType.X:
						if (axis.Value != null)
						{
							Node.XJitter = axis.Value.Value / ToPercent;
						}
						break;
					case JitteringAxisType.Y:
						if (axis.Value != null)
						{
							Node.YJitter = axis.Value.Value / ToPercent;
						}
						break;
				}
			}
			// A missing LockValues keeps the current flag. It lives only in this instance.
			if (settings.LockValues.HasValue)
			{
				lockValues = settings.LockValues.Value;
			}
			return (settings, false);
		}

	}
	#pragma warning restore ELTENO002 // Visual-specific pull request exception.
}
