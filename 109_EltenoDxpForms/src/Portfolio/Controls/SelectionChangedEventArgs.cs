using System;
using System.Windows.Forms;


using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
	/// <summary>
	/// Event argument to use with Selection transactions.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	class SelectionChangedEventArgs : EventArgs 
	{	
		/// <summary>
		/// The constructor is private, so this shared instance is the only one that can exist.
		/// </summary>
		private static readonly SelectionChangedEventArgs empty = new SelectionChangedEventArgs();
		/// <summary>
		/// Just a basic event argument indicating that something has been selected.
		/// </summary>
		private SelectionChangedEventArgs()
		{

		}

		/// <summary>
		/// Empty EventArgs instance, shared for all uses
		/// </summary>
		public static new SelectionChangedEventArgs Empty
		{
			get { return empty; }
		}
	}
}
