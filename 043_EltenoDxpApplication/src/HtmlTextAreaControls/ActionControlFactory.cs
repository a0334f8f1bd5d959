using Elteno.Dxp.Application.HtmlTextAreaControls;

#pragma warning disable CS1591

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    /// <summary>
    /// This class is used as a factory for creating <see cref="ActionControl"/> instances.
    /// </summary>
    internal class ActionControlFactory : HtmlTextAreaControlFactory<ActionControl>
    {
        public ActionControlFactory()
            : base(typeof(ActionControl), HtmlTextAreaControlTypeIdentifiers.Action)
        {
        }

        /// <summary>
        /// The label is set here, but the view mode starts empty, so ViewMode returns null until it
        /// is set.
        /// </summary>
        public override ActionControl CreateControlCore(string label)
        {
            return new ActionControl { Label = label };
        }
    }
}
