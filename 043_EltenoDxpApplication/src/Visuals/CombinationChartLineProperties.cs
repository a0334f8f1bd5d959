using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Customizations and settings that concern the lines in a combination chart.
    /// </summary>
    [Serializable]
    [PersistenceVersion(9, 0)]
    [ApiVersion("3.1.0")]
    public sealed class CombinationChartLineProperties : DocumentNode
    {
        /// <summary>
        /// Every field here is undoable and is saved under its property name, and the order of the
        /// fields has no effect on how they are stored.
        /// </summary>
        private readonly UndoableProperty<float> width;
        private readonly UndoableProperty<bool> breakOnEmpty;
        private readonly UndoableProperty<bool> showMarkers;
        private readonly UndoableProperty<float> markerSize;
        private readonly UndoableProperty<bool> showMarkerLabels;
        private readonly UndoableProperty<bool> steppedLines;

        [DoNotUseOutsideAssembly]
        [ReflectionHelper.Required]
        internal CombinationChartLineProperties()
        {
            // Width 3 and marker size 8 are the starting values, and both sit inside the ranges
            // the setters enforce (1 to 10 and 1 to 100).
            this.CreateProperty(PropertyNames.Width, out this.width, 3f);
            this.CreateProperty(PropertyNames.ShowMarkers, out this.showMarkers, false);
            this.CreateProperty(PropertyNames.MarkerSize, out this.markerSize, 8f);
            this.CreateProperty(PropertyNames.BreakOnEmpty, out this.breakOnEmpty, false);
            this.CreateProperty(PropertyNames.ShowMarkerLabels, out this.showMarkerLabels, false);
            this.CreateProperty(PropertyNames.SteppedLines, out this.steppedLines, false);
        }

        /// <summary>
        /// Each DeserializeProperty call reads the name that GetObjectData writes for the same
        /// field.
        /// </summary>
        private CombinationChartLineProperties(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.Width, out this.width);
            this.DeserializeProperty(info, context, PropertyNames.ShowMarkers, out this.showMarkers);
            this.DeserializeProperty(info, context, PropertyNames.MarkerSize, out this.markerSize);
            this.DeserializeProperty(info, context, PropertyNames.BreakOnEmpty, out this.breakOnEmpty);
            this.DeserializeProperty(info, context, PropertyNames.ShowMarkerLabels, out this.showMarkerLabels);
            // SteppedLines was added in persistence version 9, so older files get it created as
            // false, which keeps lines drawn as before.
            if (base.GetPersistedVersion(info, context, typeof(CombinationChartLineProperties)).IsLessThan(9, 0))
            {
                this.CreateProperty(PropertyNames.SteppedLines, out this.steppedLines, false);
            }
            else
            {
                this.DeserializeProperty(info, context, PropertyNames.SteppedLines, out this.steppedLines);
            }
        }

        /// <summary>
        /// Sets/gets the width of the lines. Valid: 1-10
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If the value is not between 1-10.</exception>
        [ApiVersion("3.1.0")]
        public float Width
        {
            get
            {
                return this.width.Value;
            }
            set
            {
                // Both ends are accepted, so 1 and 10 pass; 0.5 or 11 throws
                // ArgumentOutOfRangeException.
                Robustness.ValidateArgumentRange("Width", 1, 10, value);
                this.width.Value = value;
            }
        }

        /// <summary>
        /// Sets/gets MarkerSize property.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If the range is not between 1-100.</exception>
        [ApiVersion("3.1.0")]
        public float MarkerSize
        {
            get
            {
                return this.markerSize.Value;
            }
            set
            {
                // Marker size allows 1 to 100, with both ends accepted.
                Robustness.ValidateArgumentRange("MarkerSize", 1, 100, value);
                this.markerSize.Value = value;
            }
        }

        /// <summary>
        /// Sets/gets ShowMarkers property. If the data points should be shown as markers.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool ShowMarkers
        {
            get
            {
                return this.showMarkers.Value;
            }
            set
            {
                this.showMarkers.Value = value;
            }
        }

        /// <summary>
        /// Sets/gets BreakOnEmpty property. If the line should be broken on missing data.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool BreakOnEmpty
        {
            get
            {
                return this.breakOnEmpty.Value;
            }
            set
            {
                this.breakOnEmpty.Value = value;
            }
        }

        /// <summary>
        /// Sets/gets ShowMarkerLabels. If the markers should be shown with value text or not.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool ShowMarkerLabels
        {
            get
            {
                return this.showMarkerLabels.Value;
            }
            set
            {
                this.showMarkerLabels.Value = value;
            }
        }

        /// <summary>
        /// Sets/gets the flag to control whether lines are to be shown in a stepped style.
        /// Stepped style is not applicable if the value type of the X axis is
        /// categorical or if all of the lines in the chart are aggregated lines.
        /// </summary>
        [ApiVersion("4.0.0")]
        public bool SteppedLines
        {
            get { return this.steppedLines.Value; }
            // Stepped style is stored even where it does not apply (a categorical X axis, or only
            // aggregated lines), so it is kept if the chart changes later.
            set { this.steppedLines.Value = value; }
        }

        /// <summary>
        /// Gets object data.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.width);
            this.SerializeProperty(info, context, this.showMarkers);
            this.SerializeProperty(info, context, this.markerSize);
            this.SerializeProperty(info, context, this.breakOnEmpty);
            this.SerializeProperty(info, context, this.showMarkerLabels);
            // SteppedLines is always written, which is why files from persistence version 9 onward
            // read it in the else branch.
            this.SerializeProperty(info, context, this.steppedLines);
        }

        /// <summary>
        /// Names of the properties. Reference available properties via this type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The name of the Width property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Width = CreatePropertyName("Width");

            /// <summary>
            /// The name of the ShowMarkers property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName ShowMarkers = CreatePropertyName("ShowMarkers");

            /// <summary>
            /// The name of the MarkerSize property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName MarkerSize = CreatePropertyName("MarkerSize");

            /// <summary>
            /// The name of the BreakOnEmpty property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName BreakOnEmpty = CreatePropertyName("BreakOnEmpty");

            /// <summary>
            /// The name of the ShowMarkerLabels property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName ShowMarkerLabels = CreatePropertyName("ShowMarkerLabels");

            /// <summary>
            /// The name of the SteppedLines property.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName SteppedLines = CreatePropertyName("SteppedLines");
        }
    }
}
