namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    /// <summary>
    /// Geometry simplification settings.
    /// </summary>
    internal class GeometrySimplificationSettings
    {
        /// <summary>
        /// Provides simplification mode off.
        /// </summary>
        public static readonly GeometrySimplificationSettings Off = new GeometrySimplificationSettings(int.MaxValue);

        /// <summary>
        /// Initializes a new instance of the <see cref="GeometrySimplificationSettings"/> class.
        /// </summary>
        /// <param name="threshold">Threshold for number of data rows before simplification is enabled.</param>
        public GeometrySimplificationSettings(int threshold)
        {
            // Any value is accepted. int.MaxValue is the reserved value meaning off, so passing it
            // here gives the same state as Off.
            this.Threshold = threshold;
        }

        /// <summary>
        /// Gets the threshold for number of data rows before simplification is enabled.
        /// </summary>
        public int Threshold { get; }

        /// <summary>
        /// Gets a value indicating whether simplification is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Only the exact int.MaxValue sentinel disables simplification. A threshold of 0
                // or a negative number still counts as enabled.
                return (this.Threshold != int.MaxValue);
            }
        }
    }
}
