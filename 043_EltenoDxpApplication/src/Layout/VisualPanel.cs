using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using System.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using System.Runtime.Serialization;
using NotNullAttribute = Elteno.Dxp.Internal.JetBrainsAnnotations.NotNullAttribute;

namespace Elteno.Dxp.Application.Layout
{
    /// <summary>
    /// A node corresponding to a visual element in the visualization area
    /// of a page.
    /// </summary>
    /// <remarks>
    /// Should not be used outside the assembly.
    /// </remarks>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal class VisualPanel : SplitterChildNode
    {
        /// <summary>
        /// Cross-reference to the Visual. The panel points at the visual but does not own it.
        /// </summary>
        readonly UndoableCrossReferenceProperty<Visual> visual;

        /// <summary>
        /// The minimum span.
        /// </summary>
        public const int MinSpan = 50;

        /// <summary>
        /// Represents the positions for panels with fixed size in the page.
        /// This is used for calculating which panel to change dimension for, for implementing the proportional visualization size option.
        /// </summary>
        public enum PanelSide
        {
            /// <summary>
            /// The bottom of the panel.
            /// </summary>
            Bottom,
            /// <summary>
            /// The top of the panel.
            /// </summary>
            Top,
            /// <summary>
            /// The right of the panel.
            /// </summary>
            Right,
            /// <summary>
            /// The left of the panel.
            /// </summary>
            Left,
            /// <summary>
            /// No panel has a fixed size.
            /// </summary>
            None
        }

        /// <summary>
        /// Contains <see cref="PropertyName"/> objects for all properties in
        /// the <see cref="VisualPanel"/> class.
        /// </summary>
        public new abstract class PropertyNames : SplitterChildNode.PropertyNames
        {
            /// <summary>
            /// Constructor is not allowed to be called by clients.
            /// </summary>
            protected PropertyNames()
            {
            }
            /// <summary>
            /// Gets a <see cref="PropertyName"/> object that represents the Visual property of the <see cref="VisualPanel"/> class.
            /// </summary>
            public static readonly new PropertyName Visual = CreatePropertyName("Visual");
        }

        /// <summary>
        /// A null content is accepted. IsActive and SetActive treat a null visual as "no visual".
        /// </summary>
        internal VisualPanel(Visual content)
        {
            CreateProperty(PropertyNames.Visual, out this.visual, content);
        }
        
        /// <summary>
        /// Gets the <see cref="Page"/> containing this node.
        /// </summary>
        public new Page Page
        {
            get
            {
                // The page is resolved through the node's context, so the panel must be attached
                // to a page before this is read.
                return this.Context.GetService<Page>();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Visual"/> shown in this node.
        /// </summary>
        /// <seealso cref="Visual"/>
        public Visual Visual
        {
            get
            {
                return visual.Value;
            }
            set
            {
                visual.Value = value;
            }
        }

        /// <summary>
        /// Compares by reference, so it is true only for the same Visual instance.
        /// </summary>
        internal bool Holds(Visual content)
        {
            return content == this.Visual;
        }

        /// <summary>
        /// Gets a value indicating whether this is the node corresponding to the
        /// <see cref="Page"/>'s currently active <see cref="Visual"/>.
        /// </summary>
        public bool IsActive
        {
            get
            {
                // A panel with no visual is never active, even if the page has no active visual
                // either.
                if (this.Visual == null)
                {
                    return false;
                }
                return this.Visual == this.Page.ActiveVisualReference;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="VisualPanel"/> can have a
        /// fixed height to the top of the page in addition to what is already set in the Splitter.
        /// </summary>
        public bool HasFixedHeightToTop
        {
            get
            {
                // Only a panel that touches the page top can be fixed to it. Exactly one adjacent
                // horizontal splitter must have this panel on its first side, and that splitter
                // must be fixed to the top.
                if (this.RelativeBounds.Top == 0)
                {
                    List<SplitterModel> listAboveHeight = this.GetAdjacentSplitters().Where<SplitterModel>(s => s.Horizontal && s.ControlsOne.Contains(this)).ToList();
                    return listAboveHeight.Count == 1 && listAboveHeight[0].HasFixedPositionRelativeToTopOrLeft;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="VisualPanel"/> can have a
        /// fixed height to the bottom of the page.
        /// </summary>
        public bool HasFixedHeightToBottom
        {
            get
            {
                // This is the mirror of the top case. The panel must reach the page base height
                // and have exactly one horizontal splitter above it that is fixed to the bottom.
                if (this.RelativeBounds.Bottom == Page.PageBaseSize.Height)
                {
                    List<SplitterModel> listBelowHeight = this.GetAdjacentSplitters().Where<SplitterModel>(s => s.Horizontal && s.ControlsTwo.Contains(this)).ToList();
                    return listBelowHeight.Count == 1 && listBelowHeight[0].HasFixedPositionRelativeToBottomOrRight;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the fixed height of the <see cref="VisualPanel"/> relative to the top.
        /// </summary>
        public int FixedHeight
        {
            get
            {
                // A top fixing wins over a bottom fixing. Unlike HasFixedHeightToTop, this takes
                // the first matching splitter without requiring it to be the only one.
                if (this.RelativeBounds.Top == 0)
                {
                    SplitterModel split = this.GetAdjacentSplitters().Where<SplitterModel>(s => s.Horizontal && s.ControlsOne.Contains(this)).FirstOrDefault<SplitterModel>();

                    if (split != null && split.HasFixedPositionRelativeToTopOrLeft)
                    {
                        return split.FixedPosition;
                    }
                }
                if (this.RelativeBounds.Bottom == Page.PageBaseSize.Height)
                {
                    SplitterModel split = this.GetAdjacentSplitters().Where<SplitterModel>(s => s.Horizontal && s.ControlsTwo.Contains(this)).FirstOrDefault<SplitterModel>();

                    if (split != null && split.HasFixedPositionRelativeToBottomOrRight)
                    {
                        // A bottom fixing is returned negated, so the sign tells the caller which
                        // edge it is measured from. For example, a splitter fixed 120 from the
                        // bottom yields -120, and 0 means not fixed.
                        return 0 - split.FixedPosition;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="VisualPanel"/> has a
        /// fixed height.
        /// </summary>
        public bool HasFixedHeight
        {
            get
            {
                return this.HasFixedHeightToTop || this.HasFixedHeightToBottom;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="VisualPanel"/> can have a
        /// fixed widht to the left of the page in addition to what is already set in the Splitter.
        /// </summary>
        public bool HasFixedWidthToLeft
        {
            get
            {
                if (this.RelativeBounds.Left == 0)
                {
                    // Same rule as the top case, but using vertical splitters and the left edge.
                    List<SplitterModel> listLeftWidth = this.GetAdjacentSplitters().Where<SplitterModel>(s => !s.Horizontal && s.ControlsOne.Contains(this)).ToList();
                    return listLeftWidth.Count == 1 && listLeftWidth[0].HasFixedPositionRelativeToTopOrLeft;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="VisualPanel"/> can have a
        /// fixed width to the right of the page in addition to what is already set in the Splitter.
        /// </summary>
        public bool HasFixedWidthToRight
        {
            get
            {
                if (this.RelativeBounds.Right == Page.PageBaseSize.Width)
                {
                    List<SplitterModel> listRightWidth = this.GetAdjacentSplitters().Where<SplitterModel>(s => !s.Horizontal && s.ControlsTwo.Contains(this)).ToList();
                    return listRightWidth.Count == 1 && listRightWidth[0].HasFixedPositionRelativeToBottomOrRight;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the fixed width of the <see cref="VisualPanel"/> relative to the left.
        /// </summary>
        public int FixedWidth
        {
            get
            {
                if (this.RelativeBounds.Left == 0)
                {
                    SplitterModel split = this.GetAdjacentSplitters().Where<SplitterModel>(s => !s.Horizontal && s.ControlsOne.Contains(this)).FirstOrDefault<SplitterModel>();

                    if (split != null && split.HasFixedPositionRelativeToTopOrLeft)
                    {
                        return split.FixedPosition;
                    }
                }
                // A negative return means the width is measured from the right edge, and 0 means
                // not fixed.
                if (this.RelativeBounds.Right == Page.PageBaseSize.Width)
                {
                    SplitterModel split = this.GetAdjacentSplitters().Where<SplitterModel>(s => !s.Horizontal && s.ControlsTwo.Contains(this)).FirstOrDefault<SplitterModel>();

                    if (split != null && split.HasFixedPositionRelativeToBottomOrRight)
                    {
                        return 0 - split.FixedPosition;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="VisualPanel"/> has a
        /// fixed width.
        /// </summary>
        public bool HasFixedWidth
        {
            get
            {
                return this.HasFixedWidthToLeft || this.HasFixedWidthToRight;
            }
        }

        private List<SplitterModel> GetAdjacentSplitters()
        {
            // Scans every splitter on the page each time it is called, so its cost grows with the
            // splitter count.
            return Page.Splitters.Where<SplitterModel>(s => s.ControlsOne.Contains(this) || s.ControlsTwo.Contains(this)).ToList();
        }

        /// <summary>
        /// Set this visual panel as active. Only the dynamic visualization panel can be set as active.
        /// </summary>
        public void SetActive()
        {
            // A null visual is ignored, so the page's active visual is left unchanged.
            if (this.Visual != null)
            {
                this.Page.ActiveVisualReference = this.Visual;
            }
        }

        /// <summary>
        /// Comparison for sorting panels in reading order: by relative top first, then by relative
        /// left. It returns a difference, not just -1, 0 or 1.
        /// </summary>
        public static int TopDownThenLeftRight(VisualPanel x, VisualPanel y)
        {
            int r = x.RelativeTop - y.RelativeTop;

            if (r != 0)
            {
                return r;
            }

            return (x.RelativeLeft - y.RelativeLeft);
        }

        /// <summary>
        /// Rebuilds the relative bounds from the splitters around the panel. Splitters that have it
        /// on their second side set the top-left corner. Splitters that have it on their first side
        /// set the far edges. With no such splitter, an edge extends to the canvas.
        /// </summary>
        internal void AdjustRelativeBounds(Size canvasSize)
        {
            Rectangle relativeBounds = this.RelativeBounds;
            // Start at the origin. A panel with no splitter before it on an axis sits at 0 on that
            // axis.
            relativeBounds.X = 0;
            relativeBounds.Y = 0;

            foreach (SplitterModel splitter in Page.FindSplittersWithPanelInTwo(this))
            {
                if (splitter.Horizontal)
                {
                    relativeBounds.Y = splitter.RelativeBottom;
                }
                else
                {
                    relativeBounds.X = splitter.RelativeRight;
                }
            }

            bool no_width = false;
            bool no_height = false;

            foreach (SplitterModel splitter in Page.FindSplittersWithPanelInOne(this))
            {
                if (splitter.Horizontal)
                {
                    // This height is not clamped to MinSpan, so a splitter above the panel's top
                    // would give a negative height.
                    relativeBounds.Height = splitter.RelativeTop - relativeBounds.Y;
                    no_height = true;
                }
                else
                {
                    relativeBounds.Width = splitter.RelativeLeft - relativeBounds.X;
                    no_width = true;
                }
            }


            // With no splitter below, the panel fills to the canvas edge, but never less than
            // MinSpan. For example, a canvas height of 400 with Y = 380 gives 50, not 20.
            if (!no_height)
            {
                int height = canvasSize.Height - relativeBounds.Y;
                relativeBounds.Height = Math.Max(height, MinSpan);
            }

            if (!no_width)
            {
                int width = canvasSize.Width - relativeBounds.X;
                relativeBounds.Width = Math.Max(width, MinSpan);
            }

            this.RelativeBounds = relativeBounds;
        }

        /// <summary>
        /// Same algorithm as AdjustRelativeBounds, but it uses the splitters' absolute bounds
        /// within the given layout and writes absolute bounds.
        /// </summary>
        internal void AdjustAbsoluteBounds(VisualizationAreaLayout visualizationAreaLayout, Size canvasSize)
        {
            Rectangle absoluteBounds = this.GetAbsoluteBounds(visualizationAreaLayout);
            absoluteBounds.X = 0;
            absoluteBounds.Y = 0;

            foreach (SplitterModel splitter in Page.FindSplittersWithPanelInTwo(this))
            {
                if (splitter.Horizontal)
                {
                    absoluteBounds.Y = splitter.GetAbsoluteBounds(visualizationAreaLayout).Bottom;
                }
                else
                {
                    absoluteBounds.X = splitter.GetAbsoluteBounds(visualizationAreaLayout).Right;
                }
            }

            bool no_width = false;
            bool no_height = false;

            foreach (SplitterModel splitter in Page.FindSplittersWithPanelInOne(this))
            {
                if (splitter.Horizontal)
                {
                    absoluteBounds.Height = splitter.GetAbsoluteBounds(visualizationAreaLayout).Top - absoluteBounds.Y;
                    no_height = true;
                }
                else
                {
                    absoluteBounds.Width = splitter.GetAbsoluteBounds(visualizationAreaLayout).Left - absoluteBounds.X;
                    no_width = true;
                }
            }

            // The MinSpan floor applies only to edges that run to the canvas, not to edges set by
            // a splitter.
            if (!no_height)
            {
                int height = canvasSize.Height - absoluteBounds.Y;
                absoluteBounds.Height = Math.Max(height, MinSpan);
            }

            if (!no_width)
            {
                int width = canvasSize.Width - absoluteBounds.X;
                absoluteBounds.Width = Math.Max(width, MinSpan);
            }

            this.SetAbsoluteBounds(visualizationAreaLayout, absoluteBounds);
        }


        /// <summary>
        /// Used for deserialization.
        /// </summary>
        /// <param name="info"><see cref="System.Runtime.Serialization.SerializationInfo"/></param>
        /// <param name="context"><see cref="System.Runtime.Serialization.StreamingContext"/></param>
        protected VisualPanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Visual, out this.visual);
        }

        /// <summary>
        /// Handles serialization
        /// </summary>
        /// <param name="info"><see cref="System.Runtime.Serialization.SerializationInfo"/></param>
        /// <param name="context"><see cref="System.Runtime.Serialization.StreamingContext"/></param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, this.visual);
        }
    }
}
