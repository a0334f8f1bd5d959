using System;
using System.Linq;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Internal use only.  Turns off the obsolete warning for the decorated code, essentially marking it as visible to other Elteno projects.
	/// </summary>
	[AttributeUsage(AttributeTargets.All), Serializable]
	[EltenoInternal]
	public sealed class FriendVisibleAttribute : Attribute
	{
		/// <summary>
		/// Fixed at construction; the attribute exposes no way to change it afterwards.
		/// </summary>
		readonly bool visible;
		
		/// <summary>
		/// Internal use only.  Constructs an attribute turning off the obsolete warning if <paramref name="visible"/> is <c>true</c>.  Should be used everywhere
		/// obsolete items are used by the Reflection Library classes, and a while later the obsolete usages should be reworked and this attribute removed.
		/// </summary>
		/// <param name="visible"></param>
		public FriendVisibleAttribute(bool visible)
		{
			// A value of false keeps the attribute on the member but means it should have no
			// effect.
			this.visible = visible;
		}

		/// <summary>
		/// Internal use only.  Returns whether the attribute should have its effect.
		/// </summary>
		/// <returns></returns>
		public bool Visible
		{
			get
			{
				return visible;
			}
		}
	}
}
