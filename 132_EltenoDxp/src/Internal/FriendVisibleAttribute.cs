using System;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Marker used to indicate that a class can be seen by libraries labelled friend.
	/// </summary>
	[Serializable]
	[AttributeUsage(System.AttributeTargets.All)]
	internal sealed class FriendVisibleAttribute : Attribute
	{
		/// <summary>
		/// Readonly and set only in the constructor, so the flag is fixed once the attribute is
		/// applied and cannot change when read back through reflection.
		/// </summary>
		private readonly bool visible;

		/// <summary>
		/// Initializes a new instance of the <see cref="FriendVisibleAttribute"/> class.
		/// </summary>
		/// <param name="visible">Indication if the element is to be visible.</param>
		public FriendVisibleAttribute(bool visible)
		{
			// No default value exists; every use must state true or false explicitly.
			this.visible = visible;
		}

		/// <summary>
		/// Gets a value indicating if the element should be visible.
		/// </summary>
		public bool Visible
		{
			get { return this.visible; }
		}
	}
}
