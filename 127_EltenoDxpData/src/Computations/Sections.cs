using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	/// <summary>
	/// This class lists section names available in the data engine.
	/// Sections are used to categorize methods.
	/// </summary>
	[ApiVersion("2.0")]
	public static class Sections
    {
        /// <summary>
        /// The name of the 'Operators' section.
        /// </summary>
		[ApiVersion("2.0")]
		public static string Operators { [ApiVersion("2.0")] get { return Resources.Section_Operators; } }
        /// <summary>
        /// The name of the 'Math Functions' section.
        /// </summary>
		[ApiVersion("2.0")]
		public static string MathFunctions { [ApiVersion("2.0")] get { return Resources.Section_MathFunctions; } }
        /// <summary>
        /// The name of the 'Statistical Functions' section.
        /// </summary>
        [ApiVersion("2.0")]
        public static string StatisticalFunctions { [ApiVersion("2.0")] get { return Resources.Section_StatisticalFunctions; } }
        /// <summary>
        /// The name of the 'Text Functions' section.
        /// </summary>
		[ApiVersion("2.0")]
		public static string TextFunctions { [ApiVersion("2.0")] get { return Resources.Section_TextFunctions; } }
        /// <summary>
        /// The name of the Date and Time Functions' section.
        /// </summary>
		[ApiVersion("2.0")]
		public static string DateAndTimeFunctions { [ApiVersion("2.0")] get { return Resources.Section_DateTimeFunctions; } }
        /// <summary>
        /// The name of the 'Conversion Functions' section.
        /// </summary>
		[ApiVersion("2.0")]
		public static string ConversionFunctions { [ApiVersion("2.0")] get { return Resources.Section_ConversionFunctions; } }
        /// <summary>
        /// The name of the 'Logical Functions' section.
        /// </summary>
		[ApiVersion("2.0")]
		public static string LogicalFunctions { [ApiVersion("2.0")] get { return Resources.Section_LogicalFunctions; } }
        /// <summary>
        /// The name of the 'Binning Functions' section.
        /// </summary>
        [ApiVersion("2.0")]
        public static string BinningFunctions { [ApiVersion("2.0")] get { return Resources.Section_BinningFunctions; } }
        /// <summary>
        /// The name of the 'Property Functions' section.
        /// </summary>
        [ApiVersion("2.0")]
        public static string PropertyFunctions { [ApiVersion("2.0")] get { return Resources.Section_PropertyFunctions; } }
        /// <summary>
        /// The name of the 'Ranking Functions' section.
        /// </summary>
        [ApiVersion("2.0")]
        public static string RankingFunctions { [ApiVersion("2.0")] get { return Resources.Section_RankingFunctions; } }
        /// <summary>
        /// The name of the 'Spatial Functions' section.
        /// </summary>
        public static string SpatialFunctions { [ApiVersion("3.0.0")] get { return Resources.Section_SpatialFunctions; } }
        /// <summary>
		/// The name of the 'OVER Functions' section.
		/// </summary>
		/// <remarks>
		/// This section is expected to be unused however we do not rule out
		///  that it could be used and therefore left it in for now.
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal static string OVERFunctions { get { return Resources.Section_OVERFunctions; } }
        /// <summary>
		/// The name of the 'Keywords' section.
		/// </summary>
		/// <remarks>
		/// This section is expected to be unused however we do not rule out
		///  that it could be used and therefore left it in for now.
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal static string Keywords { get { return Resources.Section_Keywords; } }

    }
}
