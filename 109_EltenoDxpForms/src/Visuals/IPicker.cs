using System;
using System.Drawing;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A picker that lets the user choose a value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPicker
	{
		/// <summary>
		/// Call Initialize before Show; ItemChanged is raised when Value changes.
		/// </summary>
		void Initialize();

		void Show(Point screenLocation);

		object Value { get; set; }

		event EventHandler ItemChanged;
	}
}
