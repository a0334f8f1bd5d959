/*
 * Base for a configurable node that wraps a document node nested inside a parent visualization.
 * Subclasses supply two property lists, one from the parent and one from the nested node, plus an
 * exclusion list for each. GetConfigurableProperties merges the two lists. Context menu items come
 * from the subclass's core method.
 */
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal abstract class ConfigurableNestedNode<TNested, TParent> : IConfigurableNode
        where TNested : DocumentNode
        where TParent : Visualization
    {
        public abstract ConfigurableNodeMetadata Metadata { get; }
        protected abstract PropertyInvariantName[] ExcludedProperties { get; }
        protected abstract PropertyInvariantName[] ExcludedParentProperties { get; }

        private protected ConfigurableNestedNode(TNested nested, TParent parent)
        {
            Nested = nested;
            Parent = parent;
        }

        protected TNested Nested { get; }

        protected TParent Parent { get; }

        /// <summary>
        /// Returns null rather than an empty sequence, so callers must check for null before
        /// enumerating.
        /// </summary>
        public IEnumerable<ConfigurableNodeAddAction> GetAddMenuItems() => null;

        /// <summary>
        /// Yields the parent's properties first, each paired with true, then the nested node's own
        /// properties, each paired with false. A property is dropped when its InvariantName appears
        /// in the matching exclusion array. The abstract getters and the exclusion arrays are read
        /// only when the sequence is enumerated.
        /// </summary>
        public IEnumerable<(IConfigurableProperty, bool)> GetConfigurableProperties()
        {
            foreach (var property in GetParentNodeProperties().Where(p => !ExcludedParentProperties.Contains(p.InvariantName)))
            {
                yield return (property, true);
            }

            foreach (var property in GetNodeProperties().Where(p => !ExcludedProperties.Contains(p.InvariantName)))
            {
                yield return (property, false);
            }
        }

        protected abstract IEnumerable<ConfigurableNodeAction> GetContextMenuItemsCore();

        public IEnumerable<ConfigurableNodeAction> GetContextMenuItems() => GetContextMenuItemsCore();

        /// <summary>
        /// Never fires unless a subclass overrides it; the same holds for GetPropertiesTrigger.
        /// </summary>
        public virtual Trigger GetMetadataTrigger() => Trigger.NeverTrigger;

        protected abstract IEnumerable<IConfigurableProperty> GetNodeProperties();

        protected abstract IEnumerable<IConfigurableProperty> GetParentNodeProperties();

        public virtual Trigger GetPropertiesTrigger() => Trigger.NeverTrigger;
    }
}
