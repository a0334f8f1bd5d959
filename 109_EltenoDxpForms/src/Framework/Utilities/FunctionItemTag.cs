using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Forms.Framework.Utilities
{
	/// <summary>
	/// Tag for a tree view item representing a function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FunctionItemTag
	{
		/// <summary>
		/// Plain data holder for a tree view function item, with no validation of the name.
		/// </summary>
		private String name;
		private Boolean action;

		/// <summary>
		/// Gets or sets the name of the function.
		/// </summary>
		public String Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets wheter the function is an action function.
		/// </summary>
		public Boolean Action
		{
			get { return action; }
			set { action = value; }
		}

		/// <summary>
		/// Creates an instance of FunctionItemTag.
		/// </summary>
		/// <param name="name">The name of the function.</param>
		/// <param name="action">Whether the function is an action function or not.</param>
		public FunctionItemTag(String name, Boolean action)
		{
			// Both values are set through the properties, so any logic added to the setters also
			// runs at construction.
			Name = name;
			Action = action;
		}
	}
}
