/*
 * Gives the reference-point editor one editing surface over two stores: reference points held by a
 * box plot, and box-plot point preferences. The base class resolves a method from the licensed
 * method registry by MethodName, and Available is true only when that lookup returns a method.
 * Each subclass passes every other property straight through to its wrapped object. The preference
 * subclass converts between the MarkerType the editor uses and the preference's MarkerShape in
 * both directions. Each static CreateList wraps a collection in order, one adapter per item.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;
using Elteno.Dxp.Application.UserPreferences;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [DoNotUseOutsideAssembly]
    internal abstract class ReferencePointAdapter
    {
        /// <summary>
        /// False when the registry lookup returns null. The property page hides such points, and
        /// the control dereferences Method without a check, so only available adapters may reach
        /// it.
        /// </summary>
        public bool Available
        {
            get
            {
                return Method != null;
            }
        }

        public IPublicMethod Method
        {
            get
            {
                // Looked up again on every read, with nothing cached. Reading Available and then
                // the display name costs two registry lookups.
                return AnalysisServices.GetService<LicensedMethodRegistry>().GetBoxPlotReferencePointMethod(this.MethodName, true);
            }
        }

        /// <summary>
        /// The color of the reference point
        /// </summary>
        public abstract ColorInfo? Color { get; set; }

        /// <summary>
        /// True if the reference point should be visible
        /// </summary>
        public abstract bool Visible { get; set; }

        /// <summary>
        /// The method name of the reference point
        /// </summary>
        public abstract string MethodName { get; }

        /// <summary>
        /// The marker type of the reference point
        /// </summary>
        public abstract MarkerType MarkerType { get; set; }

        /// <summary>
        /// The line style of the reference point
        /// </summary>
        public abstract LineStyle LineStyle { get; set; }

        /// <summary>
        /// True if the reference point should be shown as a line otherwise it will show as a point
        /// </summary>
        public abstract bool ShowAsLine { get; set; }
    }

    [DoNotUseOutsideAssembly]
    internal class BoxPlotPointAdapter : ReferencePointAdapter
    {
        /// <summary>
        /// The wrapped document point. Every getter reads it and every setter writes it at once,
        /// with no local copy, so edits reach the plot immediately.
        /// </summary>
        private readonly BoxPlotReferencePoint point;

        public BoxPlotPointAdapter(BoxPlotReferencePoint point)
        {
            this.point = point;
        }

        /// <summary>
        /// Wraps the points in enumeration order. An empty sequence gives an empty list, and the
        /// adapters share the point objects with the caller's collection.
        /// </summary>
        public static IList<ReferencePointAdapter> CreateList(IEnumerable<BoxPlotReferencePoint> points)
        {
            var result = new List<ReferencePointAdapter>();

            foreach (var referencePoint in points)
            {
                result.Add(new BoxPlotPointAdapter(referencePoint));
            }

            return result;
        }

        public override ColorInfo? Color
        {
            get
            {
                return point.ColorInfo;
            }
            set
            {
                point.ColorInfo = value;
            }
        }

        public override bool Visible
        {
            get
            {
                return point.Visible;
            }
            set
            {
                point.Visible = value;
            }
        }

        public override string MethodName
        {
            get
            {
                return point.MethodName;
            }
        }

        public override MarkerType MarkerType
        {
            get
            {
                return point.MarkerType;
            }
            set
            {
                point.MarkerType = value;
            }
        }

        public override LineStyle LineStyle
        {
            get
            {
                return point.LineStyle;
            }
            set
            {
                point.LineStyle = value;
            }
        }

        public override bool ShowAsLine
        {
            get
            {
                return point.ShowAsLine;
            }
            set
            {
                point.ShowAsLine = value;
            }
        }
    }

    [DoNotUseOutsideAssembly]
    internal class PreferencePointAdapter : ReferencePointAdapter
    {
        /// <summary>
        /// The wrapped preference entry. Setters write to it directly, just as the plot adapter
        /// writes to its point.
        /// </summary>
        private readonly BoxPlotPointPreference point;

        public PreferencePointAdapter(BoxPlotPointPreference point)
        {
            this.point = point;
        }

        /// <summary>
        /// Same order-preserving wrapping as the plot adapter's CreateList, over a list of
        /// preference entries.
        /// </summary>
        public static IList<ReferencePointAdapter> CreateList(IList<BoxPlotPointPreference> points)
        {
            var result = new List<ReferencePointAdapter>();

            foreach (var referencePoint in points)
            {
                result.Add(new PreferencePointAdapter(referencePoint));
            }

            return result;
        }

        public override ColorInfo? Color
        {
            get
            {
                return point.ColorInfo;
            }
            set
            {
                point.ColorInfo = value;
            }
        }

        public override bool Visible
        {
            get
            {
                return point.Visible;
            }
            set
            {
                point.Visible = value;
            }
        }

        public override string MethodName
        {
            get
            {
                return point.MethodName;
            }
        }

        public override MarkerType MarkerType
        {
            get
            {
                // Preferences store their own marker shape value, so the getter converts it to a
                // MarkerType and the setter converts back with MarkerTypeConvert.
                return MarkerTypeConvert.ToMarkerShapeType(point.MarkerShape);
            }
            set
            {
                point.MarkerShape = MarkerTypeConvert.ToPreferenceMarkerType(value);
            }
        }

        public override LineStyle LineStyle
        {
            get
            {
                return point.LineStyle;
            }
            set
            {
                point.LineStyle = value;
            }
        }

        public override bool ShowAsLine
        {
            get
            {
                return point.ShowAsLine;
            }
            set
            {
                point.ShowAsLine = value;
            }
        }
    }
}
