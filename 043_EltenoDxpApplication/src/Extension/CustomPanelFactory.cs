using System;
using System.Drawing;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A factory that can be used for generic custom panel implementations.
    /// </summary>
    /// <typeparam name="T">The type of the custom panel this factory can create.</typeparam>
    [ApiExtendable]
    [ApiVersion("2.0")]
    public abstract class CustomPanelFactory<T> where T : CustomPanel
    {
        /// <summary>
        /// All work is delegated to this internal factory. This class only adapts the public
        /// constructors to it.
        /// </summary>
        private readonly PanelFactory internalFactory;

        /// <summary>
        /// Creates a new factory that can be used for generic custom panel implementations.
        /// </summary>
        /// <param name="typeId">An unique type identifier for this panel.</param>
        /// <param name="image">The icon representing this panel.</param>
        /// <param name="preferredDockingPlacement">The preferred docking placement.</param>
        /// <param name="preferredPanelState">The preferred panel state.</param>
        /// <param name="requiredLicense">The function required to create a panel. If this is null any license is enough.</param>
        [ApiVersion("4.0.0")]
        [Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
        protected CustomPanelFactory(CustomTypeIdentifier typeId, Image image, DockingPlacement preferredDockingPlacement,
            PanelState preferredPanelState, LicensedFunction requiredLicense)
            : this(typeId, ExtensionIcon.FromSystemDrawingImage(image), preferredDockingPlacement, preferredPanelState, requiredLicense)
        {
        }
        /// <summary>
        /// Creates a new factory that can be used for generic custom panel implementations.
        /// </summary>
        /// <param name="typeId">An unique type identifier for this panel.</param>
        /// <param name="image">The icon representing this panel.</param>
        /// <param name="preferredDockingPlacement">The preferred docking placement.</param>
        /// <param name="preferredPanelState">The preferred panel state.</param>
        [ApiVersion("4.0.0")]
        [Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
        protected CustomPanelFactory(CustomTypeIdentifier typeId, Image image, DockingPlacement preferredDockingPlacement,
            PanelState preferredPanelState)
            : this(typeId, image, preferredDockingPlacement, preferredPanelState, null)
        {
        }

        /// <summary>
        /// Creates a new factory that can be used for generic custom panel implementations.
        /// </summary>
        /// <param name="typeId">An unique type identifier for this panel.</param>
        /// <param name="icon">The icon representing this panel.</param>
        /// <param name="preferredDockingPlacement">The preferred docking placement.</param>
        /// <param name="preferredPanelState">The preferred panel state.</param>
        /// <param name="requiredLicense">The function required to create a panel. If this is null any license is enough.</param>
        [ApiVersion("12.5.0")]
        protected CustomPanelFactory(CustomTypeIdentifier typeId, ExtensionIcon icon, DockingPlacement preferredDockingPlacement,
            PanelState preferredPanelState, LicensedFunction requiredLicense)
        {
            // Both name delegates read typeId.DisplayName each time they are called. CreateCore is
            // passed as a delegate, so the virtual method runs when a panel is created, not during
            // construction. AccessToExtensions is always required in addition to requiredLicense.
            this.internalFactory = new PanelFactory<T>(typeId, () => typeId.DisplayName, () => typeId.DisplayName, icon, preferredDockingPlacement, preferredPanelState, requiredLicense, CustomLicense.Functions.AccessToExtensions, this.CreateCore);
        }

        /// <summary>
        /// Creates a new factory that can be used for generic custom panel implementations.
        /// </summary>
        /// <param name="typeId">An unique type identifier for this panel.</param>
        /// <param name="image">The icon representing this panel.</param>
        /// <param name="preferredPlacement">The preferred placement.</param>
        /// <param name="requiredLicense">The function required to create a panel. If this is null any license is enough.</param>
        [ApiVersion("2.0")]
        [Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
        protected CustomPanelFactory(CustomTypeIdentifier typeId, Image image, PanelPlacement preferredPlacement,
            LicensedFunction requiredLicense)
            : this(typeId, image, DockingPlacement.CreateBackwardCompatibility3_3_0DockingPlacement(preferredPlacement), PanelState.CreateBackwardCompatibility3_3_0PanelState(preferredPlacement), requiredLicense)
        {
        }

        /// <summary>
        /// Creates a new factory that can be used for generic custom panel implementations.
        /// </summary>
        /// <param name="typeId">An unique type identifier for this panel.</param>
        /// <param name="image">The icon representing this panel.</param>
        /// <param name="preferredPlacement">The preferred placement.</param>
        [ApiVersion("2.0")]
        [Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
        protected CustomPanelFactory(CustomTypeIdentifier typeId, Image image, PanelPlacement preferredPlacement)
            : this(typeId, image, preferredPlacement, null)
        {
        }

        /// <summary>
        /// Used by the application to register the panel type.
        /// </summary>
        internal PanelFactory InternalFactory => internalFactory;

        /// <summary>
        /// Should return a new instance of this panel.
        /// </summary>
        /// <returns>The new instance of this panel.</returns>
        /// <param name="context">The context in which the panel will be displayed.</param>
        [ApiVersion("2.0")]
        protected abstract T CreateCore(IServiceProvider context);
    }
}
