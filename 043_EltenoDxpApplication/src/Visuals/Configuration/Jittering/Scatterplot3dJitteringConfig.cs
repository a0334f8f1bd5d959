/*
 * Uses the same scheme as the two-axis scatter plot, but over X, Y and Z. Each jitter is shown
 * multiplied by 1000 and written back divided by 1000. A lock flag lives in this object, not in
 * the node, and Get reports it alongside the three axes.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using System;

namespace Elteno.Dxp.Application.Visuals.Configuration.Jittering
{
	#pragma warning disable ELTENO002 // Visual-specific pull request exception.
	internal class ScatterPlot3DJitteringConfig : JitteringConfiguration<ScatterPlot3D>
	{
		const int ToPercent = 1000;
		volatile bool lockValues;
		public ScatterPlot3DJitteringConfig(ScatterPlot3D visualization) : base(visualization)
		{
			// The axes count as locked only when both Y and Z lie within LockValuesPrecision of X.
			// For example, X 0.2, Y 0.2004 and Z 0.203 give a Z difference of 0.003, so the
			// sliders start unlocked.
			bool LockValues(double x, double y, double z)
			{
				return Math.Abs(x - y) < LockValuesPrecision && Math.Abs(x - z) < LockValuesPrecision;
			}
			lockValues = LockValues(visualization.XJitter, visualization.YJitter, visualization.ZJitter);
		}

		public override JitteringSettings Get(ScatterPlot3D modelSnapshot)
		{
			return new JitteringSettings(new[]
			{
				new JitteringAxis(JitteringAxisType.X,modelSnapshot.XJitter * ToPercent),
				new JitteringAxis(JitteringAxisType.Y, modelSnapshot.YJitter * ToPercent),
				new JitteringAxis(JitteringAxisType.Z, modelSnapshot.ZJitter * ToPercent)
			}, lockValues);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node,
				ScatterPlot3D.PropertyNames.XJitter,
				ScatterPlot3D.PropertyNames.YJitter,
				ScatterPlot3D.PropertyNames.ZJitter);
		}

		public override (JitteringSettings, bool) Set(JitteringSettings settings)
		{
			// Each axis in the settings is applied on its own. A null value or an unknown axis
			// type leaves the node as it was, so a partial update touches only the axes it names.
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

					case JitteringAxisType.Z:
						if (axis.Value != null)
						{
							Node.ZJitter = axis.Value.Value / ToPercent;
						}
						break;
				}
			}
			// lockValues is updated only when the flag is present, and it is never derived again
			// from the stored values after construction.
			if (settings.LockValues.HasValue)
			{
				lockValues = settings.LockValues.Value;
			}
			return (settings, false);
		}
	}
	#pragma warning restore ELTENO002 // Visual-specific pull request exception.
}
