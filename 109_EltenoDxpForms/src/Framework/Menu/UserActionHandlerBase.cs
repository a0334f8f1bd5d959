using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Forms.Framework.Menu
{
	/// <summary>
	/// Base of a user action (a menu command): whether it can run now, and what it does. It is
	/// put into the menus as an author or a consumer <see cref="MenuItemHandler"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class UserActionHandlerBase
	{
		/// <summary>
		/// True when the action can run now.
		/// </summary>
		public bool IsEnabled => IsEnabledImpl;

		/// <summary>
		/// Whether the action can run now.
		/// </summary>
		protected abstract bool IsEnabledImpl { get; }

		/// <summary>
		/// Runs the action.
		/// </summary>
		public void HandleAction()
		{
			HandleActionImpl(this, EventArgs.Empty);
		}

		/// <summary>
		/// Runs the action for the menu item or button <paramref name="sender"/>.
		/// </summary>
		protected abstract void HandleActionImpl(object sender, EventArgs e);

		/// <summary>
		/// The action as a menu item that only authors see.
		/// </summary>
		public MenuItemHandler ToAuthorMenuItemHandler()
		{
			return MenuItemHandler.CreateAuthorHandler(HandleAction, () => IsEnabled);
		}

		/// <summary>
		/// The action as a menu item that every user sees.
		/// </summary>
		public MenuItemHandler ToConsumerMenuItemHandler()
		{
			return MenuItemHandler.CreateConsumerHandler(HandleAction, () => IsEnabled);
		}
	}
}
