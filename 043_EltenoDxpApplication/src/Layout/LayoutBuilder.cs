/*
 * Rebuilds a page's splitter layout from a finished layout definition tree. ApplyLayout first maps
 * every visual in the tree to its page panel and rejects definitions that repeat a visual, name an
 * unknown one or leave panels out. It then removes the old splitters and gives each section a
 * fractional range of the page. A second walk of the tree creates a splitter at every boundary
 * between sibling items and, through ConnectionFrame, wires each splitter and panel to the
 * splitters that bound it. Finally, splitters and panel bounds are scaled to the page base size
 * and splitter crossings are detected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Layout
{
	[DoNotUseOutsideAssembly]
	internal static class LayoutBuilder
	{
		internal static void ApplyLayout(Page page, LayoutDefinition layoutDefinition)
		{
			Robustness.ValidateArgumentNotNull("page", page);
			Robustness.ValidateArgumentNotNull("layoutDefinition", layoutDefinition);
			// Both checks run before the page is touched, so a root-less or unfinished definition
			// leaves the existing splitters in place.
			if (layoutDefinition.Root == null)
			{
				throw new ArgumentException("Empty LayoutDefinition supplied.");
			}
			if (layoutDefinition.HasOpenSections)
			{
				throw new ArgumentException("Improperly ended LayoutDefinition supplied.");
			}
			Dictionary<Visual, VisualPanel> dictionary = new Dictionary<Visual, VisualPanel>();
			try
			{
				LookupVisualsRecurse(page, ref dictionary, layoutDefinition.Root);
				// Duplicates are rejected during the lookup, so the map holds one entry per
				// distinct visual. Fewer entries than page panels means some panel would have no
				// place in the layout.
				if (dictionary.Values.Count < page.VisualPanels.Count)
				{
					throw new ArgumentException("Not all panels were specified in the LayoutDefinition.");
				}
			}
			catch (ArgumentException)
			{
				dictionary.Clear();
				throw;
			}
			// This is reached only after validation succeeds; from here the page's splitters are
			// replaced wholesale.
			page.RemoveAllSplitters();
			// The root covers the whole page on both axes, so every share and splitter position
			// computed below is a fraction in 0..1.
			layoutDefinition.Root.SetShare(Orientation.Horizontal, new RangeF(0f, 1f));
			layoutDefinition.Root.SetShare(Orientation.Vertical, new RangeF(0f, 1f));
			ComputeSectionSharesRecurse(layoutDefinition.Root);
			// The root frame has no bounding splitters, so items at the page edges get null starts
			// or stops.
			ConnectionFrame connectionFrame = new ConnectionFrame(layoutDefinition.Root.Orientation);
			BuildLayoutRecurse(page, dictionary, connectionFrame, layoutDefinition.Root);
			// Splitters are created above at fractional positions; they and the panel bounds are
			// then scaled against Page.PageBaseSize.
			page.ScaleSplittersRelative(1.0, 1.0, Page.PageBaseSize);
			foreach (VisualPanel visualPanel in page.VisualPanels)
			{
				visualPanel.AdjustRelativeBounds(Page.PageBaseSize);
			}
			// Crossings are detected for all horizontal splitters before any vertical one.
			foreach (SplitterModel splitterModel in page.Splitters.FindAll(IsHorizontal))
			{
				splitterModel.DetectCrosses();
			}
			foreach (SplitterModel splitterModel in page.Splitters.FindAll(IsVertical))
			{
				splitterModel.DetectCrosses();
			}
			connectionFrame.Clear();
			dictionary.Clear();
		}

		/// <summary>
		/// Depth-first walk that records each visual with its page panel. A visual appearing twice,
		/// or one with no panel on the page, aborts the walk with ArgumentException.
		/// </summary>
		private static void LookupVisualsRecurse(Page worksheet, ref Dictionary<Visual, VisualPanel> visualsToPanels, LayoutDefinition.Section section)
		{
			for (int i = 0; i < section.Count; i++)
			{
				Visual visualAt = section.GetVisualAt(i);
				LayoutDefinition.Section sectionAt = section.GetSectionAt(i);
				if (visualAt != null)
				{
					if (visualsToPanels.ContainsKey(visualAt))
					{
						throw new ArgumentException("The Visual '" + visualAt.Title + "' supplied more than once.");
					}
					VisualPanel visualPanel = worksheet.FindPanelWithContent(visualAt);
					if (visualPanel == null)
					{
						throw new ArgumentException("The Visual '" + visualAt.Title + "' is not defined for page '" + worksheet.Title + "'.");
					}
					visualsToPanels.Add(visualAt, visualPanel);
				}
				else if (sectionAt != null)
				{
					LookupVisualsRecurse(worksheet, ref visualsToPanels, sectionAt);
				}
			}
		}

		/// <summary>
		/// Splits the section's range on the axis opposite its orientation among its items, by
		/// proportion. Nested sections receive their slice on that axis and inherit the parent's
		/// range on the other axis. For proportions 1 and 3 over [0,1], the widths are 0.25 and
		/// 0.75, giving slices [0,0.25] and [0.25,1]. A visual only advances the running low edge.
		/// </summary>
		private static void ComputeSectionSharesRecurse(LayoutDefinition.Section section)
		{
			RangeF share = section.GetShare(Not(section.Orientation));
			int count = section.Count;
			float proportionSum = section.Items.Sum((LayoutDefinition.LayoutItem item) => item.Proportion);
			float itemLow = share.Low;
			for (int i = 0; i < count; i++)
			{
				float itemWidth = section.GetItemAt(i).Proportion / proportionSum * share.Width;
				LayoutDefinition.Section sectionAt = section.GetSectionAt(i);
				if (sectionAt != null)
				{
					sectionAt.SetShare(Not(section.Orientation), new RangeF(itemLow, itemLow + itemWidth));
					sectionAt.SetShare(section.Orientation, section.GetShare(section.Orientation));
					ComputeSectionSharesRecurse(sectionAt);
				}
				itemLow += itemWidth;
			}
		}

		/// <summary>
		/// Repeats the share arithmetic: the running position after each item is its boundary with
		/// the next item. Every item but the last therefore ends in a new splitter of the section's
		/// orientation; proportions 1 and 3 over [0,1] yield one splitter at 0.25. Each nesting
		/// level flips the frame's iteration orientation, matching the alternating section
		/// orientations that LayoutDefinition enforces.
		/// </summary>
		private static void BuildLayoutRecurse(Page worksheet, Dictionary<Visual, VisualPanel> visualsToPanels, ConnectionFrame frame, LayoutDefinition.Section section)
		{
			int count = section.Count;
			RangeF share = section.GetShare(Not(section.Orientation));
			float proportionSum = section.Items.Sum((LayoutDefinition.LayoutItem item) => item.Proportion);
			// Copying the parent frame keeps the enclosing bounds on the other axis for every item
			// in this section.
			ConnectionFrame connectionFrame = new ConnectionFrame(frame);
			connectionFrame.IterationOrientation = Not(frame.IterationOrientation);
			float splitterPosition = share.Low;
			for (int i = 0; i < count; i++)
			{
				if (i > 0)
				{
					// Turns the previous item's end splitter into this item's start and clears the
					// end until it is set below.
					connectionFrame.Iterate();
				}
				splitterPosition += share.Width * section.GetItemAt(i).Proportion / proportionSum;
				if (i < count - 1)
				{
					SplitterModel splitterModel = worksheet.CreateSplitter(section.Orientation, splitterPosition);
					// The new splitter is attached to the parent frame's bounds, which are the
					// perpendicular splitters framing this whole section.
					frame.Connect(splitterModel);
					connectionFrame.EndSplitter = splitterModel;
				}
				else
				{
					// The last item ends where the enclosing item ends. This reads the same
					// start/stop slot that the EndSplitter setter writes, so it is null at a page
					// edge.
					connectionFrame.EndSplitter = frame.EndSplitterOrthogonal;
				}
				Visual visualAt = section.GetVisualAt(i);
				LayoutDefinition.Section sectionAt = section.GetSectionAt(i);
				if (visualAt != null)
				{
					connectionFrame.Connect(visualsToPanels[visualAt]);
				}
				else if (sectionAt != null)
				{
					// The nested section receives this frame, whose bounds now describe the
					// current item.
					BuildLayoutRecurse(worksheet, visualsToPanels, connectionFrame, sectionAt);
				}
			}
			connectionFrame.Clear();
		}

		/// <summary>
		/// Only two orientations are assumed: anything other than Horizontal maps to Horizontal.
		/// </summary>
		private static Orientation Not(Orientation orientation)
		{
			if (orientation != Orientation.Horizontal)
			{
				return Orientation.Horizontal;
			}
			return Orientation.Vertical;
		}

		private static bool IsHorizontal(SplitterModel s)
		{
			return s.Horizontal;
		}

		private static bool IsVertical(SplitterModel s)
		{
			return !s.Horizontal;
		}

		/// <summary>
		/// Holds up to four splitters bounding the current item, a start and stop pair on each
		/// axis. IterationOrientation selects which pair Iterate and EndSplitter move: Horizontal
		/// moves the vertical pair, and any other value moves the horizontal pair.
		/// </summary>
		private class ConnectionFrame
		{
			internal Orientation IterationOrientation
			{
				get
				{
					return this.iterationOrientation;
				}
				set
				{
					this.iterationOrientation = value;
				}
			}

			internal SplitterModel EndSplitter
			{
				set
				{
					if (this.iterationOrientation == Orientation.Horizontal)
					{
						this.verticalStop = value;
						return;
					}
					this.horizontalStop = value;
				}
			}

			internal SplitterModel EndSplitterOrthogonal
			{
				get
				{
					if (this.iterationOrientation != Orientation.Horizontal)
					{
						return this.verticalStop;
					}
					return this.horizontalStop;
				}
			}

			internal ConnectionFrame(Orientation iterationOrientation)
			{
				this.iterationOrientation = iterationOrientation;
			}

			internal ConnectionFrame(LayoutBuilder.ConnectionFrame frame)
			{
				this.iterationOrientation = frame.iterationOrientation;
				this.horizontalStart = frame.horizontalStart;
				this.horizontalStop = frame.horizontalStop;
				this.verticalStart = frame.verticalStart;
				this.verticalStop = frame.verticalStop;
			}

			internal void Iterate()
			{
				if (this.iterationOrientation == Orientation.Horizontal)
				{
					this.verticalStart = this.verticalStop;
					this.verticalStop = null;
					return;
				}
				this.horizontalStart = this.horizontalStop;
				this.horizontalStop = null;
			}

			/// <summary>
			/// A panel is registered with every non-null bound. A splitter is registered only with
			/// the bounds perpendicular to it: a horizontal splitter with the vertical pair, a
			/// vertical one with the horizontal pair. Start splitters list the child in ControlsTwo
			/// and stop splitters in ControlsOne.
			/// </summary>
			internal void Connect(SplitterChildNode child)
			{
				SplitterModel splitterModel = child as SplitterModel;
				if ((splitterModel == null || splitterModel.Horizontal) && this.verticalStart != null)
				{
					this.verticalStart.ControlsTwo.Add(child);
				}
				if ((splitterModel == null || splitterModel.Horizontal) && this.verticalStop != null)
				{
					this.verticalStop.ControlsOne.Add(child);
				}
				if ((splitterModel == null || !splitterModel.Horizontal) && this.horizontalStart != null)
				{
					this.horizontalStart.ControlsTwo.Add(child);
				}
				if ((splitterModel == null || !splitterModel.Horizontal) && this.horizontalStop != null)
				{
					this.horizontalStop.ControlsOne.Add(child);
				}
			}

			internal void Clear()
			{
				this.horizontalStart = null;
				this.horizontalStop = null;
				this.verticalStart = null;
				this.verticalStop = null;
			}

			private Orientation iterationOrientation;

			private SplitterModel horizontalStart;

			private SplitterModel horizontalStop;

			private SplitterModel verticalStart;

			private SplitterModel verticalStop;
		}
	}
}
