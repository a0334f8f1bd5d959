using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Encapsulates the check used for error bar vs bar chart that is dependent on if there is an error axis and if a different
    /// color should be used for error bars.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal struct ErrorBarConfiguration
    {
        /// <summary>
        /// Both flags are false in the default struct value, which is what None returns.
        /// </summary>
        readonly bool useErrorBar;
        readonly bool useMarkerColor;

        /// <summary>
        /// If true, we should use an error bar configuration from this class.
        /// </summary>
        public bool UseErrorBar
        {
            get { return useErrorBar; }
        }

        /// <summary>
        /// If true, we should use the color from the marker for the error bar. Otherwise, we should use the
        /// color from the <see cref="MarkerTemplate.ErrorBarColor"/> property from the <see cref="BarChartTemplate"/>.
        /// </summary>
        public bool UseMarkerColor
        {
            get { return useMarkerColor; }
        }

        /// <summary>
        /// Every non-default instance comes from this constructor and always has useErrorBar set to
        /// true, so UseMarkerColor only matters in that case.
        /// </summary>
        private ErrorBarConfiguration(bool useMarkerColor)
        {
            useErrorBar = true;
            this.useMarkerColor = useMarkerColor;
        }

        /// <summary>
        /// No error bar.
        /// </summary>
        public static ErrorBarConfiguration None
        {
            get { return new ErrorBarConfiguration(); }
        }

        /// <summary>
        /// Use the color from the markers for the error bar.
        /// </summary>
        public static ErrorBarConfiguration CreateWithMarkerColor
        {
            get { return new ErrorBarConfiguration(true); }
        }

        /// <summary>
        /// Use the color from the <see cref="MarkerTemplate.ErrorBarColor"/> property from the
        /// <see cref="BarChartTemplate"/> for the error bar color.
        /// </summary>
        public static ErrorBarConfiguration CreateWithFixedColor
        {
            get { return new ErrorBarConfiguration(false); }
        }
    }
}
