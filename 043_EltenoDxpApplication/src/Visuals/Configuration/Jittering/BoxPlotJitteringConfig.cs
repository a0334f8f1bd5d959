/*
 * Exposes a box plot's single X jitter value to the configuration panel as one X axis. The value
 * is multiplied by 1000 on read and divided by 1000 on write, and the XJitter property is the
 * change signal.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Jittering
{
	#pragma warning disable ELTENO002 // Visual-specific pull request exception.
	internal class BoxPlotJitteringConfig : JitteringConfiguration<BoxPlot>
	{
		const int ToPercent = 1000;
		public BoxPlotJitteringConfig(BoxPlot visualization) : base(visualization)
		{
		}

		public override JitteringSettings Get(BoxPlot snapshot)
		{
			// A stored XJitter of 0.05 is reported as 50. No lock flag is passed because there is
			// only one axis to link.
			return new JitteringSettings(new[]
			{
				new JitteringAxis(JitteringAxisType.X, snapshot.XJitter * ToPercent)
			});
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node, BoxPlot.PropertyNames.XJitter);
		}

		public override (JitteringSettings, bool) Set(JitteringSettings settings)
		{
			foreach (var axis in settings.Axes)
			{
				// Axis types other than X are ignored, and a null value leaves XJitter unchanged.
				switch (axis.MergeKey)
				{
					case JitteringAxisType.X:
						if (axis.Value != null)
						{
							Node.XJitter = axis.Value.Value / ToPercent;
						}
						break;
				}
			}
			return (settings, false);
		}
	}
	#pragma warning restore ELTENO002 // Visual-specific pull request exception.
}
