/*
 * Defines the fixed set of view modes an action control can use. The set is three singleton
 * instances held in static fields, each with a persisted name and a localized display name.
 * Because the constructor is private, callers compare modes by reference, and a stored name is
 * matched to its instance through GetViewModes.
 */
using System.Collections.Generic;
using sresx = Elteno.Dxp.Application.Properties.Resources;

#pragma warning disable CS1591

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    internal sealed class ActionControlViewMode
    {
        public static readonly ActionControlViewMode Button = Create("Button", sresx.ActionControlViewModeButton);

        public static readonly ActionControlViewMode Image = Create("Image", sresx.ActionControlViewModeImage);

        public static readonly ActionControlViewMode Link = Create("Link", sresx.ActionControlViewModeLink);

        private readonly string displayName;
        private readonly string name;

        private ActionControlViewMode(string name, string displayName)
        {
            this.name = name;
            this.displayName = displayName;
        }

        public string DisplayName
        {
            get { return this.displayName; }
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Yields Button, Link and Image in that order. ActionControl scans this sequence to turn a
        /// stored name back into an instance.
        /// </summary>
        public static IEnumerable<ActionControlViewMode> GetViewModes()
        {
            yield return Button;
            yield return Link;
            yield return Image;
        }

        private static ActionControlViewMode Create(string name, string displayName)
        {
            return new ActionControlViewMode(name, displayName);
        }
    }
}
