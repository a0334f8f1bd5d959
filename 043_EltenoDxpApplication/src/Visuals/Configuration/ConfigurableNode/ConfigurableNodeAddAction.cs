/*
 * An entry in a node's add menu that runs a callback with a ConfigurableNodeAction.Context. It can
 * hold nested add actions as children, which are stored in the base class as plain add items.
 */
using System;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal class ConfigurableNodeAddAction : ConfigurableNodeAddItem
    {
        private readonly Action<ConfigurableNodeAction.Context> action;

        /// <summary>
        /// Null children stay null in the base, rather than becoming an empty array.
        /// </summary>
        public ConfigurableNodeAddAction(string id, string name, IconIdentifier icon, Action<ConfigurableNodeAction.Context> action,
            ConfigurableNodeAddAction[] children = null) : base(id, name, icon, (children != null) ? children.Cast<ConfigurableNodeAddItem>().ToArray() : null)
        {
            this.action = action;
        }

        /// <summary>
        /// Casts the stored children back to ConfigurableNodeAddAction and returns an empty array
        /// when there are none.
        /// </summary>
        public ConfigurableNodeAddAction[] ChildrenOrEmpty => Children?.Cast<ConfigurableNodeAddAction>().ToArray() ?? Array.Empty<ConfigurableNodeAddAction>();

        public void Invoke(ConfigurableNodeAction.Context argument) => action(argument);
    }
}
