/*
 * Wraps a region identifier string. GetAllRegions returns one new instance for each of the three
 * known identifiers. ToString maps an identifier to a readable label, and any other value is shown
 * as "Unknown region". Value is set once in the constructor and is read-only.
 */
namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// Represents the regions for Live Apps
    /// </summary>
    internal class LiveAppsRegion
    {
        #region Constants

        /// <summary>
        /// ToString compares Value against these identifiers exactly and case-sensitively.
        /// </summary>
        private const string OregonIdentifier = "liveapps";
        private const string IrelandIdentifier = "eu";
        private const string SydneyIdentifier = "au";

        #endregion

        #region Constructor

        /// <summary>
        /// Any string is accepted, including null or an unknown identifier; such values only show
        /// up through ToString's fallback label.
        /// </summary>
        public LiveAppsRegion(string value)
        {
            Value = value;
        }

        #endregion

        #region Properties

        public string Value { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Helper method to get all possible values
        /// </summary>
        public static LiveAppsRegion[] GetAllRegions()
        {
            // A new array of new instances is built on each call, in Oregon, Ireland, Sydney
            // order.
            return new[]
            {
                new LiveAppsRegion(OregonIdentifier),
                new LiveAppsRegion(IrelandIdentifier),
                new LiveAppsRegion(SydneyIdentifier)
            };
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            switch (Value)
            {
                case OregonIdentifier:
                    return "Oregon (us-west-2)";
                case IrelandIdentifier:
                    return "Ireland (eu-west-1)";
                case SydneyIdentifier:
                    return "Sydney (ap-southeast-2)";
                default:
                    return "Unknown region";
            }
        }

        #endregion
    }
}
