/*
 * Base class for export views that show one or more visuals inside a visualization area box. The
 * constructor takes a ready list of VisualArea pairs, keeps them and adds each view as a child.
 * GetInitializationScriptCore then emits one initializePage call. That call carries a layout
 * bundle with the unscaled area bounds, an optional scale transform and every visual's ids and
 * bounds, plus the annotations the export settings allow. Subclasses build the VisualArea list in
 * their static Create methods with GetVisualizationAreaSize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Represents a visualization element in the generated view.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class ExportSheetVisualizationElementView<T> : ExportSheetElementView<T> where T : DocumentNode
	{
		/// <summary>
		/// Pairs a visual's export view with its rectangle inside the area. The rectangle is used
		/// both in the layout bundle and as the frame for that visual's annotations.
		/// </summary>
		protected class VisualArea
		{
			public Rectangle Bounds { get; set; }
			public VisualExportView View { get; set; }
		}


		readonly Box visualizationAreaBox;
		readonly List<VisualArea> visualAreas = new List<VisualArea>();
		readonly ExportSettings exportSettings;

		
		protected ExportSheetVisualizationElementView(T model, Box visualizationAreaBox, ExportSettings settings,
			IEnumerable<VisualArea> visualAreas)
			: base(model)
		{
			// Only boxes styled as the visualization area are accepted, and any other box fails
			// validation before anything is stored.
			Robustness.Validate(visualizationAreaBox.StyleNode == ContainmentModel.VisualizationArea, "Expected a VisualizationArea box.");
			this.visualizationAreaBox = visualizationAreaBox;
			// Size is the box's bounds size as given, while GetLayout reports the unscaled size.
			this.Size = visualizationAreaBox.GetBounds().Size;
			this.exportSettings = settings;

			foreach (VisualArea visualArea in visualAreas)
			{
				this.visualAreas.Add(visualArea);
				// The list keeps each area's bounds for the script, and AddChild makes each view a
				// child of this one.
				base.AddChild(visualArea.View);
			}
		}


		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, T snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
			var layoutBundle = GetLayout();

			var annotationBundles = new List<JsonBundle>();
			// Hidden skips all annotations. Visible includes every visual's annotations, and
			// otherwise a visual's own ShowAnnotations flag decides.
			if (exportSettings.ShowAnnotationsThreeState != Visibility.Hidden)
			{
				foreach (VisualArea visualArea in visualAreas)
				{
					if (exportSettings.ShowAnnotationsThreeState == Visibility.Visible ||
						visualArea.View.Model.ShowAnnotations)
					{
						Rectangle elementBounds = visualArea.Bounds;
						foreach (Annotation annotation in visualArea.View.Model.Annotations)
						{
							// Each annotation is positioned against the bounds of the visual it
							// belongs to.
							annotationBundles.Add(annotation.ToBundle(elementBounds));
						}
					}
				}
			}

			var miscBundle = new JsonBundle();
			miscBundle["annotations"] = annotationBundles;

			miscBundle["containmentElementId"] = System.Guid.NewGuid(); // Element Id doesn't matter, as long as it is unique
			scriptBuilder.AppendFormat("Elteno.Export.View.initializePage('{0}', {1}, {2});", this.Id, layoutBundle.ToJson(), miscBundle.ToJson());
		}


		protected override void OnDisposeChildren()
		{
			// The list is cleared before the base disposes the children, so it keeps no reference
			// to the views being disposed.
			visualAreas.Clear();
			base.OnDisposeChildren();
		}


		protected static Size GetVisualizationAreaSize(Box visualizationAreaBox)
		{
			float scale = (float)visualizationAreaBox.Scale;
			Size areaSizeInPixels = visualizationAreaBox.GetBounds().Size;
			// Divides both sides by the box scale and rounds the result. For example, 900x600 at
			// scale 1.5 gives 600x400.
			return Size.Round(new SizeF(areaSizeInPixels.Width / scale, areaSizeInPixels.Height / scale));
		}


		JsonBundle GetLayout()
		{
			var layoutBundle = new JsonBundle();
			// The location stays that of the box, while the size is the unscaled one.
			var areaBounds = new Rectangle(visualizationAreaBox.GetBounds().Location, GetVisualizationAreaSize(visualizationAreaBox));
			layoutBundle["bounds"] = areaBounds.ToBundle();
			if (visualizationAreaBox.HasScale)
			{
				// Only the scale is set, so translateX and translateY are always written as 0.
				Transform transform = new Transform();
				transform.Scale = visualizationAreaBox.Scale;
				layoutBundle["transform"] = new JsonBundle()
					.Add("scale", transform.Scale)
					.Add("translateX", transform.TranslateX)
					.Add("translateY", transform.TranslateY);
			}
			layoutBundle["visuals"] = visualAreas.Select(visualArea => new JsonBundle
			{
				["domId"] = visualArea.View.GetDomId(),
				["viewId"] = visualArea.View.Id,
				["bounds"] = visualArea.Bounds.ToBundle()
			}).ToArray();
			return layoutBundle;
		}


		class Transform
		{
			public double Scale { get; set; }
			public double TranslateX { get; set; }
			public double TranslateY { get; set; }
		}
	}
}
