/*
 * Lays out a row or column of child web controls and generates client script for draggable
 * splitters between them. Each child is kept in a Layout that holds either a fixed preferred pixel
 * size or a ratio share of the space the fixed children leave over. Stack and UpdatePreferredSize
 * edit that list, and OnResize turns it into pixel bounds, records rendered sizes and re-emits the
 * splitters. A drag on the client comes back through ApplyActionCore as "SplitterDisplaced", which
 * adjusts the two neighbouring layouts, renormalizes the ratios and reruns OnResize. Only visible
 * children take part in layout, so splitter indices count visible children.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Rectangle = System.Drawing.Rectangle;
using SplitterModel = Elteno.Dxp.Application.Layout.SplitterModel;
using Elteno.Dxp.Application.WebView;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	class SplitterModelWebControl : WebControlBase
	{
		/// <summary>
		/// Splitter thickness in pixels, used both for this control's own splitters and for those
		/// built from a SplitterModel.
		/// </summary>
		public const int SplitterWidth = 4;
		/// <summary>
		/// Children in stacking order: list order is the on-screen order, left to right or top to
		/// bottom.
		/// </summary>
		private List<Layout> layouts = new List<Layout>();
		/// <summary>
		/// Sums over the visible layouts. CalculateLayoutInformation refreshes them before OnResize
		/// and SplitterDisplaced read them.
		/// </summary>
		private LayoutInformation layoutInfo = new LayoutInformation();

		private Orientation orientation;

		/// <summary>
		/// Receives the preferred sizes of the two children beside a dragged splitter once the
		/// resize caused by the drag is done; may be null.
		/// </summary>
		private readonly Action<int, int> preferredSizeChangeCallback;
		/// <summary>
		/// Set by SplitterDisplaced so that the next OnResize reports to the callback, and cleared
		/// there. It is an index into the visible layouts.
		/// </summary>
		private int? usedMovedSplitterIndex;

		/// <summary>
		/// Sizing rule for one child: a non-negative PreferredSize means a fixed pixel size;
		/// otherwise the child gets its Ratio share of the leftover space.
		/// </summary>
		class Layout
		{
			/// <summary>
			/// Pixel extent along the stacking axis from the last OnResize, used as the base for
			/// the drag arithmetic.
			/// </summary>
			public int RenderedSize { get; set; }
			public double Ratio
			{
				get { return ratio; }
				set { ratio = value; }
			}
			public int PreferredSize
			{
				get { return preferredSize; }
				set { preferredSize = value; }
			}
			/// <summary>
			/// The ratio constructor stores -1, which marks a proportional child.
			/// </summary>
			public bool IsFixed { get { return preferredSize >= 0; } }
			public WebControlBase Control { get { return webControl; } }
			public Layout(WebControlBase webControl, double ratio)
			{
				System.Diagnostics.Debug.Assert(webControl != null);
				const int notFixed = -1;
				this.webControl = webControl;
				this.Ratio = ratio;
				PreferredSize = notFixed;
			}
			/// <summary>
			/// Fixed layouts keep Ratio at 0, so the sum in Normalize counts only proportional
			/// children.
			/// </summary>
			public Layout(WebControlBase webControl, int preferredSize)
			{
				System.Diagnostics.Debug.Assert(webControl != null);
				Ratio = 0.0;
				this.webControl = webControl;
				this.PreferredSize = preferredSize;
			}
			private double ratio;
			private int preferredSize;
			private WebControlBase webControl;
		}

		internal SplitterModelWebControl(Orientation orientation)
			: this(orientation, null)
		{
		}

		internal SplitterModelWebControl(Orientation orientation, Action<int, int> preferredSizeChangeCallback)
		{
			this.orientation = orientation;
			this.preferredSizeChangeCallback = preferredSizeChangeCallback;
		}

		/// <summary>
		/// True when at least one child is visible, and false when there are no children.
		/// </summary>
		public override bool Visible
		{
			get
			{
				foreach (Layout layout in layouts)
				{
					if (layout.Control.Visible) return true;
				}

				return false;
			}
		}

		protected virtual bool DisableSplitters
		{
			get { return false; }
		}

		/// <summary>
		/// A preferred size of -1 makes the child proportional.
		/// </summary>
		internal void Stack(WebControlBase control)
		{
			Stack(control, -1);
		}

		internal void Stack(WebControlBase control, int preferredSize)
		{
			Stack(control, preferredSize, -1);
		}

		/// <summary>
		/// The control is registered as a child before its layout is recorded; a position outside
		/// 0..Count appends it.
		/// </summary>
		internal void Stack(WebControlBase control, int preferredSize, int position)
		{
			AddControl(control, DockStyle.None);

			AddLayout(control, preferredSize, position);
		}

		/// <summary>
		/// Only the sizing list is emptied; controls that were already added stay children.
		/// </summary>
		internal void ClearLayouts()
		{
			layouts.Clear();
		}

		private void AddLayout(WebControlBase control, int preferredSize, int position)
		{
			if (preferredSize >= 0)
			{
				if (position < 0 || position > layouts.Count)
					layouts.Add(new Layout(control, preferredSize));
				else
					layouts.Insert(position, new Layout(control, preferredSize));
			}
			else
			{
				// Counts the proportional layouts, including hidden ones, so the new child starts
				// with a 1/n share. Example: two existing at 0.5 each give the new one 0.5, the
				// sum is 1.5, and Normalize makes all three 1/3. With none present it gets 1.0.
				int notFixed = 0;
				foreach (Layout layout in layouts)
				{
					if (!layout.IsFixed)
					{
						notFixed += 1;
					}
				}

				double ratio = notFixed == 0 ? 1.0 : 1.0 / notFixed;

				if (position < 0 || position > layouts.Count)
					layouts.Add(new Layout(control, ratio));
				else
					layouts.Insert(position, new Layout(control, ratio));

				Normalize();
			}
		}

		/// <summary>
		/// Replaces the control's layout at the same index with the new size; a negative size turns
		/// it proportional. An unchanged size or an unknown control returns without doing anything.
		/// </summary>
		internal void UpdatePreferredSize(WebControlBase control, int preferredSize)
		{
			int index = -1;
			foreach (var layout in layouts)
			{
				if (layout.Control == control) // Same instance, reference comparison is fine here
				{
					if (layout.PreferredSize == preferredSize)
					{
						return;
					}

					index = layouts.IndexOf(layout);
					break;
				}
			}

			if (index != -1)
			{
				// Removing and re-adding rebuilds the entry through the matching constructor and
				// recomputes its ratio share.
				layouts.RemoveAt(index);
				AddLayout(control, preferredSize, index);
				// Lays out again at once with the current bounds.
				OnResize(Bounds);
			}
		}

		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			// Callback posted by the script that BuildCreateSplitterScript generates; every other
			// identifier goes to the base class.
			if (("SplitterDisplaced").Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				SplitterDisplaced(arguments);
				return true;
			}
			else { return base.ApplyActionCore(callbackIdentifier, arguments); }
		}

		private void SplitterDisplaced(string args)
		{
			// The JSON has the shape built in the script: SplitterIdentifier, Displacement and
			// SnapIdentifiers.
			SplitterDisplacement argsObj = JsonSerializer.Deserialize<SplitterDisplacement>(args);

			int splitterIndex = argsObj.SplitterIdentifier;
			int displacement = argsObj.Displacement;

			usedMovedSplitterIndex = splitterIndex;

			CalculateLayoutInformation();

			// Pixels now taken by the proportional visible children. Dividing the drag by this
			// gives the ratio change: 400 px and a 40 px drag give 0.1.
			int sumRange = layoutInfo.SumRenderedSize - layoutInfo.SumRenderedFixedSize;

			List<Layout> visibleLayouts = GetVisibleLayouts();
			Layout firstControl = visibleLayouts[splitterIndex];
			Layout secondControl = visibleLayouts[splitterIndex + 1];

			double displacementRatio = displacement / (double)sumRange;
			// Converts the pixel drag to preferred-size units, because fixed children may have
			// been scaled down. Example: preferred 600 rendered as 300 makes a 10 px drag worth
			// 20.
			int displacementPreferred = (int)(displacement * (layoutInfo.SumPreferredSize / (double)layoutInfo.SumRenderedFixedSize));

			// The first child grows and the second shrinks by the same amount, so a positive
			// displacement moves the splitter toward the second child. Preferred sizes stay at
			// least 1, and ratios stay within 0.01..100.
			if (firstControl.IsFixed)
			{
				firstControl.PreferredSize += displacementPreferred;
				firstControl.PreferredSize = Math.Max(1, firstControl.PreferredSize);
			}
			else
			{
				firstControl.Ratio += displacementRatio;
				firstControl.Ratio = Math.Min(100.0, Math.Max(0.01, firstControl.Ratio));
			}

			if (secondControl.IsFixed)
			{
				secondControl.PreferredSize -= displacementPreferred;
				secondControl.PreferredSize = Math.Max(1, secondControl.PreferredSize);
			}
			else
			{
				secondControl.Ratio -= displacementRatio;
				secondControl.Ratio = Math.Min(100.0, Math.Max(0.01, secondControl.Ratio));
			}

			// Ratios are brought back to a sum of 1 before the layout is redone.
			Normalize();

			UpdateSplitters();
			OnResize(Bounds);
		}

		protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
		{
			base.GetContentInitializationScripts(scriptBuilder);
			CreateSplitters(scriptBuilder);
		}

		// Recreates the splitters so that they match the current pixel sizes of the controls.
		private void UpdateSplitters()
		{
			EnqueueScript("UpdateSplitters", delegate(StringBuilder sb)
			{
				// Existing splitters for this container are removed first so that none are left at
				// outdated positions.
				sb.AppendFormat("Splitter.removeSplitters('{0}');", Id);
				CreateSplitters(sb);
			});
		}

		/// <summary>
		/// Fixed children share min(sumPreferred, available), scaled together, so they shrink in
		/// step when space is short. Proportional children split what exceeds sumPreferred by
		/// Ratio/sumRatio. Example: width 1000, fixed 200 and two ratios of 0.5 give 200, 400 and
		/// 400.
		/// </summary>
		protected override void OnResize(System.Drawing.Rectangle availableArea)
		{
			base.OnResize(availableArea);
			CalculateLayoutInformation();

			List<Layout> visibleControls = GetVisibleLayouts();

			int sumPreferred = layoutInfo.SumPreferredSize;
			double sumRatio = layoutInfo.SumRatio;

			// Both axes are computed, but only the one along the orientation is read below.
			Size sizeLeftToDistribute = new Size(Math.Max(0, availableArea.Width - sumPreferred), Math.Max(0, availableArea.Height - sumPreferred));
			Size totalSize = new Size(Math.Max(0, Math.Min(sumPreferred, availableArea.Width)), Math.Max(0, Math.Min(sumPreferred, availableArea.Height)));
			// Positions accumulate as doubles, and only start and extent are rounded, so rounding
			// errors do not pile up across children.
			double cumulativeStart = 0, cumulativeEnd = 0;

			for (int i = 0; i < visibleControls.Count; i++)
			{
				cumulativeStart = cumulativeEnd;

				Rectangle bounds;
				if (orientation == Orientation.Horizontal)
				{
					if (visibleControls[i].IsFixed)
						cumulativeEnd += visibleControls[i].PreferredSize * ((double) totalSize.Width / sumPreferred);
					else
						cumulativeEnd += visibleControls[i].Ratio / sumRatio * sizeLeftToDistribute.Width;

					bounds = new Rectangle((int)Math.Round(cumulativeStart), 0, (int)Math.Round(cumulativeEnd - cumulativeStart), availableArea.Height);
				}
				else
				{
					if (visibleControls[i].IsFixed)
						cumulativeEnd += visibleControls[i].PreferredSize * ((double) totalSize.Height / sumPreferred);
					else
						cumulativeEnd += visibleControls[i].Ratio / sumRatio * sizeLeftToDistribute.Height;

					bounds = new Rectangle(0, (int)Math.Round(cumulativeStart), availableArea.Width, (int)Math.Round(cumulativeEnd - cumulativeStart));
				}

				visibleControls[i].RenderedSize = (int)Math.Round(cumulativeEnd - cumulativeStart);
				visibleControls[i].Control.Bounds = new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			}

			// After a drag, reports the new preferred sizes of the two neighbours of the moved
			// splitter.
			if (usedMovedSplitterIndex.HasValue && preferredSizeChangeCallback != null)
			{
				preferredSizeChangeCallback(visibleControls[usedMovedSplitterIndex.Value].PreferredSize, visibleControls[usedMovedSplitterIndex.Value + 1].PreferredSize);
			}

			usedMovedSplitterIndex = null;

			// Splitters are placed from the Bounds set above, so they are regenerated after every
			// resize.
			UpdateSplitters();
		}

		private void CreateSplitters(StringBuilder sb)
		{
			if (DisableSplitters)
				return;

			List<Layout> visibleControls = GetVisibleLayouts();

			// n visible children give n-1 splitters, each indexed by the visible index of the
			// child before it.
			for (int i = 0; i < visibleControls.Count - 1; i++)
			{
				sb.Append(CreateSplitterBetween(i, visibleControls[i].Control, visibleControls[i + 1].Control));
			}
		}

		private List<Layout> GetVisibleLayouts()
		{
			List<Layout> visibleControls = new List<Layout>();

			foreach (Layout layout in layouts)
			{
				if (layout.Control.Visible)
				{
					visibleControls.Add(layout);
				}
			}

			return visibleControls;
		}

		/// <summary>
		/// Hidden layouts are skipped; RenderedSize counts toward the total for both kinds and
		/// toward the fixed total only for fixed ones.
		/// </summary>
		private void CalculateLayoutInformation()
		{
			double sumRatio = 0.0;
			int sumPreferred = 0, sumRenderedFixed = 0, sumRendered = 0;

			foreach (Layout layout in layouts)
			{
				if (!layout.Control.Visible)
					continue;

				if (layout.IsFixed)
				{
					sumPreferred += layout.PreferredSize;
					sumRenderedFixed += layout.RenderedSize;
				}
				else
				{
					sumRatio += layout.Ratio;
				}

				sumRendered += layout.RenderedSize;
			}

			layoutInfo = new LayoutInformation(sumRatio, sumPreferred, sumRenderedFixed, sumRendered);
		}

		private struct LayoutInformation
		{
			double sumRatio;
			int sumPreferredSize;
			int sumRenderedFixedSize;
			int sumRenderedSize;

			internal double SumRatio { get { return sumRatio; } }
			internal int SumPreferredSize { get { return sumPreferredSize; } }
			internal int SumRenderedFixedSize { get { return sumRenderedFixedSize; } }
			internal int SumRenderedSize { get { return sumRenderedSize; } }
			internal LayoutInformation(double sumRatio, int sumPreferredSize, int sumRenderedFixedSize, int sumRenderedSize)
			{
				this.sumRatio = sumRatio;
				this.sumPreferredSize = sumPreferredSize;
				this.sumRenderedFixedSize = sumRenderedFixedSize;
				this.sumRenderedSize = sumRenderedSize;
			}
		}

		/// <summary>
		/// Divides every ratio by the total so the proportional ones sum to 1 while fixed ones stay
		/// 0; a total of zero or less leaves them as they are.
		/// </summary>
		private void Normalize()
		{
			double sumRatio = 0.0;

			foreach (Layout layout in layouts)
			{
				sumRatio += layout.Ratio;
			}

			if (sumRatio <= 0.0)
				return;

			for (int i = 0; i < layouts.Count; i++)
			{
				layouts[i].Ratio /= sumRatio;
			}
		}

		/// <summary>
		/// The bar starts extraMargin pixels before the end of the first child and is SplitterWidth
		/// thick. The limits are how far it may move into each child, that child's extent minus the
		/// margin. A vertical stack gets a horizontal bar, so the orientation passed to the script
		/// is flipped.
		/// </summary>
		private string CreateSplitterBetween(int splitterIndex, WebControlBase firstControl, WebControlBase secondControl)
		{
			const int extraMargin = 2;
			const int splitterWidth = SplitterWidth;
			JsonRectangle splitterBounds = new JsonRectangle();
			int lowerLimit;
			int upperLimit;

			if (orientation == Orientation.Vertical)
			{
				splitterBounds.x = firstControl.Bounds.X;
				splitterBounds.y = firstControl.Bounds.Y + firstControl.Bounds.Height - extraMargin;
				splitterBounds.width = firstControl.Bounds.Width;
				splitterBounds.height = splitterWidth;
				lowerLimit = firstControl.Bounds.Height - extraMargin;
				upperLimit = secondControl.Bounds.Height - extraMargin;
			}
			else
			{
				splitterBounds.x = firstControl.Bounds.X + firstControl.Bounds.Width - extraMargin;
				splitterBounds.y = firstControl.Bounds.Y;
				splitterBounds.width = splitterWidth;
				splitterBounds.height = firstControl.Bounds.Height;
				lowerLimit = firstControl.Bounds.Width - extraMargin;
				upperLimit = secondControl.Bounds.Width - extraMargin;
			}

			double scale = 1.0;

			return BuildCreateSplitterScript(Id, (Rectangle)splitterBounds, orientation == Orientation.Vertical ? Orientation.Horizontal : Orientation.Vertical, lowerLimit, upperLimit, splitterIndex, scale);
		}

		/// <summary>
		/// The container id doubles as the web view id that receives the callback.
		/// </summary>
		private static string BuildCreateSplitterScript(string containerId, Rectangle bounds, Orientation orientation,
			int lowerLimit, int upperLimit, int splitterIndex, int[] snapIdentifiers, int[] snaps, bool addSplitterLine, double scale)
		{
			return BuildCreateSplitterScript(containerId, containerId, bounds, orientation, lowerLimit, upperLimit,
				splitterIndex, snapIdentifiers, snaps, addSplitterLine, scale);
		}

		/// <summary>
		/// The generated JavaScript callback packs the displacement, the snap list and the fixed
		/// splitter index into args and enqueues a 'SplitterDisplaced' request with it as JSON. A
		/// new Guid gives each splitter element its own id.
		/// </summary>
		private static string BuildCreateSplitterScript(string webViewId, string containerId, Rectangle bounds, Orientation orientation,
			int lowerLimit, int upperLimit, int splitterIndex, int[] snapIdentifiers, int[] snaps, bool addSplitterLine, double scale)
		{
			var splitterBounds = new JsonRectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			string jsonArraySnapRange = JsonSerializer.Serialize(snaps);
			string jsonArraySnapIdentifiers = JsonSerializer.Serialize(snapIdentifiers);

			var requestBuilder = new StringBuilder();
			requestBuilder.AppendLine("var args = ");
			requestBuilder.AppendLine("{");
			requestBuilder.AppendLine("SplitterIdentifier : " + splitterIndex.ToString() + ",");
			requestBuilder.AppendLine("Displacement : displacement,");
			requestBuilder.AppendLine("SnapIdentifiers : snapList");
			requestBuilder.AppendLine("}");

			var callbackBuilder = new StringBuilder();
			callbackBuilder.AppendLine("function(displacement, snapList)");
			callbackBuilder.AppendLine("{");
			callbackBuilder.AppendLine(requestBuilder.ToString());
			callbackBuilder.AppendLine("Ajax.enqueueRequest('" + webViewId + "', 'SplitterDisplaced', JSON.stringify(args));");
			callbackBuilder.AppendLine("}");
			string callback = callbackBuilder.ToString();

			return Localization.FormatInvariant("Splitter.create('{0}','{1}',{2},{3},{4},{5},{6},{7},{8},{9},{10});",
				containerId,
				Guid.NewGuid(),
				splitterBounds,
				orientation == Orientation.Vertical ? "true" : "false",
				lowerLimit,
				upperLimit,
				callback,
				jsonArraySnapIdentifiers,
				jsonArraySnapRange,
				addSplitterLine ? "true" : "false",
				scale);
		}

		/// <summary>
		/// Takes the bounds and movement limits from the splitter model. It shifts the bounds by 1
		/// pixel across the bar and sets the thickness to SplitterWidth, and draws no splitter
		/// line.
		/// </summary>
		public static string BuildCreateSplitterScript(Elteno.Dxp.Application.VisualizationAreaLayout visualizationAreaLayout, string webViewId, string containerId, SplitterModel splitter,
			int splitterIndex,
			int[] snapIdentifiers,
			int[] snaps,
			double accumulatedScale)
		{
			Rectangle splitterBounds = ((SplitterChildNode)splitter).GetAbsoluteBounds(visualizationAreaLayout);
			int lowerLimit = splitter.GetAllowedAbsoluteDistanceForControlsOne(visualizationAreaLayout);
			int upperLimit = splitter.GetAllowedAbsoluteDistanceForControlsTwo(visualizationAreaLayout);
			Orientation orientation = splitter.Orientation;

			if (orientation == Orientation.Horizontal)
			{
				splitterBounds.Offset(0, 1);
				splitterBounds.Height = SplitterWidth;
			}
			else
			{
				splitterBounds.Offset(1, 0);
				splitterBounds.Width = SplitterWidth;
			}

			return BuildCreateSplitterScript(webViewId, containerId, splitterBounds, orientation, lowerLimit, upperLimit, splitterIndex, snapIdentifiers, snaps, false, accumulatedScale);
		}

		/// <summary>
		/// Variant without snap points.
		/// </summary>
		public static string BuildCreateSplitterScript(string containerId, Rectangle bounds, Orientation orientation,
			int lowerLimit, int upperLimit, int splitterIndex, double accumulatedScale, bool addSplitterLine = false)
		{
			return BuildCreateSplitterScript(containerId, bounds, orientation, lowerLimit, upperLimit, splitterIndex, null, null, addSplitterLine, accumulatedScale);
		}
	}
}
