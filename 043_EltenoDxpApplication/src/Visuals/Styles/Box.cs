using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using JetBrains.Annotations;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using INode = Elteno.Dxp.Framework.Styles.ContainmentModel.INode;
using FontStyle = Elteno.Dxp.Framework.Styles.FontStyle;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Styles
{
	/// <summary>
	/// Represents a styled box with properties.
	/// </summary>
	[DebuggerDisplay("Box {Name} Locked={IsLocked}")]
	internal class Box : IBoxStyle, IStyledElement, IStyleExpressionEnvironmentCache
	{
		/// <summary>
		/// Walked by Offset, AccumulatedScale, ViewSettings, Lock and GetPath; a box never outlives
		/// a change of parent because the field is readonly.
		/// </summary>
		private readonly Box parent;

		[CanBeNull]
		private HashSet<String> classes;
		private DockingStyle dockingStyle;
		private Size innerSize;
		/// <summary>
		/// Volatile so a lock taken on one thread is seen by readers on others, which then start
		/// using the property cache.
		/// </summary>
		private volatile Boolean isLocked;
		private volatile String lockStackTrace;
		private readonly INode styleNode;
		private readonly StyleSheet styleSheet;
		[CanBeNull]
		private Point? position;
		private BoxPositioningMethod positioningMethod;
		[CanBeNull]
		private HashSet<String> pseudoClasses;
		private Double scale = 1;
		[CanBeNull]
		private JsonBundle tag;
		[CanBeNull]
		private Object data;
		/// <summary>
		/// Only created once the box is locked; while unlocked every style lookup is recomputed so
		/// class changes are never served stale.
		/// </summary>
		[CanBeNull]
		private ConcurrentDictionary<String, Object> propertyCache;
		private ViewSettings viewSettings;
		[CanBeNull]
		private StyledElementPath path;
		/// <summary>
		/// Shared empty result for EnumerateClasses and EnumeratePseudoClasses when no set was ever
		/// created.
		/// </summary>
		private static readonly String[] Empty = new String[0];

		/// <summary>
		/// Initializes a new instance of the Box class.
		/// </summary>
		/// <param name="styleNode">The style node for this box.</param>
		/// <param name="parent">The optional parent box.</param>
		/// <param name="overrideStyleSheet">An optional style sheet to override for this subtree.</param>
		public Box(INode styleNode, [CanBeNull] Box parent, StyleSheet overrideStyleSheet = null)
		{
			Robustness.ValidateArgumentNotNull("styleNode", styleNode);

			if (parent != null)
			{
				// The style node of a child must be a direct child of the parent's style node, or
				// style resolution would walk the wrong chain.
				Robustness.Validate(styleNode.Parent == parent.StyleNode, "Attempt to create a box with incorrect parent.");
				StyleSheet parentStyleSheet = parent.StyleSheet;
				if (parentStyleSheet != null)
				{
					// The override is layered on the parent's sheet, so the subtree sees both;
					// when the parent has no sheet the override alone is used, which may be null.
					this.styleSheet = parentStyleSheet.AddOverride(overrideStyleSheet);
				}
				else
				{
					this.styleSheet = overrideStyleSheet;
				}
			}

			this.styleNode = styleNode;
			this.parent = parent;
		}

		/// <summary>
		/// Initializes a new instance of the Box class.
		/// </summary>
		/// <param name="indexedStyleNode">An indexed version of the given style node.</param>
		/// <param name="parent">The optional parent box.</param>
		/// <param name="overrideStyleSheet">An optional style sheet to override for this subtree.</param>
		public Box([NotNull] IIndexedNode indexedStyleNode, [NotNull] Box parent, StyleSheet overrideStyleSheet = null)
			: this(indexedStyleNode[parent.StyleNode], parent, overrideStyleSheet)
		{
		}

		/// <summary>
		/// Initializes a new instance of the Box class.
		/// </summary>
		/// <param name="styleNode">The style node for this box.</param>
		/// <param name="styleSheet">The style sheet for this subtree.</param>
		public Box(INode styleNode, StyleSheet styleSheet)
		{
			Robustness.ValidateArgumentNotNull("styleNode", styleNode);
			Robustness.ValidateArgumentNotNull("styleSheet", styleSheet);

			this.styleNode = styleNode;
			// Passing null to the other constructor would be ambiguous between the StyleSheet and
			// Box overloads, so this constructor assigns fields itself.
			this.parent = null; // Must be explicit due to overload ambiguity.
			this.styleSheet = styleSheet;
		}

		public ColorInfo BackgroundColor => BoxPropertyNames.BackgroundColor.GetCachedValue(StyleSheet, this, PropertyCache);

		public BackgroundImage BackgroundImage => BoxPropertyNames.BackgroundImage.GetCachedValue(StyleSheet, this, PropertyCache);

		public BackgroundRepeat BackgroundRepeat => BoxPropertyNames.BackgroundRepeat.GetCachedValue(StyleSheet, this, PropertyCache);

		public BackgroundSize BackgroundSize => BoxPropertyNames.BackgroundSize.GetCachedValue(StyleSheet, this, PropertyCache);

		public LineHeight LineHeight => BoxPropertyNames.LineHeight.GetCachedValue(StyleSheet, this, PropertyCache);

		public ColorInfo BorderBottomColor => BoxPropertyNames.BorderBottomColor.GetCachedValue(StyleSheet, this, PropertyCache);

		public BorderRadius BorderBottomLeftRadius => BoxPropertyNames.BorderBottomLeftRadius.GetCachedValue(StyleSheet, this, PropertyCache);

		public BorderRadius BorderBottomRightRadius => BoxPropertyNames.BorderBottomRightRadius.GetCachedValue(StyleSheet, this, PropertyCache);

		/// <summary>
		/// A BorderStyle of None zeroes the effective width even when a width is set; the Raw
		/// property keeps the sheet value.
		/// </summary>
		public Int32 BorderBottomWidth => BorderStyle == BorderStyle.None ? 0 : BorderBottomWidthRaw;

		public Int32 BorderBottomWidthRaw => BoxPropertyNames.BorderBottomWidth.GetCachedValue(StyleSheet, this, PropertyCache);

		public ColorInfo BorderLeftColor => BoxPropertyNames.BorderLeftColor.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 BorderLeftWidth => BorderStyle == BorderStyle.None ? 0 : BorderLeftWidthRaw;

		public Int32 BorderLeftWidthRaw => BoxPropertyNames.BorderLeftWidth.GetCachedValue(StyleSheet, this, PropertyCache);

		public ColorInfo BorderRightColor => BoxPropertyNames.BorderRightColor.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 BorderRightWidth => BorderStyle == BorderStyle.None ? 0 : BorderRightWidthRaw;

		public Int32 BorderRightWidthRaw => BoxPropertyNames.BorderRightWidth.GetCachedValue(StyleSheet, this, PropertyCache);

		public BorderStyle BorderStyle => BoxPropertyNames.BorderStyle.GetCachedValue(StyleSheet, this, PropertyCache);

		public ColorInfo BorderTopColor => BoxPropertyNames.BorderTopColor.GetCachedValue(StyleSheet, this, PropertyCache);

		public BorderRadius BorderTopLeftRadius => BoxPropertyNames.BorderTopLeftRadius.GetCachedValue(StyleSheet, this, PropertyCache);

		public BorderRadius BorderTopRightRadius => BoxPropertyNames.BorderTopRightRadius.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 BorderTopWidth => BorderStyle == BorderStyle.None ? 0 : BorderTopWidthRaw;

		public Int32 BorderTopWidthRaw => BoxPropertyNames.BorderTopWidth.GetCachedValue(StyleSheet, this, PropertyCache);

		public BoxShadow BoxShadow => BoxPropertyNames.BoxShadow.GetCachedValue(StyleSheet, this, PropertyCache);

		public Textorientation TextOrientation => BoxPropertyNames.TextOrientation.GetCachedValue(StyleSheet, this, PropertyCache);

		/// <summary>
		/// Gets the origin of children to this box in their parents coordinate system.
		/// </summary>
		public Point ChildrenOrigin => new Point(this.MarginLeft + BorderLeftWidth, this.MarginTop + BorderTopWidth);

		/// <summary>
		/// Gets the color of this element.
		/// </summary>
		public ColorInfo Color => BoxPropertyNames.Color.GetCachedValue(StyleSheet, this, PropertyCache);

		/// <summary>
		/// Gets the color palette of this element.
		/// </summary>
		public ColorInfoPalette ColorPalette => BoxPropertyNames.ColorPalette.GetCachedValue(StyleSheet, this, PropertyCache);

		/// <summary>
		/// Gets or sets a value indicating what data that is associated with this box.
		/// </summary>
		public Object Data
		{
			get { return this.data; }
			set
			{
				this.ValidateOpenForModifications();
				this.data = value;
			}
		}

		/// <summary>
		/// Gets or sets which side in this box that content will be docked to.
		/// </summary>
		public DockingStyle DockingStyle
		{
			get { return this.dockingStyle; }
			set
			{
				this.ValidateOpenForModifications();
				this.dockingStyle = value;
			}
		}

		public StyleExpressionEnvironment Environment { get; set; }

		public String FontFamily => BoxPropertyNames.FontFamily.GetCachedValue(StyleSheet, this, PropertyCache);

		public Single FontSize => BoxPropertyNames.FontSize.GetCachedValue(StyleSheet, this, PropertyCache);

		public FontStyle FontStyle => BoxPropertyNames.FontStyle.GetCachedValue(StyleSheet, this, PropertyCache);

		public FontVariant FontVariant => BoxPropertyNames.FontVariant.GetCachedValue(StyleSheet, this, PropertyCache);

		public FontWeight FontWeight => BoxPropertyNames.FontWeight.GetCachedValue(StyleSheet, this, PropertyCache);

		/// <summary>
		/// Gets a value indicating whether <b>this</b> box has any children.
		/// </summary>
		public Boolean HasChildren => this.EnumerateChildren().Any();

		/// <summary>
		/// Gets or sets the inner size of this element.
		/// </summary>
		public Size InnerSize
		{
			get { return this.innerSize; }
			protected set { this.innerSize = value; }
		}

		public Boolean IsLocked => this.isLocked;

		public Int32 MarginBottom => BoxPropertyNames.MarginBottom.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 MarginLeft => BoxPropertyNames.MarginLeft.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 MarginRight => BoxPropertyNames.MarginRight.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 MarginTop => BoxPropertyNames.MarginTop.GetCachedValue(StyleSheet, this, PropertyCache);

		/// <summary>
		/// Gets the name of this element.
		/// </summary>
		public String Name => this.StyleNode.Name;

		/// <summary>
		/// Gets the on-page offset of this box in the global coordinate system.
		/// </summary>
		public Point Offset
		{
			get
			{
				// A missing position counts as the origin.
				Point result = this.position ?? new Point(0, 0);

				// Global positioning ignores every ancestor; otherwise the position is relative
				// and each ancestor's children origin and offset are added recursively.
				if (PositioningMethod == BoxPositioningMethod.Global)
				{
					return result;
				}

				if (this.parent != null)
				{
					result.Offset(this.parent.ChildrenOrigin);
					result.Offset(this.parent.Offset);
				}

				return result;
			}
		}

		/// <summary>
		/// Gets or sets the outer size of this element.
		/// </summary>
		public Size OuterSize
		{
			// Padding, border and margin surround the inner size on all four sides.
			get { return this.InnerSize.Add(this.GetPaddingBorderMargin()); }
			set
			{
				this.ValidateOpenForModifications();
				// SafeSubtract is used so a size smaller than the decorations does not yield a
				// negative inner size; the subtree is then laid out at the full outer size.
				this.innerSize = value.SafeSubtract(this.GetPaddingBorderMargin());
				this.LayoutSubtree(value);
			}
		}

		public Int32 PaddingBottom => BoxPropertyNames.PaddingBottom.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 PaddingLeft => BoxPropertyNames.PaddingLeft.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 PaddingRight => BoxPropertyNames.PaddingRight.GetCachedValue(StyleSheet, this, PropertyCache);

		public Int32 PaddingTop => BoxPropertyNames.PaddingTop.GetCachedValue(StyleSheet, this, PropertyCache);

		/// <summary>
		/// Gets the parent of this box.
		/// </summary>
		public Box Parent => this.parent;

		public Boolean IsStyleRoot => ContainmentModel.IsStyleRoot(this.StyleNode);

		/// <summary>
		/// Gets or sets the preferred on-page position of this box.
		/// </summary>
		public Point? Position { get { return this.position; } set { this.position = value; } }

		/// <summary>
		/// Gets or sets which method to use when positioning this element.
		/// </summary>
		public BoxPositioningMethod PositioningMethod
		{
			get { return this.positioningMethod; }
			set
			{
				this.ValidateOpenForModifications();
				this.positioningMethod = value;
			}
		}

		public ColorInfo SecondaryColor => BoxPropertyNames.SecondaryColor.GetCachedValue(StyleSheet, this, PropertyCache);

		/// <summary>
		/// Gets the style node this style element corresponds to.
		/// </summary>
		public INode StyleNode => this.styleNode;

		public Paint Stroke => BoxPropertyNames.Stroke.GetCachedValue(StyleSheet, this, PropertyCache);

		public StyleSheet StyleSheet => this.styleSheet;

		[CanBeNull]
		public JsonBundle Tag
		{
			get { return this.tag; }
			set
			{
				this.ValidateOpenForModifications();
				this.tag = value;
			}
		}

		public TextAlign TextAlign => BoxPropertyNames.TextAlign.GetCachedValue(StyleSheet, this, PropertyCache);

		public VerticalTextAlign VerticalTextAlign => BoxPropertyNames.VerticalTextAlign.GetCachedValue(StyleSheet, this, PropertyCache);

		public TableTextAlign TableTextAlign => BoxPropertyNames.TableTextAlign.GetCachedValue(StyleSheet, this, PropertyCache);

		public Boolean HasScale => !FloatingPoint.AlmostEqual(scale, 1);

		public double Scale
		{
			get { return this.scale; }
			set
			{
				// Scale must be finite and greater than zero because it divides in
				// GetImageScaleFactor and multiplies into AccumulatedScale.
				Robustness.Validate(value > 0, "Attempt to set non-positive scale.");
				Robustness.Validate(!Double.IsNaN(value) && !Double.IsInfinity(value), "Attempt to set bad scale.");
				this.scale = value;
			}
		}

		/// <summary>
		/// Product of the scales from the root down; for example 2 on a parent and 0.5 here gives
		/// 1.
		/// </summary>
		public double AccumulatedScale => Parent == null ? this.Scale : this.Parent.AccumulatedScale * this.Scale;

		public ViewSettings ViewSettings
		{
			get
			{
				// An unset value is inherited from the nearest ancestor that has one, falling back
				// to the default.
				if (viewSettings != null)
					return viewSettings;
				if (parent != null)
					return parent.ViewSettings;
				return ViewSettings.Default;
			}
			set
			{
				this.viewSettings = value;
			}
		}

		/// <summary>
		/// Gets the parent of this box.
		/// </summary>
		IStyledElement IStyledElement.Parent => this.Parent;

		[CanBeNull]
		private IDictionary<String, Object> PropertyCache => IsLocked ? propertyCache ?? (propertyCache = new ConcurrentDictionary<String, Object>()) : null;

		public static Box CreatePath(INode styleNode, StyleSheet styleSheet)
		{
			Robustness.ValidateArgumentNotNull("styleNode", styleNode);

			if (styleNode.Parent == null)
			{
				return new Box(styleNode, styleSheet);
			}
			// Builds the whole ancestor chain recursively so only the root takes the style sheet;
			// children inherit it through the parent constructor.
			Box parentBox = CreatePath(styleNode.Parent, styleSheet);
			return new Box(styleNode, parentBox);
		}

		public static Box CreatePath(INode styleNode, DocumentNode node)
		{
			StyleManager styleManager = node.Context.GetService<StyleManager>();
			return CreatePath(styleNode, styleManager.StyleSheet);
		}

		public static Box CreateReRootedBoxUsingLightTheme(Box parentBox)
		{
			// The new chain uses its own sheet, so each level receives the classes of the matching
			// level of the given box, not just the leaf.
			Box lightThemeBox = Box.CreatePath(parentBox.StyleNode, StyleSheet.Parse(Themes.LightSfx.StyleSheetText));
			for (Box current = lightThemeBox, source = parentBox; current != null && source != null; current = current.parent, source = source.parent)
			{
				current.AddClasses(source.EnumerateClasses());
				current.AddPseudoClasses(source.EnumeratePseudoClasses());
			}

			return lightThemeBox;
		}

		public void AddClass(String c)
		{
			this.AddClasses(new[] { c });
		}

		public void AddClasses(IEnumerable<String> cs)
		{
			this.ValidateOpenForModifications();
			// Classes change selector matching, so the cached expression environment and path are
			// dropped.
			this.Environment = null;
			path = null;
			if (classes == null)
			{
				this.classes = new HashSet<String>();
			}

			foreach (String c in cs)
			{
				this.classes.Add(c);
			}
		}

		/// <summary>
		/// Adds a pseudo class to the box.
		/// </summary>
		public void AddPseudoClass(String pseudoClass)
		{
			this.AddPseudoClasses(new[] { pseudoClass });
		}

		public void AddPseudoClasses(IEnumerable<String> pcs)
		{
			this.ValidateOpenForModifications();
			this.Environment = null;
			path = null;
			if (pseudoClasses == null)
			{
				this.pseudoClasses = new HashSet<String>();
			}

			foreach (String pc in pcs)
			{
				this.pseudoClasses.Add(pc);
			}
		}

		/// <summary>
		/// Assigns necessary pseudo classes in this box subtree.
		/// </summary>
		public virtual void AssignPseudoClassesInSubtree()
		{
			// Called first in PerformLayout, so a locked box throws before layout starts.
			this.ValidateOpenForModifications();

			foreach (Box child in this.EnumerateChildren())
			{
				child.AssignPseudoClassesInSubtree();
			}
		}

		/// <summary>
		/// Clears all pseudo classes for the box.
		/// </summary>
		public void ClearPseudoClasses()
		{
			this.ValidateOpenForModifications();
			if (pseudoClasses != null)
			{
				this.Environment = null;
				path = null;
				pseudoClasses.Clear();
			}
		}

		public void ClearClasses()
		{
			this.ValidateOpenForModifications();
			if (this.classes != null)
			{
				this.Environment = null;
				path = null;
				this.classes.Clear();
			}
		}

		/// <summary>
		/// Get all children for this box.
		/// </summary>
		/// <returns>All children</returns>
		public virtual IEnumerable<Box> EnumerateChildren()
		{
			yield break;
		}

		/// <summary>
		/// Gets the box bounds in its parents coordinate system.
		/// </summary>
		public Rectangle GetBounds()
		{
			return new Rectangle(this.position ?? new Point(0, 0), this.OuterSize);
		}

		/// <summary>
		/// Gets the box bounds in global coordinates.
		/// </summary>
		public Rectangle GetGlobalBounds()
		{
			return new Rectangle(this.Offset, this.OuterSize);
		}

		public Rectangle GetGlobalInnerBounds()
		{
			Point globalLocation = this.Offset;
			globalLocation.Offset(this.GetPaddingBorderMarginLeft(), this.GetPaddingBorderMarginTop());
			return new Rectangle(globalLocation, this.InnerSize);
		}

		public Rectangle GetInnerBounds()
		{
			return new Rectangle(this.position ?? new Point(0, 0), this.InnerSize);
		}

		public Boolean IsImageScalingOn()
		{
			// Scaling applies when any accumulated scale differs from 1 or the raster DPI is not
			// the default.
			return !FloatingPoint.AlmostEqual(AccumulatedScale, 1) || !(ViewSettings.RasterDpi == ViewSettings.Default.RasterDpi);
		}

		public Single GetImageScaleFactor()
		{
			if (!IsImageScalingOn())
			{
				return 1;
			}

			// Example: AccumulatedScale 2 gives a reference of 48 DPI, so a raster DPI of 96
			// yields a factor of 2.
			double refrenceVersion = 96 / AccumulatedScale;
			return (float) (ViewSettings.RasterDpi / refrenceVersion);
		}

		public Int32 GetPaddingBorderMarginLeft()
		{
			return MarginLeft + BorderLeftWidth + PaddingLeft;
		}

		public Int32 GetPaddingBorderMarginTop()
		{
			return MarginTop + BorderTopWidth + PaddingTop;
		}

		public Int32 GetPaddingBorderMarginRight()
		{
			return this.MarginRight + this.BorderRightWidth + this.PaddingRight;
		}

		public Int32 GetPaddingBorderMarginBottom()
		{
			return this.MarginBottom + this.BorderBottomWidth + this.PaddingBottom;
		}

		public virtual Size GetPreferredInnerSize(Size proposedInnerSize) => Size.Empty;

		/// <summary>
		/// Gets the preferred outer size of this element.
		/// </summary>
		/// <param name="proposedOuterSize">The outer size we are proposing for this element.</param>
		/// <returns>The preferred outer size of this element.</returns>
		public Size GetPreferredOuterSize(Size proposedOuterSize)
		{
			var paddingSize = this.GetPaddingBorderMargin();
			// Each dimension is clamped at zero so decorations wider than the proposal do not pass
			// a negative inner size.
			var innerSize = new Size(Math.Max(0, proposedOuterSize.Width - paddingSize.Width), Math.Max(0, proposedOuterSize.Height - paddingSize.Height));
			var preferredInnerSize = this.GetPreferredInnerSize(innerSize);
			// Decorations are added back so the result is an outer size comparable with the
			// proposal.
			preferredInnerSize.Height += paddingSize.Height;
			preferredInnerSize.Width += paddingSize.Width;
			return preferredInnerSize;
		}

		public void InitializeLayoutPropertiesFrom([CanBeNull] Box other)
		{
			if (other == null)
			{
				return;
			}

			if (other.pseudoClasses != null)
			{
				this.AddPseudoClasses(other.pseudoClasses);
			}

			// Size and position are copied straight to the fields, which skips the lock check and
			// the subtree layout that the OuterSize setter runs.
			this.innerSize = other.innerSize;
			this.position = other.position;
		}

		/// <summary>
		/// Performs subtree layout, including children of this box.
		/// </summary>
		/// <param name="outerSize">The required size of this element.</param>
		public virtual void LayoutSubtree(Size outerSize)
		{
		}

		/// <summary>
		/// Locks this <b>Box</b> and its parents from any modifications.
		/// </summary>
		public void Lock()
		{
			// Returning early stops the recursion once an already locked ancestor is reached.
			if (IsLocked)
			{
				return;
			}

			isLocked = true;

			if (parent != null)
			{
				// Ancestors are locked too, since this box's style and offset depend on them.
				parent.Lock();
			}

			// Only the document box records a stack trace, which ValidateOpenForModifications
			// appends to its exception message.
			if (this.StyleNode == Framework.Styles.ContainmentModel.Document)
			{
				lockStackTrace = "\nDocument box locked by:\n" + new StackTrace(true);
			}
		}

		/// <summary>
		/// Performs layout of the specified box in the given size.
		/// </summary>
		/// <param name="width">Proposed outer width</param>
		/// <param name="height">Proposed outer height</param>
		public void PerformLayout(Int32 width, Int32 height)
		{
			Size proposedOuterSize = new Size(width, height);
			this.AssignPseudoClassesInSubtree();
			Size preferredOuterSize = this.GetPreferredOuterSize(proposedOuterSize);
			// Setting OuterSize checks the lock, stores the inner size and lays out the subtree.
			this.OuterSize = preferredOuterSize;
		}

		/// <summary>
		/// Sets the bounds of this box.
		/// </summary>
		public void SetBounds(Rectangle bounds)
		{
			this.ValidateOpenForModifications();
			this.Position = bounds.Location;
			this.OuterSize = bounds.Size;
		}

		public IEnumerable<String> EnumerateClasses()
		{
			if (classes != null)
				return classes;
			return Empty;
		}

		public IEnumerable<String> EnumeratePseudoClasses()
		{
			if (pseudoClasses != null)
				return pseudoClasses;
			return Empty;
		}

		public StyledElementPath GetPath()
		{
			if (path != null)
			{
				// A locked chain cannot change, so the stored path is reused without checking;
				// unlocked, it is reused only while the parent path is still the same instance.
				if (IsLocked)
					return path;
				if (parent?.GetPath() == path.Parent)
					return path;
			}

			path = StyledElementPath.Create(this);
			return path;
		}

		
		internal String GetHtmlCssClassesString()
		{
			return String.Join(" ", this.GetHtmlCssClasses());
		}

		internal virtual JsonBundle GetElementCssBundle()
		{
			return new JsonBundle();
		}

		internal JsonBundle ToBundle(bool includeClasses = true)
		{
			JsonBundle bundle = new JsonBundle();
			// Classes are omitted when the caller asks for it, and AppendToBundle receives the
			// same flag.
			if (includeClasses)
				bundle["classes"] = this.GetHtmlCssClassesString();

			// The inner size is written, not the outer size.
			bundle["size"] = this.InnerSize.ToBundle();

			if (this.Position.HasValue)
			{
				bundle["position"] = this.Position.Value.ToBundle();
			}

			if (this.tag != null)
			{
				bundle["tag"] = this.tag;
			}

			AppendToBundle(bundle, includeClasses);
			return bundle;
		}

		protected virtual void AppendToBundle(JsonBundle bundle, Boolean includeClasses)
		{
		}

		private void ValidateOpenForModifications()
		{
			if (this.isLocked)
			{
				String stackTrace = this.lockStackTrace ?? String.Empty;
				throw ExceptionHelper.InvalidOperation("Attempt to modify a {0} box that is locked.{1}", this.Name, stackTrace);
			}
		}

	}
}
