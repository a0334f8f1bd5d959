/*
 * Records a layout as a tree built through a sequence of calls. The first Begin call creates the
 * root section, later Begin calls open a child inside the current section, Add appends a visual
 * with a proportion to the current section, and EndSection returns to the parent. Ending the root
 * leaves no current section, which LayoutBuilder requires before it applies the definition to a
 * page.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Layout
{
	/// <summary>
	/// Instances of this class describe a layout of a <see cref="T:Elteno.Dxp.Application.Layout.Page" />.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class LayoutDefinition
	{
		[ApiVersion("2.0")]
		public LayoutDefinition()
		{
		}

		[ApiVersion("2.0")]
		public void BeginStackedSection()
		{
			this.BeginStackedSection(1f);
		}

		[ApiVersion("7.8.0")]
		public void BeginStackedSection(float proportion)
		{
			LayoutDefinition.ValidateProportion(proportion);
			// Stacked sections use Horizontal orientation and side-by-side sections Vertical;
			// LayoutBuilder creates the splitters between a section's items with the section's
			// orientation.
			this.BeginSection(Orientation.Horizontal, proportion);
		}

		[ApiVersion("2.0")]
		public void BeginSideBySideSection()
		{
			this.BeginSideBySideSection(1f);
		}

		[ApiVersion("7.8.0")]
		public void BeginSideBySideSection(float proportion)
		{
			LayoutDefinition.ValidateProportion(proportion);
			this.BeginSection(Orientation.Vertical, proportion);
		}

		[ApiVersion("2.0")]
		public void Add(Visual visual)
		{
			this.Add(visual, 1f);
		}

		[ApiVersion("7.8.0")]
		public void Add(Visual visual, float proportion)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);
			LayoutDefinition.ValidateProportion(proportion);
			if (this.root == null)
			{
				throw new InvalidOperationException("Must call BeginStackedSection() or BeginSideBySideSection() before adding.");
			}
			this.current.Add(visual, proportion);
			// The flag covers the whole definition, not just the current section.
			this.hasVisual = true;
		}

		[ApiVersion("2.0")]
		public void EndSection()
		{
			if (this.current == null)
			{
				throw new InvalidOperationException("No section to end.");
			}
			// Only ending the root requires a visual somewhere in the tree; nested sections may be
			// ended empty.
			if (!this.hasVisual && this.current.Parent == null)
			{
				throw new InvalidOperationException("Must add at least one Visual before ending definition.");
			}
			// Ending the root sets current to null, which HasOpenSections reports as finished and
			// which BeginSection then rejects.
			this.current = this.current.Parent;
		}

		private void BeginSection(Orientation orientation, float proportion)
		{
			if (this.root == null)
			{
				LayoutDefinition.Section section = new LayoutDefinition.Section(orientation, null);
				this.root = section;
				this.current = section;
				return;
			}
			if (this.current == null)
			{
				throw new InvalidOperationException("Cannot begin a section once the root section has been ended.");
			}
			// Nested sections must alternate orientation with their parent; LayoutBuilder flips
			// its frame orientation once per nesting level.
			if (orientation == this.current.Orientation)
			{
				throw new InvalidOperationException("Cannot begin a section with the same orientation as current section.");
			}
			LayoutDefinition.Section section2 = new LayoutDefinition.Section(orientation, this.current);
			this.current.Add(section2, proportion);
			this.current = section2;
		}

		internal LayoutDefinition.Section Root
		{
			get
			{
				return this.root;
			}
		}

		internal bool HasOpenSections
		{
			get
			{
				return this.current != null;
			}
		}

		/// <summary>
		/// The range check runs from MinProportion to MaxProportion, written here as literals. Zero
		/// and negative proportions fail it, so the proportion sum LayoutBuilder divides by is
		/// positive for any non-empty section.
		/// </summary>
		private static void ValidateProportion(float proportion)
		{
			Robustness.ValidateArgumentRange("proportion", 1E-12f, 1E+12f, (double)proportion);
		}

		private const float DefaultProportion = 1f;

		[DoNotUseOutsideAssembly]
		internal const float MinProportion = 1E-12f;

		[DoNotUseOutsideAssembly]
		internal const float MaxProportion = 1000000000000f;

		private LayoutDefinition.Section root;

		private LayoutDefinition.Section current;

		private bool hasVisual;

		/// <summary>
		/// One node of the tree: an ordered list of visuals and child sections with their
		/// proportions. The two share ranges keep their default values until LayoutBuilder assigns
		/// them as fractions of the page per axis.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class Section
		{
			internal Section(Orientation orientation, LayoutDefinition.Section parent)
			{
				this.orientation = orientation;
				this.items = new List<LayoutDefinition.LayoutItem>();
				this.parent = parent;
			}

			internal Orientation Orientation
			{
				get
				{
					return this.orientation;
				}
			}

			internal LayoutDefinition.Section Parent
			{
				get
				{
					return this.parent;
				}
			}

			internal int Count
			{
				get
				{
					return this.items.Count;
				}
			}

			internal void Add(object item, float proportion)
			{
				this.items.Add(new LayoutDefinition.LayoutItem(item, proportion));
			}

			internal RangeF GetShare(Orientation orientation)
			{
				if (orientation != Orientation.Horizontal)
				{
					return this.verticalShare;
				}
				return this.horizontalShare;
			}

			internal void SetShare(Orientation orientation, RangeF share)
			{
				if (orientation == Orientation.Horizontal)
				{
					this.horizontalShare = share;
					return;
				}
				this.verticalShare = share;
			}

			internal IEnumerable<LayoutDefinition.LayoutItem> Items
			{
				get
				{
					return this.items;
				}
			}

			internal LayoutDefinition.LayoutItem GetItemAt(int index)
			{
				return this.items[index];
			}

			/// <summary>
			/// Each item is either a Visual or a Section. The as casts return null for the other
			/// kind, which is how callers tell them apart.
			/// </summary>
			internal LayoutDefinition.Section GetSectionAt(int index)
			{
				return this.items[index].Item as LayoutDefinition.Section;
			}

			internal Visual GetVisualAt(int index)
			{
				return this.items[index].Item as Visual;
			}

			private readonly Orientation orientation;

			private readonly List<LayoutDefinition.LayoutItem> items;

			private readonly LayoutDefinition.Section parent;

			private RangeF horizontalShare;

			private RangeF verticalShare;
		}

		/// <summary>
		/// Pairs an item with its relative size. Proportions act as weights, so 1 and 3 give the
		/// items a quarter and three quarters of the section.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class LayoutItem
		{
			public object Item { get; private set; }

			public float Proportion { get; private set; }

			public LayoutItem(object item, float proportion)
			{
				this.Item = item;
				this.Proportion = proportion;
			}
		}
	}
}
