/*
 * Describes one panel type that can be shown in the layout: its type identifier, title and menu
 * text callbacks, icon, preferred docking and state, and two licenses. The non-generic base holds
 * these values and drives a panel collection. It finds the existing panel of its type, or adds one
 * inside a transaction, to show, hide, toggle or pop it over. The generic subclass supplies
 * Create, which runs a factory method and then stamps the stored identifier and preferences onto
 * the new panel.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    using ImageDrawing = Drawing.SfImage;

    abstract class PanelFactory
    {
        readonly System.Type panelType;
        readonly TypeIdentifier typeId;
        readonly Func<string> titleCallback;
        readonly Func<string> menuTextCallback;
        readonly ExtensionIcon icon;
        readonly DockingPlacement preferredDockingPlacement;
        readonly PanelState preferredPanelState;
        readonly ILicensedFeature requiredLicense;
        readonly LicensedFunction extensionLicense;

        internal abstract Panel Create(IServiceProvider context);

        [DoNotUseOutsideAssembly]
        internal PanelFactory(System.Type panelType, TypeIdentifier typeId, Func<string> titleCallback, Func<string> menuTextCallback,
            ExtensionIcon icon, DockingPlacement preferredDockingPlacement, PanelState preferredPanelState,
            ILicensedFeature requiredLicense, LicensedFunction extensionLicense)
        {
            Robustness.ValidateArgumentNotNull("type", panelType);
            Robustness.ValidateArgumentNotNull("typeId", typeId);
            Robustness.ValidateArgumentNotNull("titleCallback", titleCallback);
            Robustness.ValidateArgumentNotNull("menuTextCallback", menuTextCallback);
            Robustness.ValidateArgumentNotNull("preferredDockingPlacement", preferredDockingPlacement);
            Robustness.ValidateArgumentNotNull("preferredPanelState", preferredPanelState);

            // This check is needed because the base accepts any System.Type; the generic subclass
            // always passes typeof(T), with T constrained to Panel.
            if (!typeof(Panel).IsAssignableFrom(panelType))
                throw new ArgumentException(Localization.Format("The type \"{0}\" must be derived from a Panel", panelType.FullName));

            this.panelType = panelType;
            this.typeId = typeId;
            this.titleCallback = titleCallback;
            this.menuTextCallback = menuTextCallback;
            // The icon is passed through Extensions.DisposeOnShutdown and its return value is
            // kept; this factory never disposes the icon itself.
            this.icon = Framework.Services.Extensions.DisposeOnShutdown(icon);
            this.preferredDockingPlacement = preferredDockingPlacement;
            this.preferredPanelState = preferredPanelState;
            // Either license left null becomes AlwaysEnabled, so IsLicensed then depends only on
            // the other one.
            this.requiredLicense = requiredLicense ?? License.Functions.AlwaysEnabled;
            this.extensionLicense = extensionLicense ?? License.Functions.AlwaysEnabled;
        }

        internal static string UserActionPrefix
        {
            get { return "Panel:"; }
        }

        internal ImageDrawing Image
        {
            get { return icon?.Image; }
        }

        internal PreferenceIds.InternalId InternalId
        {
            get { return PreferenceIds.InternalId.FromInternalString(TypeId.Name); }
        }

        /// <summary>
        /// Title and MenuText call their callbacks on each read, so the text is not cached and can
        /// differ between reads.
        /// </summary>
        internal string MenuText
        {
            get { return menuTextCallback.Invoke(); }
        }

        internal System.Type PanelType
        {
            get { return panelType; }
        }

        internal DockingPlacement PreferredDockingPlacement
        {
            get { return preferredDockingPlacement; }
        }

        internal PanelState PreferredPanelState
        {
            get { return preferredPanelState; }
        }

        internal string Title
        {
            get { return titleCallback.Invoke(); }
        }

        internal TypeIdentifier TypeId
        {
            get { return typeId; }
        }

        /// <summary>
        /// For example, a type identifier named "Example" gives the user action name
        /// "Panel:Example".
        /// </summary>
        internal string UserActionName
        {
            get { return UserActionPrefix + TypeId.Name; }
        }

        internal virtual bool IsOnlyAvailableInAuthorMode
        {
            get { return false; }
        }

        internal ILicensedFeature RequiredLicense
        {
            get { return requiredLicense; }
        }

        public virtual bool IsUserActionVisible(IServiceProvider serviceProvider)
        {
            return true;
        }

        public override string ToString()
        {
            return Title;
        }

        internal void ApplyVisible(PanelCollection panels, bool visible)
        {
            // Within one transaction, the panel is created only when it must become visible;
            // hiding a panel type that is not in the collection adds nothing and changes nothing.
            panels.Transactions.ExecuteTransaction(() =>
            {
                if (!panels.TryGetPanel(PanelType, out var panel) && visible)
                    panel = panels.AddNew(PanelType);

                // This null check covers the case where hiding found no panel.
                if (panel != null)
                    panel.Visible = visible;
            });
        }

        internal bool GetVisible(PanelCollection panels)
        {
            // A panel type that is not yet in the collection counts as not visible.
            return panels.TryGetPanel(PanelType, out var panel) && panel.Visible;
        }

        internal bool IsLicensed(LicenseManager licenceManager)
        {
            // Both the feature license and the extension license must be enabled.
            return licenceManager.IsEnabled(requiredLicense) && licenceManager.IsEnabled(extensionLicense);
        }

        internal void PopPanel(Point startingPosition, PanelCollection panels)
        {
            panels.Transactions.ExecuteInvisibleTransaction(() =>
            {
                // Unlike ApplyVisible, popping always adds the panel if it is missing and then
                // shows it as a popover.
                if (!panels.TryGetPanel(PanelType, out var panel))
                    panel = panels.AddNew(PanelType);

                if (panel == null)
                    return;

                // PoppedBounds is read, changed and written back so that only its location moves
                // to the starting position and its size is kept.
                var bounds = panel.PoppedBounds;
                bounds.Location = startingPosition;
                panel.PoppedBounds = bounds;
                panel.PanelState = PanelState.Popover;
                panel.Visible = true;
            });
        }

        internal bool ToggleVisible(PanelCollection panels)
        {
            // The visible state is read again after applying, so the result is what the collection
            // reports rather than the requested value.
            ApplyVisible(panels, !GetVisible(panels));
            return GetVisible(panels);
        }
    }

    class PanelFactory<T>
        : PanelFactory
        where T : Panel
    {
        readonly FactoryMethod<T> factoryMethod;

        internal PanelFactory(TypeIdentifier typeId, Func<string> titleCallback, Func<string> menuTextCallback,
            ExtensionIcon icon, DockingPlacement preferredDockingPlacement, PanelState preferredPanelState,
            ILicensedFeature requiredLicense, LicensedFunction extensionLicense, FactoryMethod<T> factoryMethod)
            : base(typeof(T), typeId, titleCallback, menuTextCallback, icon, preferredDockingPlacement, preferredPanelState,
                requiredLicense, extensionLicense)
        {
            Robustness.ValidateArgumentNotNull("factoryMethod", factoryMethod);

            this.factoryMethod = factoryMethod;
        }

        internal sealed override Panel Create(IServiceProvider context)
        {
            Robustness.ValidateArgumentNotNull("context", context);

            var result = factoryMethod.Invoke(context);
            // A null from the factory method becomes an InvalidOperationException that names the
            // type identifier.
            if (result == null)
                throw new InvalidOperationException(Localization.Format("The factory for '{0}' returned null instead of a new instance.", TypeId.Name));
            // These assignments overwrite whatever the factory method set, so each new panel
            // starts with this factory's identifier, preferred state and docking placement.
            result.TypeId = TypeId;
            result.PanelState = PreferredPanelState;
            result.DockingPlacement = PreferredDockingPlacement;
            return result;
        }
    }
}
