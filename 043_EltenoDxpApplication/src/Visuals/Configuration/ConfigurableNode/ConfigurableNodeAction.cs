/*
 * A context menu command for a configurable node. It carries a menu identifier, a title and a
 * callback that takes a Context. Context bundles a string argument with callbacks for changing the
 * active visual or the active configurable node.
 */
using System;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class ConfigurableNodeAction : ConfigurableNodeMenuItem
    {
        private readonly Action<Context> action;

        /// <summary>
        /// Private, so instances come only from the Delete, Duplicate, Maximize and Rename
        /// factories. Each of these passes a null icon and toggled set to false.
        /// </summary>
        private ConfigurableNodeAction(MenuIdentifier id, string name, IconIdentifier icon, bool toggled, Action<Context> action) : base(id, toggled, name, icon)
        {
            this.action = action;
        }

        internal void Invoke(Context argument) => this.action(argument);

        /// <summary>
        /// Delete wraps a parameterless action, so the context, including its argument, is ignored.
        /// </summary>
        internal static ConfigurableNodeAction Delete(Action action, string title) =>
            new ConfigurableNodeAction(MenuIdentifier.Delete, title, null, false, _ => action());

        internal static ConfigurableNodeAction Duplicate(Action<Context> action, string title) =>
            new ConfigurableNodeAction(MenuIdentifier.Duplicate, title, null, false, action);

        internal static ConfigurableNodeAction Maximize(Action<Context> action, string title) =>
            new ConfigurableNodeAction(MenuIdentifier.Maximize, title, null, false, action);

        /// <summary>
        /// Rename passes context.Argument to the action as the new name. For example, invoking it
        /// with a Context whose argument is "Sales" calls action("Sales").
        /// </summary>
        internal static ConfigurableNodeAction Rename(Action<string> action, string title) =>
            new ConfigurableNodeAction(MenuIdentifier.Rename, title, null, false, context => action(context.Argument));

        /// <summary>
        /// Given to Invoke, so an action can read its argument or change the active visual or node
        /// without holding those callbacks itself.
        /// </summary>
        internal class Context
        {
            public Context(string argument, Action<Visual> setActiveVisualAction, Action<Guid, Guid> setActiveConfigurableNode)
            {
                this.setActiveVisualAction = setActiveVisualAction;
                this.setActiveConfigurableNode = setActiveConfigurableNode;
                Argument = argument;
            }

            /// <summary>
            /// Retrieves the argument provided along with the <see cref="ConfigurableNodeAction"/>.
            /// </summary>
            public string Argument { get; }

            private readonly Action<Guid, Guid> setActiveConfigurableNode;
            private readonly Action<Visual> setActiveVisualAction;

            /// <summary>
            /// Forwards nodeId and parentId, in that order, to the callback given to the
            /// constructor.
            /// </summary>
            public void SetActiveConfigurableNode(Guid nodeId, Guid parentId) => setActiveConfigurableNode(nodeId, parentId);

            public void SetActiveVisual(Visual visual) => setActiveVisualAction(visual);
        }
    }
}
