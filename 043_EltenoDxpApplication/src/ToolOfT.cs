using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a tool. A tool is something that will be included in various menus and toolbars, typically displaying
	/// an icon and some text along with usage instructions, and be executed when selected.
	/// </summary>
	/// <typeparam name="TContext">The type of the context of this tool. In other words, the type of the parameter to <see cref="ExecuteCore(TContext)"/>,
	/// <see cref="IsVisibleCore(TContext)"/> and <see cref="IsEnabledCore(TContext)"/>.</typeparam>
	[ApiVersion("2.0")]
	public abstract class Tool<TContext> : Tool where TContext : class
	{
		/// <summary>
		/// One logger per closed generic type.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Tool<TContext>));

		internal Tool(ILicensedFeature requiredLicense) : base(typeof(TContext), requiredLicense, MenuCategory.Default)
		{
		}

		internal Tool(ILicensedFeature requiredLicense, MenuCategory category) : base(typeof(TContext), requiredLicense, category)
		{
		}

		internal override bool SupportsPrompting => GetSupportsPromptingCore();

		/// <summary>
		/// Executes this tool. Note that nothing is executed if <see cref="IsEnabledCore(TContext)"/> has returned false.
		/// </summary>
		/// <param name="context">The context of this tool.</param>
		/// <remarks>
		/// Derived types must override <see cref="ExecuteCore"/> if the value of <see cref="GetSupportsPromptingCore"/>
		/// is false. If the value of <see cref="GetSupportsPromptingCore"/> is true then the
		/// method <see cref="ExecuteAndPromptCore"/> must be overridden instead.
		/// </remarks>
		[ApiVersion("2.0")]
		public void Execute(TContext context)
		{
			// Execution is lazy, so the sequence must be enumerated to the end for the tool to
			// run.
			foreach (var interaction in InternalExecute(context))
			{
				// Iterates the execution to its end, since
				// the iteration itself has the side effects.
				continue;
			}
		}

		/// <summary>
		/// Executes this tool. Note that nothing is executed if <see cref="IsEnabledCore(TContext)"/> has returned false.
		/// </summary>
		/// <param name="context">The context of this tool.</param>
		/// <returns>An <see cref="IEnumerable{T}"/> which can be used for client interaction with the tool.</returns>
		/// <remarks>
		/// Derived types must override <see cref="ExecuteAndPromptCore"/> if the value of <see cref="GetSupportsPromptingCore"/>
		/// is true. If the value of <see cref="GetSupportsPromptingCore"/> is false then the
		/// method <see cref="ExecuteCore"/> must be overridden instead.
		/// </remarks>
		[ApiVersion("5.5.0")]
		public IEnumerable<object> ExecuteAndPrompt(TContext context)
		{
			// Returns a lazy sequence; nothing runs, not even the enablement check, until the
			// caller enumerates it.
			return InternalExecute(context);
		}

		/// <summary>
		/// Determines if this tool is currently enabled.
		/// </summary>
		/// <param name="context">The context of this tool.</param>
		/// <remarks>
		/// Override <see cref="IsEnabledCore(TContext)"/> to provide specialized enablement logic.
		/// </remarks>
		[ApiVersion("2.0")]
		public bool IsEnabled(TContext context)
		{
			return InternalIsEnabled(context);
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal sealed override IEnumerable<object> InternalExecute(object context)
		{
			// Enablement is checked on the first enumeration step rather than at call time.
			if (!InternalIsEnabled(context))
			{
				yield break;
			}

			if (SupportsPrompting)
			{
				foreach (object interaction in ExecuteAndPromptCore((TContext) context))
				{
					yield return interaction;
				}
			}
			else
			{
				// Without prompting, the tool runs during the first MoveNext and yields nothing.
				ExecuteCore((TContext) context);
			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal sealed override bool InternalIsEnabled(object context)
		{
			// A null or wrongly typed context disables the tool without calling IsEnabledCore, so
			// that override never sees null from this path.
			if (!(context is TContext typedContext))
			{
				return false;
			}
			try
			{
				// A failing enablement check is logged and treated as disabled so one faulty tool
				// cannot break menu building.
				return IsEnabledCore(typedContext);
			}
			catch (Exception ex)
			{
				Logger.Error(Internal.StringExtensions.Printf("IsEnabledCore failed in {0}", GetType().FullName), ex);
				return false;
			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal sealed override bool InternalIsVisible(object context)
		{
			try
			{
				// Unlike enablement, a mistyped context reaches IsVisibleCore as null.
				return IsVisibleCore(context as TContext);
			}
			catch (Exception ex)
			{
				Logger.Error(Internal.StringExtensions.Printf("IsVisibleCore failed in {0}", GetType().FullName), ex);
				// A failing visibility check falls back to visible, so the tool stays reachable.
				return true;
			}
		}

		/// <summary>
		/// Executes the core functionality of this tool. This method is called from the <see cref="ExecuteAndPrompt"/> method
		/// when <see cref="GetSupportsPromptingCore"/> method returns true. The caller is responsible
		/// for iterating over the values returned by this method until all iterations are used.
		/// </summary>
		/// <param name="context">
		/// The context of this tool. The context is determined by the [TContext] specified in the Tool class.
		/// This parameter will not be null.
		/// </param>
		/// <returns>An <see cref="IEnumerable{T}"/> which can be iterated or otherwise client interaction with the tool can occur.</returns>
		[ApiVersion("5.5.0")]
		protected virtual IEnumerable<object> ExecuteAndPromptCore(TContext context)
		{
			yield break;
		}

		/// <summary>
		/// Executes the core functionality of this tool.
		/// </summary>
		/// <param name="context">
		/// The context of this tool. The context is determined by the [TContext] specified in the Tool class.
		/// This parameter will not be null.
		/// </param>
		/// <remarks>
		/// Please place your tool execution logic by overloading this method if the Tool does
		/// not handle prompting (<see cref="GetSupportsPromptingCore"/> returns false).
		/// </remarks>
		[ApiVersion("2.0")]
		protected virtual void ExecuteCore(TContext context)
		{
		}

		/// <summary>
		/// Indicates whether this tool uses prompting.
		/// </summary>
		/// <returns>True if this tool uses prompting. The default implementation returns false.</returns>
		/// <remarks>
		/// The value of SupportsPrompting is used to determine:
		/// If true, the derived Tool can support prompting and the method <see cref="ExecuteAndPromptCore"/> should be overridden.
		/// If false, the derived Tool does not support prompting and the method <see cref="ExecuteCore"/> should be overridden instead.
		/// </remarks>
		[ApiVersion("5.5.0")]
		protected virtual bool GetSupportsPromptingCore()
		{
			return false;
		}

		/// <summary>
		/// Determines if this tool is currently enabled.
		/// </summary>
		/// <param name="context">The context of this tool.</param>
		/// <returns>True if this tool is currently enabled, false if not. The default implementation will return true if context is not null.</returns>
		/// <remarks>
		/// Override this method to provide specialized enablement logic.
		/// If the <see cref="IsEnabledCore(TContext)"/> method returns false, the Tool's menu entry will be disabled (shown in gray).
		/// </remarks>
		[ApiVersion("2.0")]
		protected virtual bool IsEnabledCore(TContext context)
		{
			// Reached only with a non-null context through InternalIsEnabled, so the default is
			// effectively always true there.
			return context != null;
		}

		/// <summary>
		/// Determines if this tool is currently visible.
		/// </summary>
		/// <param name="context">The context of this tool.</param>
		/// <returns>True if this tool is currently visible, false if not. The default implementation will return true always.</returns>
		/// <remarks>
		/// Override this method to provide specialized visibility logic.
		/// If the <see cref="IsVisibleCore(TContext)"/> method returns false, the Tool's menu entry will be hidden (not shown).
		/// </remarks>
		[ApiVersion("2.0")]
		protected virtual bool IsVisibleCore(TContext context)
		{
			return true;
		}
	}
}
