/*
 * Maps a marker layer's X and Y jitter to panel axes, multiplied by 1000 on read and divided by
 * 1000 on write. It also keeps a lock flag for the panel's linked sliders. The flag starts from
 * whether the two stored values match within LockValuesPrecision, is changed only by Set and is
 * reported by Get. It is never written to the node.
 */
using System;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Jittering
{
	internal class MarkerLayerJitteringConfig : JitteringConfiguration<MarkerLayerVisualization>
	{
		const int ToPercent = 1000;
		volatile bool lockValues;
		public MarkerLayerJitteringConfig(MarkerLayerVisualization visualization) : base(visualization)
		{
			lockValues = Math.Abs(visualization.XJitter - visualization.YJitter) < LockValuesPrecision;
		}

		public override (JitteringSettings, bool) Set(JitteringSettings settings)
		{
			foreach (var axis in settings.Axes)
			{
				switch (axis.MergeKey)
				{
					case JitteringAxisType.X:
						// A null value leaves that axis unchanged, and axis types other than X and
						// Y are ignored.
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
			// The lock state changes only when the settings carry one. Axis values are written as
			// sent whether the sliders are locked or not.
			if (settings.LockValues.HasValue)
			{
				lockValues = settings.LockValues.Value;
			}
			return (settings, false);
		}

		public override JitteringSettings Get(MarkerLayerVisualization modelSnapshot)
		{
			return new JitteringSettings(new[]
			{
				new JitteringAxis(JitteringAxisType.X,modelSnapshot.XJitter* ToPercent),
				new JitteringAxis(JitteringAxisType.Y, modelSnapshot.YJitter * ToPercent)
			}, lockValues);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node,
				MarkerLayerVisualization.PropertyNames.XJitter,
				MarkerLayerVisualization.PropertyNames.YJitter);
		}
	}
}
