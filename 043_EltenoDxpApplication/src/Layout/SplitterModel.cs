/*
 * Models one horizontal or vertical splitter bar on a page, three units thick across its axis. It
 * holds two cross-reference collections of child nodes (panels and other splitters), one on each
 * side, and up to two cross references where it meets splitters of the other orientation. Moving
 * or snapping the bar runs inside a transaction: crosses are removed, side-one children grow or
 * shrink, side-two children shift and resize by the opposite amount, and crosses are detected
 * again afterwards. Bounds are recomputed from the first parts of the crosses or from the page's
 * owning splitters, falling back to the page or canvas edge. A nonzero FixedPosition pins the bar
 * at an absolute offset, and serialization adds that value from persistence version 33.0 onward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Layout
{
    /// <summary>
    /// Version 33.0 is the same value the deserialization constructor and GetObjectData test
    /// against when deciding whether FixedPosition is read or written.
    /// </summary>
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityFieldAdded(33, 0, "FixedPosition", typeof(int))]
    internal class SplitterModel : SplitterChildNode
    {
        /// <summary>
        /// Hides the inherited names holder so callers reach both the base names and the three
        /// names this class adds; abstract with a protected constructor, it only carries static
        /// names.
        /// </summary>
        public new abstract class PropertyNames : SplitterChildNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            internal static readonly PropertyName CrossOne = DocumentNode.PropertyNames.CreatePropertyName(
                "CrossOne");

            internal static readonly PropertyName CrossTwo = DocumentNode.PropertyNames.CreatePropertyName(
                "CrossTwo");

            internal static readonly PropertyName FixedPosition = DocumentNode.PropertyNames.CreatePropertyName(
                "FixedPosition");
        }

        /// <summary>
        /// Names for the two control collections, kept private so they serve only persistence and
        /// registration within this class.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            internal static readonly PropertyName ControlsOne = DocumentNode.PropertyNames.CreatePropertyName(
                "ControlsOne");

            internal static readonly PropertyName ControlsTwo = DocumentNode.PropertyNames.CreatePropertyName(
                "ControlsTwo");
        }

        /// <summary>
        /// Fixed at construction and stored directly rather than as a registered property, so no
        /// setter exists; every side and axis decision below branches on it.
        /// </summary>
        private readonly Orientation orientation;
        /// <summary>
        /// Side one is Top for a horizontal splitter and Left for a vertical one (see MySideOne);
        /// side two is Bottom or Right.
        /// </summary>
        private readonly SplitterChildNodeCrossReferenceCollection controlsOne;
        private readonly SplitterChildNodeCrossReferenceCollection controlsTwo;
        /// <summary>
        /// Each cross reference stays null when the splitter meets no cross on that side;
        /// HasAnyCross and most layout methods test these for null first.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<CrossModel> crossOne;
        private readonly UndoableCrossReferenceProperty<CrossModel> crossTwo;
        /// <summary>
        /// 0 means not fixed, a positive value is an absolute offset from the top or left, and a
        /// negative value is an offset back from the bottom or right, as applied in
        /// SetMyAbsoluteTop.
        /// </summary>
        private readonly UndoableProperty<int> fixedPosition;

        /// <summary>
        /// Added together with a margin of 50 to the limits computed by the GetAllowed methods.
        /// </summary>
        [NonSerialized]
        private const int MinimumDistanceBetweenSplitters = 1;
        /// <summary>
        /// Extent across the splitter in relative units, set by the constructor; MinSpan also
        /// counts it once per splitter it allows for.
        /// </summary>
        public const int SplitterThickness = 3;

        /// <summary>
        ///     Constructor.
        /// </summary>
        internal SplitterModel(System.Drawing.Rectangle bounds, Orientation orientation, int fixedPosition = 0)
        {
            this.orientation = orientation;
            // Each property is registered with the node base under its name; the control
            // collections start empty and are filled by the page's layout operations.
            CreateReadOnlyProperty(PrivatePropertyNames.ControlsOne, new SplitterChildNodeCrossReferenceCollection(), out controlsOne);
            CreateReadOnlyProperty(PrivatePropertyNames.ControlsTwo, new SplitterChildNodeCrossReferenceCollection(), out controlsTwo);
            CreateProperty(PropertyNames.CrossOne, out crossOne, null);
            CreateProperty(PropertyNames.CrossTwo, out crossTwo, null);
            CreateProperty(PropertyNames.FixedPosition, out this.fixedPosition, fixedPosition);

            // Only the length along the splitter comes from bounds, and the cross extent is forced
            // to the thickness. Horizontal bounds (10, 200, 800, 50) give location (10, 200),
            // width 800 and height 3, and the 50 is ignored.
            RelativeLocation = new Point(bounds.X, bounds.Y);
            if (Horizontal)
            {
                RelativeWidth = bounds.Width;
                RelativeHeight = SplitterThickness;
            }
            else
            {
                RelativeWidth = SplitterThickness;
                RelativeHeight = bounds.Height;
            }
        }

        /// <summary>
        ///     Gets the orientation of this splitter.
        /// </summary>
        internal Orientation Orientation
        {
            get { return orientation; }
        }

        /// <summary>
        ///     Gets whether the orientation of this splitter is horizontal or vertical.
        /// </summary>
        public bool Horizontal
        {
            get { return Orientation == Orientation.Horizontal; }
        }

        /// <summary>
        ///     Gets the page containing this node.
        /// </summary>
        public Page Page
        {
            // Resolved through the ancestor lookup on every access, so the splitter must sit
            // inside a page's tree before any method below that uses Page is called.
            get { return Context.GetAncestor<Page>(); }
        }

        /// <summary>
        ///     Gets or sets the possible cross on side one of the splitter.
        /// </summary>
        internal CrossModel CrossOne
        {
            get => crossOne.Value;
            set => crossOne.Value = value;
        }

        /// <summary>
        ///     Gets or sets the possible cross on side two of the splitter.
        /// </summary>
        internal CrossModel CrossTwo
        {
            get => crossTwo.Value;
            set => crossTwo.Value = value;
        }

        /// <summary>
        ///     Gets the indication if the splitter is part of a cross or not.
        /// </summary>
        internal bool HasAnyCross
        {
            // Any cross rules out a fixed position (see the CanHaveFixedPosition properties).
            get => CrossOne != null || CrossTwo != null;
        }

        internal int FixedPosition
        {
            get => fixedPosition.Value;
            set => fixedPosition.Value = value;
        }

        /// <summary>
        ///     Gets the controls on side one of the splitter.
        /// </summary>
        internal SplitterChildNodeCrossReferenceCollection ControlsOne
        {
            // Returns the live collection, so callers such as Divide and Concatenate change this
            // splitter's children directly.
            get { return controlsOne; }
        }

        /// <summary>
        ///     Gets the controls on side two of the splitter.
        /// </summary>
        internal SplitterChildNodeCrossReferenceCollection ControlsTwo
        {
            get { return controlsTwo; }
        }

        /// <summary>
        ///     Checks whether this splitter can fill an empty panel, i.e. could it be regarded a relative.
        /// </summary>
        internal bool CanFill(VisualPanel p, out VisualPanel.PanelSide fromSide)
        {
            // The panel qualifies only as the sole control on a side. For a horizontal splitter
            // whose ControlsOne holds just p, the result is true with fromSide Top.
            if (ControlsOne.Count == 1 && ControlsOne.Contains(p))
            {
                fromSide = MySideOne;
                return true;
            }

            if (ControlsTwo.Count == 1 && ControlsTwo.Contains(p))
            {
                fromSide = MySideTwo;
                return true;
            }

            // Reached when p is absent from both sides or shares its side with other nodes.
            fromSide = VisualPanel.PanelSide.None;
            return false;
        }

        /// <summary>
        ///     Checks if this splitter has this panel on the specified side.
        /// </summary>
        internal bool HasThisPanelOnThisSide(VisualPanel p, VisualPanel.PanelSide fromSide)
        {
            // Inversion of input side/fromSide parameter.
            fromSide = GetOppositeSide(fromSide);
            // After inversion a panel side of Bottom becomes Top, so on a horizontal splitter it
            // checks ControlsOne. A side across the orientation (Left or Right on a horizontal
            // splitter) matches neither branch and yields false.
            return (fromSide == MySideOne && ControlsOne.Contains(p)) || (fromSide == MySideTwo && ControlsTwo.Contains(p));
        }

        /// <summary>
        ///     Make this splitter include the controls of the specified splitter.
        /// </summary>
        internal void TransferControls(SplitterModel s, VisualPanel.PanelSide fromSide)
        {
            // Inversion of input side/fromSide parameter.
            fromSide = GetOppositeSide(fromSide);
            // Only one side of s is copied, into the same side here; s keeps its own entries, and
            // a side across the orientation copies nothing.
            if (fromSide == MySideOne)
            {
                foreach (SplitterChildNode c in s.ControlsOne)
                {
                    ControlsOne.Add(c);
                }
            }
            else if (fromSide == MySideTwo)
            {
                foreach (SplitterChildNode c in s.ControlsTwo)
                {
                    ControlsTwo.Add(c);
                }
            }
        }

        /// <summary>
        ///     Release this child from this splitter.
        /// </summary>
        internal void Release(SplitterChildNode c)
        {
            // Both sides are tried, so callers need not know which side holds c.
            ControlsOne.Remove(c);
            ControlsTwo.Remove(c);
        }

        /// <summary>
        ///     Releases all child nodes from this splitter, and removes eventual splitter references from crosses.
        /// </summary>
        internal void ReleaseAll()
        {
            // The cross objects are asked to release, but CrossOne and CrossTwo on this splitter
            // are not set to null here, unlike in RemoveCrosses.
            ControlsOne.Clear();
            ControlsTwo.Clear();
            if (CrossOne != null)
            {
                CrossOne.Release();
            }
            if (CrossTwo != null)
            {
                CrossTwo.Release();
            }
        }

        /// <summary>
        ///     Expands nodes in the splitter pointed to by fromSide to cover the space released by the removal of the empty node it did
        ///     contain.
        /// </summary>
        internal static void Expand(int amount, SplitterModel s, VisualPanel.PanelSide fromSide)
        {
            // Inversion of input side/fromSide parameter.
            fromSide = GetOppositeSide(fromSide);
            // Side-one children only grow, so their far edge moves toward the splitter. Side-two
            // children move back by amount and grow by the same, keeping their far edge: a
            // horizontal child with top 100 and height 50 and amount 20 becomes top 80 and height
            // 70, bottom still 150.
            bool orientationH = s.Horizontal;
            if (fromSide == s.MySideOne)
            {
                foreach (SplitterChildNode c in s.ControlsOne)
                {
                    if (orientationH)
                    {
                        c.RelativeHeight += amount;
                    }
                    else
                    {
                        c.RelativeWidth += amount;
                    }
                }
            }
            else if (fromSide == s.MySideTwo)
            {
                foreach (SplitterChildNode c in s.ControlsTwo)
                {
                    if (orientationH)
                    {
                        c.RelativeTop -= amount;
                        c.RelativeHeight += amount;
                    }
                    else
                    {
                        c.RelativeLeft -= amount;
                        c.RelativeWidth += amount;
                    }
                }
            }
        }

        /// <summary>
        ///     Detects if the specified splitter is among the controls of this splitter.
        /// </summary>
        internal bool Manages(SplitterModel s)
        {
            // Only direct children are checked, not splitters nested deeper.
            return ControlsOne.Contains(s) || ControlsTwo.Contains(s);
        }

        /// <summary>
        ///     Detects if this splitter is part of a cross, i.e. it meets one or more other splitters at its own location.
        /// </summary>
        internal void DetectCrosses()
        {
            // With both cross slots filled there is nothing to find. Otherwise each splitter whose
            // stop offset is exactly 0, meaning its Y (horizontal) or X (vertical) equals this
            // splitter's, is handed to the page to form a cross.
            if (CrossOne != null && CrossTwo != null)
            {
                return;
            }

            foreach (SplitterModel s in GetSplittersOnLocation(GetSplitterStopsInternal(), 0))
            {
                Page.MakeCross(this, s);
            }
        }

        /// <summary>
        ///     Detect crosses.
        /// </summary>
        internal static void DetectCrosses(SplitterModel examineSplitter)
        {
            // Runs detection on every splitter directly among examineSplitter's controls on either
            // side, but not on examineSplitter itself.
            foreach (SplitterChildNode c in examineSplitter.ControlsOne.FindAll(IsSplitter))
            {
                ((SplitterModel) c).DetectCrosses();
            }

            foreach (SplitterChildNode childNode in examineSplitter.ControlsTwo.FindAll(IsSplitter))
            {
                ((SplitterModel) childNode).DetectCrosses();
            }
        }

        /// <summary>
        ///     Releases a specified cross from this splitter and removes the references from the cross to the splitter.
        /// </summary>
        internal void ReleaseCross(CrossModel cross)
        {
            // Only the matching reference is cleared and the cross object is left untouched. An
            // error is logged when the cross matches neither slot while one is set; with both
            // slots empty the call silently does nothing.
            if (CrossOne == cross)
            {
                CrossOne = null;
            }
            else if (CrossTwo == cross)
            {
                CrossTwo = null;
            }
            else if (CrossOne != null || CrossTwo != null)
            {
                LogManager.GetLogger(GetType())
                    .Error(Localization.FormatInvariant("The supplied cross is unknown to this splitter."));
            }
        }

        /// <summary>
        ///     Removes the crosses in the splitter.
        /// </summary>
        internal void RemoveCrosses()
        {
            // Unlike ReleaseCross, this tells each cross to drop this splitter before the
            // reference is nulled, so both directions of the link are cleared.
            if (CrossOne != null)
            {
                CrossOne.Remove(this);
                CrossOne = null;
            }

            if (CrossTwo != null)
            {
                CrossTwo.Remove(this);
                CrossTwo = null;
            }
        }

        /// <summary>
        ///     Divides this splitter into two. Nodes that are located after the splitPosition are moved to the other splitter.
        /// </summary>
        /// <param name="s">Splitter separating the VisulizationAreaLayout into its parts.</param>
        /// <param name="splitPosition">The absolute position where the split took place.</param>
        internal void Divide(SplitterModel s, int splitPosition)
        {
            // Children whose start along the splitter (left for horizontal, top for vertical) is
            // strictly greater than splitPosition move to the same side of s. Horizontally, with
            // children at left 0 and 400 and a split at 300, the one at 400 moves and a child at
            // exactly 300 stays. Moved nodes are collected first and removed after the loop, so
            // the collection being enumerated is not changed during the foreach.
            List<SplitterChildNode> lst = new List<SplitterChildNode>();
            foreach (SplitterChildNode c in ControlsOne)
            {
                if ((Horizontal ? c.RelativeLeft : c.RelativeTop) > splitPosition)
                {
                    s.ControlsOne.Add(c);
                    lst.Add(c);
                }
            }

            foreach (SplitterChildNode c in lst)
            {
                ControlsOne.Remove(c);
            }

            lst.Clear();
            foreach (SplitterChildNode c in ControlsTwo)
            {
                if ((Horizontal ? c.RelativeLeft : c.RelativeTop) > splitPosition)
                {
                    s.ControlsTwo.Add(c);
                    lst.Add(c);
                }
            }

            foreach (SplitterChildNode c in lst)
            {
                ControlsTwo.Remove(c);
            }

            lst.Clear();
        }

        /// <summary>
        ///     Appends controls from a specified splitter.
        /// </summary>
        internal void Concatenate(SplitterModel sGiver)
        {
            // Both sides of sGiver are appended to the matching sides here, and sGiver keeps its
            // entries.
            ControlsOne.AddRange(sGiver.ControlsOne);
            ControlsTwo.AddRange(sGiver.ControlsTwo);
        }

        private ReadOnlyCollection<SplitterModel> GetSplitterStops()
        {
            // Combines the splitters found through the owners and cross parts with the cross
            // member matching this orientation (H1/H2 or V1/V2). The public variant below drops
            // any null entries.
            List<SplitterModel> splitterStops = GetSplitterStopsInternal().ConvertAll(ls => ls.splitter);
            
            if (CrossOne != null)
                splitterStops.Add(Horizontal ? CrossOne.H1 : CrossOne.V1);
            if (CrossTwo != null)
                splitterStops.Add(Horizontal ? CrossTwo.H2 : CrossTwo.V2);
            
            return splitterStops.AsReadOnly();
        }

        /// <summary>
        /// Splitter stops that can be exposed to the public.
        /// </summary>
        public ReadOnlyCollection<SplitterModel> GetNonNullSplitterStops()
        {
            // Copies into a new list so removing nulls does not touch the list behind the returned
            // read-only view.
            List<SplitterModel> stops =
                new List<SplitterModel>(GetSplitterStops());
            stops.RemoveAll(splitterModelCandidate => splitterModelCandidate == null);
            return stops.AsReadOnly();
        }

        private List<LocatedSplitter> GetSplitterStopsInternal()
        {
            // Gathers the other splitters managed by the two owners that Page.GetOwnerOne and
            // GetOwnerTwo return for this splitter, then those managed by each part of each cross.
            // Each source excludes this splitter, and every offset is measured from its location.
            List<LocatedSplitter> splitterStops = new List<LocatedSplitter>();
            SplitterModel ownerOne = Page.GetOwnerOne(this);
            SplitterModel ownerTwo = Page.GetOwnerTwo(this);
            if (ownerOne != null)
                splitterStops.AddRange(ownerOne.GetSplitterStopsInternal(this));
            if (ownerTwo != null)
                splitterStops.AddRange(ownerTwo.GetSplitterStopsInternal(this));

            if (CrossOne != null)
            {
                AddSplitterStopsFromCrossPart(CrossOne.GetFirstPart(this), splitterStops);
                AddSplitterStopsFromCrossPart(CrossOne.GetSecondPart(this), splitterStops);
            }
            if (CrossTwo != null)
            {
                AddSplitterStopsFromCrossPart(CrossTwo.GetFirstPart(this), splitterStops);
                AddSplitterStopsFromCrossPart(CrossTwo.GetSecondPart(this), splitterStops);
            }
            return splitterStops;
        }

        private void AddSplitterStopsFromCrossPart(SplitterModel crossPart, List<LocatedSplitter> splitterStops)
        {
            // A cross can lack a part on this splitter's side, in which case it contributes no
            // stops.
            if (crossPart == null)
                return;
            splitterStops.AddRange(crossPart.GetSplitterStopsInternal(this));
        }

        /// <summary>
        /// position is the signed offset of a splitter's Y (if horizontal) or X (if vertical) from
        /// the excluded splitter's location; 0 means the two are aligned.
        /// </summary>
        private struct LocatedSplitter
        {
            public int position;
            public SplitterModel splitter;
        }

        private List<LocatedSplitter> GetSplitterStopsInternal(SplitterModel excludeSplitter)
        {
            List<LocatedSplitter> splitterStops = new List<LocatedSplitter>();

            // The foreach below casts to SplitterModel, which holds because only IsSplitter
            // matches are collected.
            List<SplitterChildNode> splitters = new List<SplitterChildNode>(ControlsOne.FindAll(IsSplitter));
            splitters.AddRange(ControlsTwo.FindAll(IsSplitter));
            // With this splitter at (0, 200), a horizontal sibling at (400, 200) gets position 0,
            // and a vertical sibling at (300, 0) gets 300.
            Point deltaLocation = excludeSplitter.RelativeLocation;
            foreach (SplitterModel s in splitters)
            {
                if (s != excludeSplitter)
                {
                    LocatedSplitter ls;
                    if (s.Horizontal)
                        ls.position = s.RelativeLocation.Y - deltaLocation.Y;
                    else
                        ls.position = s.RelativeLocation.X - deltaLocation.X;
                    ls.splitter = s;
                    splitterStops.Add(ls);
                }
            }

            return splitterStops;
        }

        /// <summary>
        ///     Replaces the presentSplitter with newSplitter.
        /// </summary>
        internal void Replace(SplitterModel presentSplitter, SplitterModel newSplitter)
        {
            // ControlsOne is checked first; if presentSplitter is on neither side nothing changes
            // and newSplitter is not added.
            if (ControlsOne.Contains(presentSplitter))
            {
                ControlsOne.Remove(presentSplitter);
                ControlsOne.Add(newSplitter);
            }
            else if (ControlsTwo.Contains(presentSplitter))
            {
                ControlsTwo.Remove(presentSplitter);
                ControlsTwo.Add(newSplitter);
            }
        }

        /// <summary>
        /// A move down or right is taken as given. A move up or left is limited by the largest
        /// minimum over the splitter chain: current 300, wanted 100 and chain limit 180 give 180.
        /// </summary>
        internal void SetWantedRelativeTopOrLeft(int wantedTopOrLeft)
        {
            if (wantedTopOrLeft >= RelativeTopOrLeft)
                RelativeTopOrLeft = wantedTopOrLeft;
            else
            {
                int minimumDistanceFromAbove = GetAllowedRelativeTopOrLeftForChain();
                RelativeTopOrLeft = Math.Max(wantedTopOrLeft, minimumDistanceFromAbove);
            }
        }

        internal void SetRelativeTopOrLeftAndUpdateAdjacentControls(int wantedTopOrLeft)
        {
            // Moves the splitter first, then refits the children. Side-one children end at the
            // splitter's start, and side-two children start at its far edge while keeping their
            // own far edge.
            RelativeTopOrLeft = wantedTopOrLeft;
            if (Horizontal)
            {
                foreach (SplitterChildNode c in ControlsOne)
                {
                    Rectangle relativeBounds = c.RelativeBounds;
                    relativeBounds.Height = RelativeTop - relativeBounds.Y;
                    c.RelativeBounds = relativeBounds;
                }
                foreach (SplitterChildNode c in ControlsTwo)
                {
                    // If RelativeBottom is 203 and a child has top 210 and height 90, heightChange
                    // is 7, so the child becomes top 203 and height 97, its bottom staying at 300.
                    int heightChange = c.RelativeTop - RelativeBottom;
                    Rectangle relativeBounds = c.RelativeBounds;
                    relativeBounds.Y = RelativeBottom;
                    relativeBounds.Height += heightChange;
                    c.RelativeBounds = relativeBounds;
                }
            }
            else
            {
                foreach (SplitterChildNode c in ControlsOne)
                {
                    Rectangle relativeBounds = c.RelativeBounds;
                    relativeBounds.Width = RelativeLeft - relativeBounds.X;
                    c.RelativeBounds = relativeBounds;
                }
                foreach (SplitterChildNode c in ControlsTwo)
                {
                    Rectangle relativeBounds = c.RelativeBounds;
                    // Same as the horizontal case along X: the gap between the splitter's right
                    // edge and the child's left is added to the width while the child's left moves
                    // to that edge.
                    int widthChange = relativeBounds.X - RelativeRight;
                    relativeBounds.X = RelativeRight;
                    relativeBounds.Width += widthChange;
                    c.RelativeBounds = relativeBounds;
                }
            }
        }

        internal void SetWantedAbsoluteTopOrLeft(VisualizationAreaLayout visualizationAreaLayout, int wantedTopOrLeft)
        {
            // Any request is first raised to at least 50. SetMyAbsoluteTop may then replace the
            // value entirely when FixedPosition is nonzero.
            wantedTopOrLeft = Math.Max(wantedTopOrLeft, 50);
            if (wantedTopOrLeft >= GetMyAbsoluteTop(visualizationAreaLayout))
                SetMyAbsoluteTop(visualizationAreaLayout, wantedTopOrLeft);
            else
            {
                // Moving up or left is limited by the chain's absolute minimum, as in the relative
                // variant.
                int minimumDistanceFromAbove = GetAllowedAbsoluteTopOrLeftForChain(visualizationAreaLayout);
                SetMyAbsoluteTop(visualizationAreaLayout, Math.Max(wantedTopOrLeft, minimumDistanceFromAbove));
            }
        }

        internal void AdjustAbsoluteBounds(VisualizationAreaLayout visualizationAreaLayout, Size canvasSize)
        {
            // Start edge: right or bottom of CrossOne's first part if it exists, else of the
            // splitter Page.GetOwnerTwo returns, else 0.
            bool hasCrossOneFirstPart = false;
            if (CrossOne != null && CrossOne.GetFirstPart(this) != null)
            {
                if (Horizontal)
                {
                    SetAbsoluteLeft(visualizationAreaLayout, CrossOne.GetFirstPart(this).GetAbsoluteBounds(visualizationAreaLayout).Right);
                    hasCrossOneFirstPart = true;
                }
                else
                {
                    SetAbsoluteTop(visualizationAreaLayout, CrossOne.GetFirstPart(this).GetAbsoluteBounds(visualizationAreaLayout).Bottom);
                    hasCrossOneFirstPart = true;
                }
            }
            if (!hasCrossOneFirstPart)
            {
                SplitterModel associateSplitter = Page.GetOwnerTwo(this);
                if (associateSplitter != null)
                {
                    if (Horizontal)
                    {
                        SetAbsoluteLeft(visualizationAreaLayout, associateSplitter.GetAbsoluteBounds(visualizationAreaLayout).Right);
                    }
                    else
                    {
                        SetAbsoluteTop(visualizationAreaLayout, associateSplitter.GetAbsoluteBounds(visualizationAreaLayout).Bottom);
                    }
                }
                else if (Horizontal)
                {
                    SetAbsoluteLeft(visualizationAreaLayout, 0);
                }
                else
                {
                    SetAbsoluteTop(visualizationAreaLayout, 0);
                }
            }

            // Length: up to the left or top of CrossTwo's first part, else of the owner from
            // Page.GetOwnerOne, else to the canvas edge. It is measured from the start edge just
            // set above, so the start must be placed first.
            bool hasCrossTwoFirstPart = false;
            if (CrossTwo != null && CrossTwo.GetFirstPart(this) != null)
            {
                if (Horizontal)
                {
                    SetAbsoluteWidth(visualizationAreaLayout, CrossTwo.GetFirstPart(this).GetAbsoluteBounds(visualizationAreaLayout).Left - GetAbsoluteBounds(visualizationAreaLayout).Left);
                    hasCrossTwoFirstPart = true;
                }
                else
                {
                    SetAbsoluteHeight(visualizationAreaLayout, CrossTwo.GetFirstPart(this).GetAbsoluteBounds(visualizationAreaLayout).Top - GetAbsoluteBounds(visualizationAreaLayout).Top);
                    hasCrossTwoFirstPart = true;
                }
            }
            if (!hasCrossTwoFirstPart)
            {
                SplitterModel associateSplitter = Page.GetOwnerOne(this);
                if (associateSplitter != null)
                {
                    if (Horizontal)
                    {
                        SetAbsoluteWidth(visualizationAreaLayout, associateSplitter.GetAbsoluteBounds(visualizationAreaLayout).Left - GetAbsoluteBounds(visualizationAreaLayout).Left);
                    }
                    else
                    {
                        SetAbsoluteHeight(visualizationAreaLayout, associateSplitter.GetAbsoluteBounds(visualizationAreaLayout).Top - GetAbsoluteBounds(visualizationAreaLayout).Top);
                    }
                }
                else
                {
                    if (Horizontal)
                    {
                        // Raised to MinSpan so a splitter near or past the canvas edge keeps a
                        // usable length.
                        int distanceRemaining = canvasSize.Width - GetAbsoluteBounds(visualizationAreaLayout).Left;
                        SetAbsoluteWidth(visualizationAreaLayout, Math.Max(distanceRemaining, MinSpan()));
                    }
                    else
                    {
                        int distanceRemaining = canvasSize.Height - GetAbsoluteBounds(visualizationAreaLayout).Top;
                        SetAbsoluteHeight(visualizationAreaLayout, Math.Max(distanceRemaining, MinSpan()));
                    }
                }
            }
        }

        /// <summary>
        /// Relative-coordinate twin of AdjustAbsoluteBounds with the same order of cases: start
        /// from CrossOne's first part or owner two, length from CrossTwo's first part or owner one.
        /// </summary>
        internal void AdjustRelativeBounds(Size canvasSize)
        {
            bool hasCrossOneFirstPart = false;
            if (CrossOne != null)
            {
                SplitterModel crossPart = CrossOne.GetFirstPart(this);
                if (crossPart != null)
                {
                    if (Horizontal)
                    {
                        RelativeLeft = crossPart.RelativeRight;
                        hasCrossOneFirstPart = true;
                    }
                    else
                    {
                        RelativeTop = crossPart.RelativeBottom;
                        hasCrossOneFirstPart = true;
                    }
                }
            }
            if (!hasCrossOneFirstPart)
            {
                SplitterModel associateSplitter = Page.GetOwnerTwo(this);
                if (associateSplitter != null)
                {
                    if (Horizontal)
                    {
                        RelativeLeft = associateSplitter.RelativeRight;
                    }
                    else
                    {
                        RelativeTop = associateSplitter.RelativeBottom;
                    }
                }
                else if (Horizontal)
                {
                    RelativeLeft = 0;
                }
                else
                {
                    RelativeTop = 0;
                }
            }

            bool hasCrossTwoFirstPart = false;
            if (CrossTwo != null)
            {
                SplitterModel crossPart = CrossTwo.GetFirstPart(this);
                if (crossPart != null)
                {
                    if (Horizontal)
                    {
                        // Width is measured from the RelativeLeft set above, which is why the
                        // start edge is fixed before the length.
                        RelativeWidth = crossPart.RelativeLeft - RelativeLeft;
                        hasCrossTwoFirstPart = true;
                    }
                    else
                    {
                        RelativeHeight = crossPart.RelativeTop - RelativeTop;
                        hasCrossTwoFirstPart = true;
                    }
                }
            }
            if (!hasCrossTwoFirstPart)
            {
                SplitterModel associateSplitter = Page.GetOwnerOne(this);
                if (associateSplitter != null)
                {
                    if (Horizontal)
                    {
                        RelativeWidth = associateSplitter.RelativeLeft - RelativeLeft;
                    }
                    else
                    {
                        RelativeHeight = associateSplitter.RelativeTop - RelativeTop;
                    }
                }
                else
                {
                    if (Horizontal)
                    {
                        // With canvas width 1000, left 900 and three controls on the larger side,
                        // distanceRemaining is 100 and MinSpan is 103, so the width becomes 103.
                        int distanceRemaining = canvasSize.Width - RelativeLeft;
                        RelativeWidth = Math.Max(distanceRemaining, MinSpan());
                    }
                    else
                    {
                        int distanceRemaining = canvasSize.Height - RelativeTop;
                        RelativeHeight = Math.Max(distanceRemaining, MinSpan());
                    }
                }
            }
        }

        /// <summary>
        /// Matching is by exact equality with deltaDistance, with no tolerance.
        /// </summary>
        private static List<SplitterModel> GetSplittersOnLocation(List<LocatedSplitter> stops, int deltaDistance)
        {
            List<SplitterModel> splittersOnTheLocation = new List<SplitterModel>();
            foreach (LocatedSplitter stop in stops)
            {
                if (deltaDistance == stop.position)
                    splittersOnTheLocation.Add(stop.splitter);
            }
            return splittersOnTheLocation;
        }

        /// <summary>
        /// Only the component across the splitter is kept and scaled from layout to page base size,
        /// with integer division truncating. Base height 1000, layout height 500 and delta Y 7 give
        /// a relative move of 14.
        /// </summary>
        public void MoveAbsoluteDelta(VisualizationAreaLayout visualizationAreaLayout, Point absoluteDelta)
        {
            Point relativeDelta;
            if (Horizontal)
                relativeDelta = new Point(0, absoluteDelta.Y * Page.PageBaseSize.Height / visualizationAreaLayout.Size.Height);
            else
                relativeDelta = new Point(absoluteDelta.X * Page.PageBaseSize.Width / visualizationAreaLayout.Size.Width, 0);

            Transactions.ExecuteTransaction(delegate
            {
                // Crosses are dropped before the move and detected again after it, so cross
                // membership matches the new position. FixedPosition shifts by the unscaled
                // absolute delta because SetMyAbsoluteTop reads it as an absolute coordinate.
                RemoveCrosses();
                MoveRelativeDelta(relativeDelta);
                if (HasFixedPosition)
                    FixedPosition += Horizontal ? absoluteDelta.Y : absoluteDelta.X;
                DetectCrosses();
            });
        }

        /// <summary>
        /// target is required and splitter is optional. All page splitters are refitted to the base
        /// size first, this splitter is aligned to target, then splitter is aligned to this one,
        /// and crosses are detected only for this splitter.
        /// </summary>
        public void SnapTo(SplitterModel target, SplitterModel splitter)
        {
            Robustness.ValidateArgumentNotNull("target", target);
            Transactions.ExecuteTransaction(delegate
            {
                Page.AdjustRelativeSplitterBounds(Page.PageBaseSize);
                RemoveCrosses();
                SnapTo(target);
                if (splitter != null)
                    splitter.SnapTo(this);
                DetectCrosses();
            });
        }

        private void SnapTo(SplitterModel target)
        {
            Point relativeDelta;
            // Only the coordinate across the splitter is aligned; its position along the axis
            // stays as it is.
            if (Horizontal)
                relativeDelta = new Point(0, target.RelativeBounds.Y - RelativeBounds.Y);
            else
                relativeDelta = new Point(target.RelativeBounds.X - RelativeBounds.X, 0);
            MoveRelativeDelta(relativeDelta);
        }

        private void MoveRelativeDelta(Point delta)
        {
            // A zero delta returns early, so no child bounds are rewritten.
            if (delta.IsEmpty)
                return;
            // Side-one children grow by the delta, the splitter moves, and side-two children shift
            // and shrink by the same amount. With a horizontal delta of 10, a side-one height of
            // 200 becomes 210, the splitter top goes from 200 to 210, and a side-two child at top
            // 203 with height 97 becomes top 213 and height 87.
            foreach (SplitterChildNode c in ControlsOne)
            {
                c.RelativeWidth = c.RelativeWidth + delta.X;
                c.RelativeHeight = c.RelativeHeight + delta.Y;
            }

            RelativeLeft += delta.X;
            RelativeTop += delta.Y;

            foreach (SplitterChildNode c in ControlsTwo)
            {
                c.RelativeLeft = c.RelativeLeft + delta.X;
                c.RelativeTop = c.RelativeTop + delta.Y;
                c.RelativeWidth = c.RelativeWidth - delta.X;
                c.RelativeHeight = c.RelativeHeight - delta.Y;
            }
        }

        /// <summary>
        ///     This method adjusts the child controls in the event that a panel has been added to the page.
        /// </summary>
        /// <param name="targetPanel">The panel that is the target for the addition.</param>
        /// <param name="newPanel">The new panel that was added.</param>
        /// <param name="newSplitter">The new splitter that was added.</param>
        /// <param name="panelSide">The target panels side in the direction where the addition is to be made.</param>
        [DoNotUseOutsideAssembly]
        internal void UpdateChildrenAfterPanelAddition(VisualPanel targetPanel, VisualPanel newPanel, SplitterModel newSplitter, VisualPanel.PanelSide panelSide)
        {
            // The new splitter itself is skipped, as is any splitter that holds neither side's
            // target panel.
            if (this == newSplitter)
                return;

            bool targetPanelIsInControlsOne = ControlsOne.Contains(targetPanel);
            bool targetPanelIsInControlsTwo = ControlsTwo.Contains(targetPanel);
            if (!targetPanelIsInControlsOne && !targetPanelIsInControlsTwo)
                return;

            // For a new splitter across this one's orientation, the new panel and splitter are
            // added to whichever side holds the target panel.
            if (newSplitter.Orientation != Orientation)
            {
                if (targetPanelIsInControlsOne)
                {
                    ControlsOne.Add(newPanel);
                    ControlsOne.Add(newSplitter);
                }
                else
                {
                    //the new splitter and the new panel will replace the target panel in ControlsTwo.
                    ControlsTwo.Add(newPanel);
                    ControlsTwo.Add(newSplitter);
                }
            }
            else
            {
                //if the orientations are the same, only add the new panel.
                //the new panel must then take the place of the targetPanel ie replace target panel in the corresponding control.
                if (panelSide == MySideOne)
                {
                    // On a horizontal splitter with the target below it (ControlsTwo) and
                    // panelSide Top, the new panel takes the target's place in ControlsTwo. With
                    // the target in ControlsOne and panelSide Top, nothing changes.
                    if (targetPanelIsInControlsTwo)
                    {
                        ControlsTwo.Remove(targetPanel);
                        ControlsTwo.Add(newPanel);
                    }
                }
                else if (panelSide == MySideTwo)
                {
                    if (targetPanelIsInControlsOne)
                    {
                        ControlsOne.Remove(targetPanel);
                        ControlsOne.Add(newPanel);
                    }
                }
            }
        }

        /// <summary>
        /// For each panel on side one, takes the splitter Page.FindSplittersWithPanelInTwo returns
        /// for it, keeps the largest bottom or right edge, and adds 1 plus a margin of 50. Edges
        /// 120 and 150 give 201; with no such splitters the result is 51.
        /// </summary>
        private int GetAllowedRelativeTopOrLeft()
        {
            int distanceFromAbove = 0;
            foreach (VisualPanel c in ControlsOne.FindAll(IsPanel))
            {
                SplitterModel s = Page.FindSplittersWithPanelInTwo(c, Orientation);
                if (s != null)
                    distanceFromAbove = Math.Max(distanceFromAbove, Horizontal ? s.RelativeBottom : s.RelativeRight);
            }
            return distanceFromAbove + MinimumDistanceBetweenSplitters + 50;
        }

        /// <summary>
        /// Absolute twin of GetAllowedRelativeTopOrLeft, using each splitter's bounds in the given
        /// layout.
        /// </summary>
        private int GetAllowedAbsoluteTopOrLeft(VisualizationAreaLayout visualizationAreaLayout)
        {
            int distanceFromAbove = 0;
            foreach (VisualPanel c in ControlsOne.FindAll(IsPanel))
            {
                SplitterModel s = Page.FindSplittersWithPanelInTwo(c, Orientation);
                if (s != null)
                    distanceFromAbove = Math.Max(distanceFromAbove, Horizontal
                                                                        ? s.GetAbsoluteBounds(visualizationAreaLayout).Bottom
                                                                        : s.GetAbsoluteBounds(visualizationAreaLayout).Right);
            }
            return distanceFromAbove + MinimumDistanceBetweenSplitters + 50;
        }

        /// <summary>
        /// Maximum distance the splitter may move into side one before a child there falls below
        /// the minimum span.
        /// </summary>
        public int GetAllowedAbsoluteDistanceForControlsOne(VisualizationAreaLayout visualizationAreaLayout)
        {
            return GetAllowedAbsoluteDistance(visualizationAreaLayout, ControlsOne);
        }

        public int GetAllowedAbsoluteDistanceForControlsTwo(VisualizationAreaLayout visualizationAreaLayout)
        {
            return GetAllowedAbsoluteDistance(visualizationAreaLayout, ControlsTwo);
        }

        /// <summary>
        /// Takes the smallest extent across the splitter among the children, subtracts 51 and
        /// floors at 0. Heights 120 and 80 give 29. An empty collection leaves int.MaxValue minus
        /// 51.
        /// </summary>
        private int GetAllowedAbsoluteDistance(VisualizationAreaLayout visualizationAreaLayout, ICollection<SplitterChildNode> collection)
        {
            int minimumSpan = int.MaxValue;
            foreach (SplitterChildNode c in collection)
            {
                if (Horizontal)
                    minimumSpan = Math.Min(minimumSpan, c.GetAbsoluteBounds(visualizationAreaLayout).Height);
                else
                    minimumSpan = Math.Min(minimumSpan, c.GetAbsoluteBounds(visualizationAreaLayout).Width);
            }
            return Math.Max(0, minimumSpan - MinimumDistanceBetweenSplitters - 50);
        }

        /// <summary>
        /// Largest allowed start over every splitter Page.GetSplitterChain returns for this one; an
        /// empty chain gives 0, which puts no limit on the move.
        /// </summary>
        private int GetAllowedRelativeTopOrLeftForChain()
        {
            int distanceFromAbove = 0;
            foreach (SplitterModel s in Page.GetSplitterChain(this))
            {
                distanceFromAbove = Math.Max(distanceFromAbove, s.GetAllowedRelativeTopOrLeft());
            }
            return distanceFromAbove;
        }

        private int GetAllowedAbsoluteTopOrLeftForChain(VisualizationAreaLayout visualizationAreaLayout)
        {
            int distanceFromAbove = 0;
            foreach (SplitterModel s in Page.GetSplitterChain(this))
            {
                distanceFromAbove = Math.Max(distanceFromAbove, s.GetAllowedAbsoluteTopOrLeft(visualizationAreaLayout));
            }
            return distanceFromAbove;
        }

        /// <summary>
        /// Used by the methods taking a fromSide to turn a panel's side into the splitter side it
        /// faces. None maps to None, and any value outside the five cases throws.
        /// </summary>
        private static VisualPanel.PanelSide GetOppositeSide(VisualPanel.PanelSide side)
        {
            switch (side)
            {
                case VisualPanel.PanelSide.Bottom:
                    return VisualPanel.PanelSide.Top;
                case VisualPanel.PanelSide.Right:
                    return VisualPanel.PanelSide.Left;
                case VisualPanel.PanelSide.Top:
                    return VisualPanel.PanelSide.Bottom;
                case VisualPanel.PanelSide.Left:
                    return VisualPanel.PanelSide.Right;
                case VisualPanel.PanelSide.None:
                    return VisualPanel.PanelSide.None;
                default:
                    throw new EnumNotImplementedException<VisualPanel.PanelSide>(side);
            }
        }

        /// <summary>
        /// The coordinate across the splitter: top for horizontal, left for vertical.
        /// </summary>
        internal int RelativeTopOrLeft
        {
            get
            {
                return Horizontal ? RelativeTop : RelativeLeft;
            }
            set
            {
                if (Horizontal)
                    RelativeTop = value;
                else
                    RelativeLeft = value;
            }
        }

        /// <summary>
        /// A nonzero FixedPosition overrides the requested value: a positive one is used as is, and
        /// a negative one counts back from the layout's far edge. With a layout height of 600 and
        /// FixedPosition -100, the top becomes 500.
        /// </summary>
        private void SetMyAbsoluteTop(VisualizationAreaLayout visualizationAreaLayout, int value)
        {
            if (Horizontal)
            {
                if (FixedPosition > 0)
                    value = FixedPosition;
                else if (FixedPosition < 0)
                    value = visualizationAreaLayout.Size.Height + FixedPosition;
                SetAbsoluteTop(visualizationAreaLayout, value);
            }
            else
            {
                if (FixedPosition > 0)
                    value = FixedPosition;
                else if (FixedPosition < 0)
                    value = visualizationAreaLayout.Size.Width + FixedPosition;
                SetAbsoluteLeft(visualizationAreaLayout, value);
            }
        }

        /// <summary>
        /// Current absolute coordinate across the splitter, compared with requests in
        /// SetWantedAbsoluteTopOrLeft.
        /// </summary>
        private int GetMyAbsoluteTop(VisualizationAreaLayout visualizationAreaLayout)
        {
            return Horizontal ? GetAbsoluteTop(visualizationAreaLayout) : GetAbsoluteLeft(visualizationAreaLayout);
        }

        /// <summary>
        /// Maps side one to the panel side it faces, which the side-matching methods compare
        /// against after GetOppositeSide.
        /// </summary>
        private VisualPanel.PanelSide MySideOne
        {
            get
            {
                return Horizontal ? VisualPanel.PanelSide.Top : VisualPanel.PanelSide.Left;
            }
        }

        private VisualPanel.PanelSide MySideTwo
        {
            get
            {
                return Horizontal ? VisualPanel.PanelSide.Bottom : VisualPanel.PanelSide.Right;
            }
        }

        /// <summary>
        /// Takes the larger side's count n (ties pick ControlsOne) and allows n/2+1 spans of 50
        /// plus n/2 thicknesses. For n = 5 that is 3*50 + 2*3 = 156, and for an empty splitter it
        /// is 50.
        /// </summary>
        private int MinSpan()
        {
            ICollection<SplitterChildNode> collection = ControlsOne;
            if (ControlsOne.Count < ControlsTwo.Count)
            {
                collection = ControlsTwo;
            }
            int count = collection.Count;

            return (count / 2 + 1) * 50 + (count / 2) * SplitterThickness;
        }

        /// <summary>
        /// Predicate for FindAll to pick splitter children.
        /// </summary>
        private static bool IsSplitter(SplitterChildNode c)
        {
            return c is SplitterModel;
        }

        /// <summary>
        /// Predicate for FindAll to pick panel children.
        /// </summary>
        private static bool IsPanel(SplitterChildNode c)
        {
            return c is VisualPanel;
        }

        #region Fixed position

        public bool HasFixedPosition
        {
            get
            {
                // The sign of FixedPosition sets which edge it counts from, as the two properties
                // below show.
                return FixedPosition != 0;
            }
        }

        public bool HasFixedPositionRelativeToTopOrLeft
        {
            get
            {
                return FixedPosition > 0;
            }
        }

        public bool HasFixedPositionRelativeToBottomOrRight
        {
            get
            {
                return FixedPosition < 0;
            }
        }

        public bool CanHaveFixedPositionRelativeToTop
        {
            get
            {
                // Requires no crosses, horizontal orientation, and every side-one panel touching
                // the page top. All is true on an empty sequence, so a splitter with no panels
                // above it qualifies.
                return !HasAnyCross && Horizontal && ControlsOne.OfType<VisualPanel>().All(p => p.RelativeTop == 0);
            }
        }

        public bool CanHaveFixedPositionRelativeToBottom
        {
            get
            {
                // Side-two panels must end exactly at the page base height; other side-two nodes
                // are not checked.
                return !HasAnyCross && Horizontal && ControlsTwo.OfType<VisualPanel>().All(p => p.RelativeBottom == Page.PageBaseSize.Height);
            }
        }

        public bool CanHaveFixedPositionRelativeToLeft
        {
            get
            {
                return !HasAnyCross && !Horizontal && ControlsOne.OfType<VisualPanel>().All(p => p.RelativeLeft == 0);
            }
        }

        public bool CanHaveFixedPositionRelativeToRight
        {
            get
            {
                return !HasAnyCross && !Horizontal && ControlsTwo.OfType<VisualPanel>().All(p => p.RelativeRight == Page.PageBaseSize.Width);
            }
        }

        public bool CanHaveFixedPosition
        {
            get
            {
                // True when at least one edge qualifies; each clause already checks orientation
                // and crosses.
                return CanHaveFixedPositionRelativeToTop
                    || CanHaveFixedPositionRelativeToBottom
                    || CanHaveFixedPositionRelativeToLeft
                    || CanHaveFixedPositionRelativeToRight;
            }
        }
        #endregion

        #region Serialization

        /// <summary>
        ///     Deserialization constructor.
        /// </summary>
        protected SplitterModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Orientation is read under its own key, the one GetObjectData writes.
            orientation = (Orientation)info.GetValue("Orientation", typeof(Orientation));
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ControlsOne, out controlsOne);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ControlsTwo, out controlsTwo);
            DeserializeProperty(info, context, PropertyNames.CrossOne, out crossOne);
            DeserializeProperty(info, context, PropertyNames.CrossTwo, out crossTwo);
            // Data persisted before 33.0 has no FixedPosition, so it is created as 0, meaning not
            // fixed.
            if (StreamingContextExtensions.GetPersistedVersion(context, info, typeof(SplitterModel)).IsGreaterThanOrEqual(33, 0))
                DeserializeProperty(info, context, PropertyNames.FixedPosition, out fixedPosition);
            else
                CreateProperty(PropertyNames.FixedPosition, out fixedPosition, 0);
        }

        /// <summary>
        ///     Serializes this splitter.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, mirroring the base constructor call in the
            // deserialization constructor.
            base.GetObjectData(info, context);
            info.AddValue("Orientation", orientation, typeof(Orientation));
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ControlsOne, ControlsOne);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ControlsTwo, ControlsTwo);
            SerializeProperty(info, context, crossOne);
            SerializeProperty(info, context, crossTwo);
            // FixedPosition is written only when persisting at 33.0 or later; an older-format
            // reader gets 0 from the branch in the deserialization constructor.
            if (StreamingContextExtensions.GetPersistingVersion(context).IsGreaterThanOrEqual(33, 0))
                SerializeProperty(info, context, fixedPosition);
        }

        #endregion
    }
}
