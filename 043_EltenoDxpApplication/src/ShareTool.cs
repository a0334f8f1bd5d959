using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A tool that gets included under the menu category "Share".
	/// </summary>
	/// <typeparam name="TContext">
	/// The type of the context of this tool. In other words, the type of the parameter to <see cref="ExecuteCore(TContext)"/>,
	/// <see cref="IsVisibleCore(TContext)"/> and <see cref="IsEnabledCore(TContext)"/>.
	/// </typeparam>
	[ApiVersion("4.0.0")]
	public abstract class ShareTool<TContext> : Tool<TContext>, IShareTool where TContext : class
	{
		private readonly ExtensionIcon menuIcon;
		private readonly string menuText;
		private readonly string menuToolTipText;

		/// <summary>
		/// Executes this tool. Note that this method will not be called if <see cref="Tool{TContext}.IsEnabledCore(TContext)"/> has returned false.
		/// </summary>
		/// <param name="context">The context of this tool.</param>
		/// <param name="executionContext">This parameter is reserved for future use.</param>
		/// <returns>The shared items.</returns>
		/// <remarks>
		/// Derived types must override this method instead of <see cref="Tool{TContext}.ExecuteCore(TContext)"/>.
		/// </remarks>
		[ApiVersion("4.0.0")]
		protected abstract IEnumerable<object> ExecuteCore(TContext context, ShareToolExecutionContext executionContext);

		internal ShareTool(string menuText, ExtensionIcon icon, ILicensedFeature requiredLicense)
			: base(requiredLicense, MenuCategory.Share)
		{
			this.menuText = menuText;
			// With no separate tooltip, the menu text doubles as the tooltip.
			menuToolTipText = menuText;
			menuIcon = icon;
		}

		internal ShareTool(string menuText, string menuToolTipText, ExtensionIcon icon, ILicensedFeature requiredLicense)
			: base(requiredLicense, MenuCategory.Share)
		{
			this.menuText = menuText;
			this.menuToolTipText = menuToolTipText;
			menuIcon = icon;
		}

		/// <summary>
		/// A null icon gives a menu item without an image.
		/// </summary>
		internal override SfImage MenuImage => menuIcon?.Image;

		internal override string MenuText => menuText;

		internal override string MenuTooltipText => menuToolTipText;

		string IShareTool.MenuText => MenuText;

		string IShareTool.ProgressDescription => ProgressDescription;

		string IShareTool.ProgressTitle => ProgressTitle;

		/// <summary>
		/// Executes this tool. Note that this method will not be called if <see cref="Tool{TContext}.IsEnabledCore(TContext)"/> has returned false.
		/// </summary>
		/// <param name="context">The context of this tool.</param>
		/// <exception cref="NotSupportedException">This method is not supported in this type.</exception>
		/// <remarks>
		/// Derived types must override <see cref="ShareTool{TContext}.ExecuteCore(TContext, ShareToolExecutionContext)"/> instead.
		/// </remarks>
		protected sealed override void ExecuteCore(TContext context)
		{
			// Share tools must return their shared items, so the void overload is sealed off and
			// always throws.
			throw ExceptionHelper.NotSupported(
				"Not supported. Use ExecuteCore(TContext, ShareExecutionContext) instead.");
		}

		IEnumerable<object> IShareTool.InternalExecute(object context, ShareToolExecutionContext executionContext)
		{
			// A context of another type becomes null here, which InternalIsEnabled then treats as
			// disabled.
			var typedContext = context as TContext;
			if (!InternalIsEnabled(typedContext))
			{
				// A disabled tool, or a context of the wrong type, yields an empty result instead
				// of calling ExecuteCore.
				return new List<object>();
			}
			return ExecuteCore(typedContext, executionContext);
		}

		bool IShareTool.IsEnabled(object context)
		{
			// A mistyped context arrives as null, so the result depends on how IsEnabledCore
			// handles null; the default returns false.
			return IsEnabled(context as TContext);
		}
	}

	/// <summary>
	/// The execution context of a ShareTool. It is reserved for future use.
	/// </summary>
	[ApiVersion("4.0.0")]
	public sealed class ShareToolExecutionContext
	{
		/// <summary>
		/// Only this assembly creates execution contexts; the class carries no state.
		/// </summary>
		internal ShareToolExecutionContext()
		{
		}
	}
}
