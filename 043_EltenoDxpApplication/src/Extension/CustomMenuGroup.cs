using System;
using System.Drawing;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// This class can be used for creating your own new menu entries.
    /// The CustomMenuGroup's should then be passed as a parameter to the CustomCommand constructor.
    /// </summary>
    [ApiVersion("2.0")]
    public sealed class CustomMenuGroup
    {
        private readonly ToolGroup toolGroup;

        /// <summary>
        /// Creates a new instance of the CustomMenuGroup class. CustomMenuGroups needs to be passed as a
        /// parameter to the CustomCommand constructor, where one or more CustomMenuGroups can be added to
        /// each command. The survival time of the CustomMenuGroup's does not need to be the same as for the
        /// CustomCommand's, so there is no problem reusing CustomMenuGroup's for additional CustomCommand's.
        /// For each new menu that you create you need to create a new CustomMenuGroup instance.
        /// </summary>
        /// <param name="menuText">The menu text.</param>
        [ApiVersion("2.0")]
        public CustomMenuGroup(string menuText)
        {
            // A null or empty menu text is rejected before any group is built.
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(menuText), menuText);
            // A new Guid gives each instance its own group, so two groups with the same text
            // remain separate menus. The priority is taken at construction time.
            this.toolGroup = new ToolGroup(Guid.NewGuid().ToString(), menuText, Tool.GetNextPriority());
        }

        /// <summary>
        /// Creates a new instance of the CustomMenuGroup class. CustomMenuGroups needs to be passed as a
        /// parameter to the CustomCommand constructor, where one or more CustomMenuGroups can be added to
        /// each command. The survival time of the CustomMenuGroup's does not need to be the same as for the
        /// CustomCommand's, so there is no problem reusing CustomMenuGroup's for additional CustomCommand's.
        /// For each new menu that you create you need to create a new CustomMenuGroup instance.
        /// </summary>
        /// <param name="menuText">The menu text.</param>
        /// <param name="image">The 16x16 image used for this menu.</param>
        [ApiVersion("3.2.0")]
        [Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
        public CustomMenuGroup(string menuText, Image image)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(menuText), menuText);
            Robustness.ValidateArgumentNotNull(nameof(image), image);
            // The converted image is registered for disposal at shutdown, so the group keeps it
            // for the rest of the session.
            this.toolGroup = new ToolGroup(Guid.NewGuid().ToString(), menuText, image.ConvertToSfImage(false).DisposeOnShutdown(), Tool.GetNextPriority());
        }

        /// <summary>
        /// Creates a new instance of the CustomMenuGroup class. CustomMenuGroups needs to be passed as a
        /// parameter to the CustomCommand constructor, where one or more CustomMenuGroups can be added to
        /// each command. The survival time of the CustomMenuGroup's does not need to be the same as for the
        /// CustomCommand's, so there is no problem reusing CustomMenuGroup's for additional CustomCommand's.
        /// For each new menu that you create you need to create a new CustomMenuGroup instance.
        /// </summary>
        /// <param name="menuText">The menu text.</param>
        /// <param name="icon">An icon that will be used for the command and export tool menu. Recommended size is 16x16 <see cref="ExtensionIcon"/>.</param>
        [ApiVersion("12.5.0")]
        public CustomMenuGroup(string menuText, ExtensionIcon icon)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(menuText), menuText);
            Robustness.ValidateArgumentNotNull(nameof(icon), icon);
            // The icon's lifetime is handed to application shutdown. Callers must not dispose it
            // while the menu still uses it.
            icon.DisposeOnShutdown();
            this.toolGroup = new ToolGroup(Guid.NewGuid().ToString(), menuText, icon?.Image, Tool.GetNextPriority());
        }

        /// <summary>
        /// Only the application assembly reads the underlying group.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ToolGroup ToolGroup { get { return this.toolGroup; } }
    }
}
