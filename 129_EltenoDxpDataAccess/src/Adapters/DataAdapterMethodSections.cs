using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Section names come from localized resources, so their text depends on the current culture
    /// and must not be compared against fixed strings.
    /// </summary>
    [DataAccessApi]
    public static class DataAdapterMethodSections
    {
        /// <summary>
        /// The "operators" section.
        /// </summary>
        public static string Operators
        {
            get { return Resources.Section_Operators; }
        }

        /// <summary>
        /// The "math functions" section.
        /// </summary>
        public static string MathFunctions
        {
            get { return Resources.Section_MathFunctions; }
        }

        /// <summary>
        /// The "statistical functions" section.
        /// </summary>
        public static string StatisticalFunctions
        {
            get { return Resources.Section_StatisticalFunctions; }
        }

        /// <summary>
        /// The "text functions" section.
        /// </summary>
        public static string TextFunctions
        {
            get { return Resources.Section_TextFunctions; }
        }

        /// <summary>
        /// The "date and time functions" section.
        /// </summary>
        public static string DateAndTimeFunctions
        {
            get { return Resources.Section_DateTimeFunctions; }
        }

        /// <summary>
        /// The "conversion functions" section.
        /// </summary>
        public static string ConversionFunctions
        {
            get { return Resources.Section_ConversionFunctions; }
        }

        /// <summary>
        /// The "logical functions" section.
        /// </summary>
        public static string LogicalFunctions
        {
            get { return Resources.Section_LogicalFunctions; }
        }

        /// <summary>
        /// The "binning functions" section.
        /// </summary>
        public static string BinningFunctions
        {
            get { return Resources.Section_BinningFunctions; }
        }

        /// <summary>
        /// The "property functions" section.
        /// </summary>
        public static string PropertyFunctions
        {
            get { return Resources.Section_PropertyFunctions; }
        }

        /// <summary>
        /// The "ranking functions" section.
        /// </summary>
        public static string RankingFunctions
        {
            get { return Resources.Section_RankingFunctions; }
        }

        /// <summary>
        /// The "spatial functions" section.
        /// </summary>
        public static string SpatialFunctions
        {
            get { return Resources.Section_SpatialFunctions; }
        }
    }
}
