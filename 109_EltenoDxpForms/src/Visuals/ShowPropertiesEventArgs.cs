/*
 * Event data that carries the PropertyContext to show properties for; the node constructor wraps
 * the node in a new context whose second argument is null.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal sealed class ShowPropertiesEventArgs : EventArgs
	{
		private readonly PropertyContext context;

		/// <summary>
		/// Creates a new instance of <see cref="ShowPropertiesEventArgs" />.
		/// </summary>
		public ShowPropertiesEventArgs(DocumentNode target)
		{
			context = new PropertyContext(target, null);
		}

		public ShowPropertiesEventArgs(PropertyContext context)
		{
			this.context = context;
		}

		public PropertyContext Context
		{
			get { return context; }
		}
	}
}
