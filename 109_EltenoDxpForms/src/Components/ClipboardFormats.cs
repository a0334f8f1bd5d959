using Elteno.Dxp.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Class containing all clipboard formats used by the Elteno Analytics Platform.
	/// </summary>
	[DoNotUseOutsideAssembly]
	static class ClipboardFormats
	{
		///<summary>
		///Visual clipboard format.
		///</summary>
		public const string Visual = "Elteno.Visual";

		///<summary>
		///Page clipboard format.
		///</summary>
		public const string Page = "Elteno.Page";

        ///<summary>
        ///Expressions clipboard format.
        ///</summary>
        public const string Expressions = "Elteno.Expressions.Json";

		/// <summary>
		/// Visual link clipboard format
		/// </summary>
		public const string VisualUrl = "Elteno.VisualUrl";

		/// <summary>
		/// Page link clipboard format
		/// </summary>
		public const string PageUrl = "Elteno.PageUrl"; 

	}
}
