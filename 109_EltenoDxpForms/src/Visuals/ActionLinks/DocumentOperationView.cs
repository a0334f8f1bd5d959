/*
 * Display side of a document operation: subclasses supply a name and an icon, and may offer a
 * prompt control, which is absent by default.
 */
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Internal;
using System.Drawing;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// Definition file for DocumentOperationView. 
	/// </summary>
	/// <seealso cref="DocumentOperationView"/>
	internal abstract class DocumentOperationView
	{
		public abstract string DisplayName { get; }
		public abstract System.Drawing.Image Image { get; }

		public virtual bool HasPromptControl
		{
			get { return false; }
		}

		public virtual PromptControl PromptControl
		{
			get { return null; }
		}
	}
}
