/*
 * Base for a scale area bound to one docking side of a scale axis, mapping its span, preferred
 * size, feature filter and resize handle onto that side's settings of the scale.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;


namespace Elteno.Dxp.Application.Visuals.Components
{
	abstract internal class DualSpansScaleArea : ScaleAreaBase
	{
		private readonly ScaleAxis scaleAxis;
		private readonly ScaleDock docking;

		protected DualSpansScaleArea(ScaleAxis scaleAxis, ScaleRenderSettings scaleRenderSettings, CategoryKey categoryKey, ScaleDock docking)
			: base(scaleAxis.Scale, scaleRenderSettings, categoryKey, true)
		{
			this.docking = docking;
			this.scaleAxis = scaleAxis;
		}

		public ScaleAxis ScaleAxis
		{
			get { return scaleAxis; }
		}

		public ScaleDock Docking
		{
			get { return docking; }
		}

		/// <summary>
		/// Near docking reads and writes Scale.NearSpan, and any other docking uses Scale.FarSpan.
		/// </summary>
		public override float Span
		{
			get { return docking == ScaleDock.Near ? Scale.NearSpan : Scale.FarSpan; }
			set
			{
				if (docking == ScaleDock.Near)
					Scale.NearSpan = value;
				else
					Scale.FarSpan = value;
			}
		}

		/// <summary>
		/// Returns 0 when the axis has no feature map or no feature is docked on this side, so an
		/// empty side takes no room.
		/// </summary>
		public override float GetPreferredSpan(RenderContext ctx)
		{
			ScaleAxis scaleAxis = Scale.Context.GetAncestor<ScaleAxis>();
			if (scaleAxis.FeatureMap == null || GetFilteredFeatures(docking, scaleAxis.FeatureMap).Count == 0)
				return 0;
			return Scale.GetPreferredSpan(ctx, ScaleRenderSettings);
		}

		/// <summary>
		/// Collects the indexes of features whose dock equals scaleDock; with docks Near, Far, Near
		/// and scaleDock Near it returns 0 and 2.
		/// </summary>
		protected IList<int> GetFilteredFeatures(ScaleDock scaleDock, FeatureMap featureMap)
		{
			var res = new List<int>(featureMap.FeatureCount);
			for (int i = 0; i < featureMap.FeatureCount; i++)
			{
				CategoryKey categoryKey = CategoryKey.Create((object[])featureMap.GetKey(i));
				if (Scale.IndexedDock[categoryKey] == scaleDock)
					res.Add(i);
			}
			return res;
		}

		/// <summary>
		/// Left or Top alignment resizes through OnResize, and any other alignment through
		/// OnResizeFarSpan, both on the live scale node.
		/// </summary>
		protected override ResizeHandle GetResizeHandle(Elteno.Dxp.Data.RangeF range, float currentWidth)
		{
			Scale nodeHandleNode = new DocumentNodeHandle<Scale>(Scale).LiveNode;

			if (Alignment == Alignment.Left || Alignment == Alignment.Top)
			{
				return new ResizeHandle(nodeHandleNode, currentWidth, Alignment, new ResizeCallback(nodeHandleNode.OnResize), range);
			}
			else
			{
				return new ResizeHandle(nodeHandleNode, currentWidth, Alignment, new ResizeCallback(nodeHandleNode.OnResizeFarSpan), range);
			}
		}

		/// <summary>
		/// A Left alignment gives the id ScaleArea:Left.
		/// </summary>
		public override string Id
		{
			get { return "ScaleArea:" + Alignment.ToString(); }
		}
	}
}
