using System;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Tools;

namespace Elteno.Dxp.Web.Menus
{
	/// <summary>
	/// The menu item handler.
	/// </summary>
	internal sealed class MenuItemHandler
	{
		/// <summary>
		/// Shared by all handlers; only Execute writes to it.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(MenuItemHandler));

		private readonly Action action;
		private readonly Func<bool> enabled;
		private readonly Action<string> logUserActionCallback;
		private readonly Func<bool> visible;
		private readonly Func<bool> active;

		/// <summary>
		/// This stays null until UpdateLicenseStatus finds a predicate or a feature, and a null
		/// value counts as licensed.
		/// </summary>
		private bool? isLicensed;
		private Predicate<LicenseManager> isLicensedPredicate;

		/// <summary>
		/// Missing enabled and visible delegates default to true and a missing active delegate
		/// defaults to false, so the query methods never meet a null delegate.
		/// </summary>
		private MenuItemHandler(Action action, Func<bool> enabled, Func<bool> visible, bool requiresAuthor, Action<string> logUserActionCallback = null, Func<bool> active = null)
		{
			this.action = action;
			this.logUserActionCallback = logUserActionCallback;
			this.enabled = enabled ?? AlwaysTrue;
			this.visible = visible ?? AlwaysTrue;
			this.active = active ?? AlwaysFalse;
			RequiresAuthor = requiresAuthor;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is client handled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is client handled; otherwise, <c>false</c>.
		/// </value>
		public bool IsClientHandled { get; private set; }

		/// <summary>
		/// Gets or sets the override display name.
		/// </summary>
		/// <value>
		/// The override display name.
		/// </value>
		public Func<string> OverrideDisplayName { get; set; }

		/// <summary>
		/// Gets or sets the override tooltip.
		/// </summary>
		/// <value>
		/// The override tooltip.
		/// </value>
		public Func<string> OverrideTooltip { get; set; }

		/// <summary>
		/// Gets a value indicating whether [requires author].
		/// </summary>
		/// <value>
		///   <c>true</c> if [requires author]; otherwise, <c>false</c>.
		/// </value>
		public bool RequiresAuthor { get; }

		/// <summary>
		/// Creates the specified analysis application.
		/// </summary>
		/// <param name="analysisApplication">The analysis application.</param>
		/// <param name="panelFactory">The panel factory.</param>
		/// <param name="showPopover">The show popover.</param>
		/// <param name="applicationPredicates">The application predicates.</param>
		/// <param name="extraEnabledPredicate">The extra enabled predicate.</param>
		/// <returns></returns>
		public static MenuItemHandler Create(AnalysisApplication analysisApplication,
											 Elteno.Dxp.Application.Extension.PanelFactory panelFactory,
											 Action<TypeIdentifier> showPopover,
											 ApplicationPredicates applicationPredicates,
											 Func<bool> extraEnabledPredicate = null)
		{
			MenuItemHandler menuItemHandler;
			// The two branches differ only in whether the handler requires author mode; their
			// action, enabled and active delegates match and must be kept in step.
			if (panelFactory.IsOnlyAvailableInAuthorMode)
			{
				menuItemHandler = CreateAuthorHandler(
					() =>
					{
						var page = analysisApplication.Document?.ActivePageReference;
						if (page == null)
						{
							return;
						}

						var panels = page.Panels;
						// The panel lookup and the toggle run in one transaction, so the
						// visibility change is applied as a single document change.
						panels.Transactions.ExecuteTransaction(() =>
						{
							Panel panel;
							if (panels.TryGetPanel(panelFactory.TypeId, out panel))
							{
								// A popover panel is shown rather than toggled, and a docked one
								// flips its Visible flag. A panel in any other state is left
								// alone.
								if (panel.PanelState == PanelState.Popover)
								{
									showPopover(panelFactory.TypeId);
									return;
								}

								if (panel.PanelState == PanelState.Docked)
								{
									panel.Visible = !panel.Visible;
									return;
								}
							}
							else
							{
								// When the page has no panel of this type yet, the factory adds
								// it, and the new panel is shown at once if it turned out to be a
								// popover.
								panelFactory.ToggleVisible(panels);
								if (panels.TryGetPanel(panelFactory.TypeId, out panel) && panel.PanelState == PanelState.Popover)
								{
									showPopover(panelFactory.TypeId);
								}
							}
						});
					},
					() =>
					{
						// While the data canvas is visible the item is disabled, and this check
						// comes before the caller's extra predicate.
						if (applicationPredicates.IsDataCanvasVisible())
						{
							return false;
						}

						if (extraEnabledPredicate != null && !extraEnabledPredicate())
						{
							return false;
						}

						return analysisApplication.Document?.ActivePageReference != null;
					},
					null,
					() =>
					{
						var page = analysisApplication.Document?.ActivePageReference;
						if (page == null)
						{
							return false;
						}

						Panel panel;
						// The item shows as checked only for a visible, docked panel, so a popover
						// panel never shows as checked.
						return page.Panels.TryGetPanel(panelFactory.TypeId, out panel) && panel.Visible && panel.PanelState == PanelState.Docked;
					});
			}
			else
			{
				menuItemHandler = CreateConsumerHandler(
					() =>
					{
						var page = analysisApplication.Document?.ActivePageReference;
						if (page == null)
						{
							return;
						}

						var panels = page.Panels;
						panels.Transactions.ExecuteTransaction(() =>
						{
							Panel panel;
							if (panels.TryGetPanel(panelFactory.TypeId, out panel))
							{
								if (panel.PanelState == PanelState.Popover)
								{
									showPopover(panelFactory.TypeId);
									return;
								}

								if (panel.PanelState == PanelState.Docked)
								{
									panel.Visible = !panel.Visible;
									return;
								}
							}
							else
							{
								panelFactory.ToggleVisible(panels);
								if (panels.TryGetPanel(panelFactory.TypeId, out panel) && panel.PanelState == PanelState.Popover)
								{
									showPopover(panelFactory.TypeId);
								}
							}
						});
					},
					() =>
					{
						if (applicationPredicates.IsDataCanvasVisible())
						{
							return false;
						}

						if (extraEnabledPredicate != null && !extraEnabledPredicate())
						{
							return false;
						}

						return analysisApplication.Document?.ActivePageReference != null;
					},
					null,
					() =>
					{
						var page = analysisApplication.Document?.ActivePageReference;
						if (page == null)
						{
							return false;
						}

						Panel panel;
						return page.Panels.TryGetPanel(panelFactory.TypeId, out panel) && panel.Visible && panel.PanelState == PanelState.Docked;
					});
			}

			// This is set on both branches and takes priority over any licence feature passed
			// later to UpdateLicenseStatus.
			menuItemHandler.isLicensedPredicate = panelFactory.IsLicensed;
			return menuItemHandler;
		}

		/// <summary>
		/// Creates the author handler.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="enabled">The enabled.</param>
		/// <param name="isLicensedPredicate">The is licensed predicate.</param>
		/// <param name="isVisible">The is visible.</param>
		/// <param name="active">The active.</param>
		/// <returns></returns>
		public static MenuItemHandler CreateAuthorHandler(Action action, Func<bool> enabled = null, Predicate<LicenseManager> isLicensedPredicate = null, Func<bool> active = null, Func<bool> isVisible = null)
		{
			var result = new MenuItemHandler(action, enabled, isVisible, true, active: active);
			if (isLicensedPredicate != null)
			{
				result.isLicensedPredicate = isLicensedPredicate;
			}

			return result;
		}

		/// <summary>
		/// Creates the handler of a tool's menu item: the tool runs with the context the callback
		/// gives and is enabled when the tool is for that context. A failure other than a cancel
		/// is shown as an error notification titled with the tool's menu text.
		/// </summary>
		public static MenuItemHandler Create(Tool tool, GetToolContextCallback callback, IToolHandler toolHandler, NotificationService notificationService)
		{
			return CreateConsumerHandler(
				() =>
				{
					try
					{
						toolHandler.TryExecute(tool, callback());
					}
					catch (Exception exception) when (!(ExceptionHelper.Unwrap(exception) is CanceledException))
					{
						notificationService.AddErrorNotification(tool.MenuText, exception);
					}
				},
				() => tool.InternalIsEnabled(callback()));
		}

		/// <summary>
		/// Creates the client handled.
		/// </summary>
		/// <param name="enabled">The enabled.</param>
		/// <param name="isLicensedPredicate">The is licensed predicate.</param>
		/// <param name="hideIfDisabled">if set to <c>true</c> the item is hidden while it is disabled (when no <paramref name="isVisible"/> is given).</param>
		/// <param name="isVisible">The is visible.</param>
		/// <param name="requiresAuthor">if set to <c>true</c> [requires author].</param>
		/// <returns></returns>
		public static MenuItemHandler CreateClientHandled(Func<bool> enabled = null, Predicate<LicenseManager> isLicensedPredicate = null, bool hideIfDisabled = false, Func<bool> isVisible = null, bool requiresAuthor = true)
		{
			// The action throws because it must never run on the server; ProcessKeyDown sends
			// client-handled items to the browser instead of calling Execute.
			return new MenuItemHandler(() => { throw ExceptionHelper.InvalidOperation("Should be handled by the client"); }, enabled, isVisible ?? (hideIfDisabled ? enabled : null), requiresAuthor)
			{
				IsClientHandled = true,
				isLicensedPredicate = isLicensedPredicate,
			};
		}

		/// <summary>
		/// Creates the consumer handler.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="enabled">The enabled.</param>
		/// <param name="visible">The visible.</param>
		/// <param name="active">The active.</param>
		/// <returns></returns>
		public static MenuItemHandler CreateConsumerHandler(Action action, Func<bool> enabled = null, Func<bool> visible = null, Func<bool> active = null)
		{
			return new MenuItemHandler(action, enabled, visible, false, active: active);
		}

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public void Execute()
		{
			try
			{
				action();
			}
			catch (Exception exception)
			{
				// A cancellation, even when wrapped in another exception, is swallowed silently.
				// Every other exception is logged and rethrown with its stack unchanged.
				if (ExceptionHelper.Unwrap(exception) is CanceledException)
				{
					return;
				}

				Logger.Error("Unhandled exception in men item handler", exception);
				throw;
			}
		}

		/// <summary>
		/// Determines whether [is enabled].
		/// </summary>
		/// <returns></returns>
		public bool IsEnabled()
		{
			return enabled();
		}

		/// <summary>
		/// Determines whether this instance is licensed.
		/// </summary>
		/// <returns></returns>
		public bool IsLicensed()
		{
			return isLicensed ?? true;
		}

		/// <summary>
		/// Determines whether this instance is visible.
		/// </summary>
		/// <returns></returns>
		public bool IsVisible()
		{
			// The licence check comes first, so the visible delegate is not called for an
			// unlicensed item.
			return IsLicensed() && visible();
		}

		/// <summary>
		/// Determines whether this instance is active.
		/// </summary>
		/// <returns></returns>
		public bool IsActive()
		{
			return active();
		}

		/// <summary>
		/// Logs the user action.
		/// </summary>
		/// <param name="origin">The origin.</param>
		public void LogUserAction(string origin)
		{
			logUserActionCallback?.Invoke(origin);
		}

		/// <summary>
		/// Updates the license status.
		/// </summary>
		/// <param name="licenseManager">The license manager.</param>
		/// <param name="licensedFeature">The licensed feature.</param>
		public void UpdateLicenseStatus(LicenseManager licenseManager,ILicensedFeature licensedFeature)
		{
			// With neither a predicate nor a feature, any earlier licence result is kept
			// unchanged.
			Robustness.ValidateArgumentNotNull(nameof(licenseManager), licenseManager);
			if (isLicensedPredicate != null)
			{
				isLicensed = isLicensedPredicate(licenseManager);
			}
			else if (licensedFeature != null)
			{
				this.isLicensed = licenseManager.IsEnabled(licensedFeature);
			}
		}

		/// <summary>
		/// Withes the user action logging.
		/// </summary>
		/// <param name="logUserActionCallback">The log user action callback.</param>
		/// <returns></returns>
		public MenuItemHandler WithUserActionLogging(Action<string> logUserActionCallback)
		{
			// The result is a new handler: IsClientHandled, the display and tooltip overrides, the
			// licence predicate and the cached licence result are not carried over.
			return new MenuItemHandler(action, enabled, visible, RequiresAuthor, logUserActionCallback, active);
		}

		/// <summary>
		/// Alwayses the true.
		/// </summary>
		/// <returns></returns>
		private static bool AlwaysTrue()
		{
			return true;
		}

		/// <summary>
		/// Alwayses the false.
		/// </summary>
		/// <returns></returns>
		private static bool AlwaysFalse()
		{
			return false;
		}
	}
}
